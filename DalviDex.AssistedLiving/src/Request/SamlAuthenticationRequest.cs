/*
 * Logs a resource in through a SAML flow that needs a live server connection. PerformLogin builds
 * an inner SAML session request whose finalize callback trades the SAML token at the server for a
 * resource id, session token and data key. While that request's Process runs, its start and stop
 * events are relayed outward through this class's own events. After a response, the online
 * post-login actions run and the resource is looked up by id, with one BasicData refresh and retry
 * if it is missing. Common post-login actions then finish and the resource is returned.
 */
using SharedCore.Exceptions;
using SharedCore.Logging;
using SharedCore.Request;
using SharedCore.Response;
using SharedCore.Server;
using SharedResources.Resources;
using System;
using System.Runtime.CompilerServices;
using System.Threading;
using System.Threading.Tasks;
using DalviDex.AssistedLiving.Exceptions;
using DalviDex.AssistedLiving.Model;
using DalviDex.AssistedLiving.Response;
using DalviDex.AssistedLiving.Server;
using DalviDex.AssistedLiving.Server.Request;
using DalviDex.AssistedLiving.Server.Response;
namespace DalviDex.AssistedLiving.Request
{
   //saml integration
   public class SamlAuthenticationRequest : AbstractAuthenticateRequest
   {
      /// <summary>
      /// Raised when the inner session reports a service provider URL; handlers get that URL plus a
      /// fixed callback string.
      /// </summary>
      public delegate void AuthenticationStarted(string serviceProviderUrl, string callback);
      public event AuthenticationStarted AuthenticationStartedEvent;

      /// <summary>
      /// Handlers return a Task that the relay awaits, so the stop flag from the inner session
      /// reaches callers and their work is waited on.
      /// </summary>
      public delegate Task LoginStopped(object sender, bool thirdPartySucess);
      public event LoginStopped AuthenticationStoppedEvent;

      private readonly string DEBUG_TAG = "SamlAuthenticationRequest";

      /// <summary>
      /// Copied into the inner request's AuthenticationTimeout, so it must be set before
      /// PerformLogin runs; defaults to 120 seconds.
      /// </summary>
      public TimeSpan SamlTimeout { get; set; } = TimeSpan.FromSeconds(120);

      private readonly AutoResetEvent AuthenticationFinished = new AutoResetEvent(false);

      public SamlAuthenticationRequest() : base()
      {
         // Cached data may be up to 48 hours old and access data up to 24 hours, and neither is
         // forced to refresh here.
         RefreshDataCache = false;
         MaxDataCacheAgeHours = 48;
         RefreshAccessCache = false;
         MaxAccessCacheAgeHours = 24;
         //Online logon is required for SAML...
         OnlineLoginRequired = true;
      }

      /// <summary>
      /// Runs the base checks first, then asks for the connection status with the true argument;
      /// any state other than Connected fails with the SAML-specific online-required error.
      /// </summary>
      protected override async Task VerifyPreconditions()
      {
         await base.VerifyPreconditions();

         //for saml we need an active Internet connection...
         ServerConnectionState exitCode = await Core.ConnectionStatus.GetConnectionStatus<ServerConnection>(true);

         if (exitCode != ServerConnectionState.Connected)
            throw new AssistedLivingException(AssistedLivingErrorCode.LoginOnlineIsRequiredForSaml);
      }

      internal override async Task<Resource> PerformLogin(AuthenticateResponse response)
      {
         Logger.Debug(DEBUG_TAG, "Performing login");

         UpdateStatus(SharedResource.Authenticating);

         //Perform server authentication till the point that we should have a JWTtoken received... 
         AuthenticateAssistedLivingSamlSessionRequest authenticationRequest = new AuthenticateAssistedLivingSamlSessionRequest("dalvidex")
         {
            //At this point we load the dalvidex token, 
            Token = Core.Settings.GetCoreSetting<string>(SharedCore.Settings.SharedSettingTypes.CoreToken),
            CurrentResourceId = string.Empty,
            //SAML specific params...
            FinalizeSamlServerAuthentication = async (samlToken) =>
            {
                // Called by the inner request once it holds a SAML token; the server reply is
                // copied field by field into the shape the inner request expects.
                JsonSamlLoginResponse samlLoginResponse = await Core.AssistedLivingManager.Server.SamlLogin(samlToken);

                return new AbstractAuthenticateSamlSessionRequest.FinalizeSamlServerAuthenticationResponse
                {
                    ResourceId = samlLoginResponse.ResourceId,
                    SessionToken = samlLoginResponse.SessionToken,
                    DataEncryptionKey = samlLoginResponse.DataEncryptionKey
                };
            },
            AuthenticationTimeout = SamlTimeout
         };
         // The inner request is tied to this request's core before Process, so both work against
         // the same core.
         authenticationRequest.SetExecutingCore(Core);

         AuthenticateTwoFactorSessionResponse authenticationResponse = null;
         try
         {
            // Handlers are attached just before Process and removed in the finally block, so a
            // thrown login does not leave this instance subscribed to the inner request.
            authenticationRequest.SessionStartedEvent += AuthenticationRequest_SessionStartedEvent;
            authenticationRequest.SessionStoppedEvent += AuthenticationRequest_SessionStoppedEvent;
            authenticationResponse = await authenticationRequest.Process();
         }
         catch(Exception ex)
         {
            // The exception is logged and rethrown with its original stack, so callers still see
            // the inner failure.
            Logger.Error(DEBUG_TAG, "SAML login failed!", ex);
            throw;
         }
         finally
         {
            authenticationRequest.SessionStartedEvent -= AuthenticationRequest_SessionStartedEvent;
            authenticationRequest.SessionStoppedEvent -= AuthenticationRequest_SessionStoppedEvent;
         }

         if(authenticationResponse != null)
         {
            Logger.Debug(DEBUG_TAG, "We got a response!");
            //Continue where the website leaves (set status, call common action, return the logged in obj...)

            await PerformCommonPostOnlineLoginActions(authenticationResponse.SessionToken, authenticationResponse.DataEncryptionKey);

            //Fetch the ResourceObj -- this is not in AuthenticateResponse7Session response because some time the cache is not available...
            Logger.Debug(DEBUG_TAG, "Matching resource with new cache...");
            UpdateStatus(SharedResource.CoreStatusAuthenticatingUser);

            //Verify the resource by maching the resourceId. In some cases it needs an additional Sync of BasicData before the user can be matched... 
            Resource loggedInResource= await Core.AssistedLivingManager.Model.GetResourceByObjectId(authenticationResponse.ResourceId);
            // A null lookup can mean the local cache does not yet hold this user. A failed refresh
            // or a second null lookup ends the login with LoginUserMatchFailed.
            if (loggedInResource == null)
            {
               Logger.Debug(DEBUG_TAG, "Failed user verification against existing cache, Syncing BasicData before second login attempt...");
               UpdateStatus(SharedResource.CoreStatusSynchronizing);

               if (!await RefreshBasicDataCache())
                  throw new SharedCoreException(SharedCore.Exceptions.SharedCoreErrorCode.LoginUserMatchFailed);

               Logger.Debug(DEBUG_TAG, "Verifying user against new cache...");
               UpdateStatus(SharedResource.CoreStatusAuthenticatingUser);
               loggedInResource = await Core.AssistedLivingManager.Model.GetResourceByObjectId(authenticationResponse.ResourceId);
               if (loggedInResource == null)
                  throw new SharedCoreException(SharedCore.Exceptions.SharedCoreErrorCode.LoginUserMatchFailed);
            }

            Logger.Debug(DEBUG_TAG, "Valid resource found -- store SAML session-ID in resource for future integration purpose.");
            // The flag is cleared before the common post-login actions run, so SAML logins never
            // carry a pending password change into them.
            loggedInResource.MustChangePassword = false;
            // These actions get the SessionId, while the earlier online actions got the data
            // encryption key.
            await PerformCommonPostLoginActions(loggedInResource, authenticationResponse.SessionToken, authenticationResponse.SessionId);
            // Marks the caller's response as an online login before the matched resource is
            // returned.
            response.IsLoggedInOnline = true;
            return loggedInResource;
         }
         else
         {
            //Safety in case that something unforseen pass the way -- can actually only reached when verification passes without loggedIn user... 
            throw new SharedCoreException(SharedCore.Exceptions.SharedCoreErrorCode.LoginUserMatchFailed);
         }
      }

      private void AuthenticationRequest_SessionStartedEvent(string serviceProviderUrl)
      {
         AuthenticationStartedEvent?.Invoke(serviceProviderUrl, "dalvidex");
      }

      private async Task AuthenticationRequest_SessionStoppedEvent(object sender, bool e)
      {
         // The null check avoids invoking an empty event; with several subscribers, awaiting the
         // multicast delegate waits only on the task from the last handler.
         if (AuthenticationStoppedEvent != null)
            await AuthenticationStoppedEvent.Invoke(this, e);
      }
   }
}
