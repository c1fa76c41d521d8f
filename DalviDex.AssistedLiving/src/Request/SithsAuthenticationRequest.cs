using System;
using System.Threading.Tasks;
using SharedCore.Exceptions;
using SharedCore.Logging;
using SharedCore.Request;
using SharedCore.Response;
using SharedCore.Settings.Model;
using SharedResources.Resources;
using DalviDex.AssistedLiving.Exceptions;
using DalviDex.AssistedLiving.Model;
using DalviDex.AssistedLiving.Response;
using DalviDex.AssistedLiving.Server;
using DalviDex.AssistedLiving.Settings;

namespace DalviDex.AssistedLiving.Request
{
    /// <summary>
    /// Sign-in that requires an online smart-card session; it cannot fall back to cached access.
    /// </summary>
    public class SithsAuthenticationRequest : AbstractAuthenticateRequest
    {
        /// <summary>
        /// Passed to the session request as its authentication timeout; defaults to two minutes.
        /// </summary>
        public TimeSpan SithsTimeout { get; set; } = TimeSpan.FromSeconds(120);

        private readonly string DEBUG_TAG = "SithsAuthenticationRequest";
        
        public SithsAuthenticationRequest()
        {
            // Triggered by login screen
            this.RefreshDataCache = false;
            this.MaxDataCacheAgeHours = 48;

            // Only applicable if login is offline
            this.RefreshAccessCache = false;
            this.MaxAccessCacheAgeHours = 24;

            this.OnlineLoginRequired = true;
        }

        protected override async Task VerifyPreconditions()
        {
            await base.VerifyPreconditions();

            // The state is fetched with a forced check so a stale online state cannot let the
            // sign-in proceed without a server.
            var connectionStatus = await Core.ConnectionStatus.GetConnectionStatus<ServerConnection>(true);

            if (connectionStatus != SharedCore.Server.ServerConnectionState.Connected)
            {
                throw new AssistedLivingException(AssistedLivingErrorCode.LoginOnlineIsRequiredForSiths);
            }
        }

        internal override async Task<Resource> PerformLogin(AuthenticateResponse response)
        {
            Logger.Debug(DEBUG_TAG, "Performing login", "PerformLogin");
            this.UpdateStatus(SharedResource.Authenticating);

            AuthenticateSithsSessionRequest authenticationRequest = new AuthenticateSithsSessionRequest()
            {
                Token = Core.Settings.GetCoreSetting<string>(SharedCore.Settings.SharedSettingTypes.CoreToken),
                CurrentResourceId = string.Empty,
                IsSoft = Core.Settings.GetCoreSetting<LoginMethod>(AssistedLivingSettingTypes.LoginMethodType) == LoginMethod.SoftSiths,
                AuthenticationTimeout = this.SithsTimeout
            };

            authenticationRequest.SetExecutingCore(Core);
            
            var authenticationResponse = await authenticationRequest.Process();

            // Successful login
            // Mark as logged in online must be done last, because we otherwise risk that a user is logged in online
            // before the connection progress sequence and thus a fast (!) user might attempt to use the OnConnect ability
            // to grab the connection at the same moment as the PerformLogin process is ongoing. That would screw all through
            // the sequence, hence causing a need for a timeout.
            if (authenticationResponse != null)
            {
                Logger.Debug(DEBUG_TAG, "We got a response!", "PerformLogin");

                // Session token and data key are stored before the local lookup, since the
                // refreshed data below is read through this session.
                await PerformCommonPostOnlineLoginActions(authenticationResponse.SessionToken, authenticationResponse.DataEncryptionKey);

                // Check if the newly downloaded data caused user to match new data cache before proceeding with existing cache       
                Logger.Debug(DEBUG_TAG, "Matching resource with new cache...", "PerformLogin");
                // The resource is looked up by the id the server returned; a miss on the local
                // data leads to one data refresh and one retry, never more.
                this.UpdateStatus(SharedResource.CoreStatusAuthenticatingUser);
                Resource loggedInResource = await this.Core.AssistedLivingManager.Model.GetResourceByObjectId(authenticationResponse.ResourceId);

                if (loggedInResource == null)
                {
                    // Load existing data cache
                    Logger.Debug(DEBUG_TAG, "Failed user verification against existing cache, Syncing " +
                                                    "BasicData before second login attempt...", "PerformLogin");
                    this.UpdateStatus(SharedResource.CoreStatusSynchronizing);

                    // A failed refresh ends sign-in with the same error as a missing worker, so
                    // both cases show the caller one error code.
                    bool dataSyncStatus = await RefreshBasicDataCache();

                    if (!dataSyncStatus)
                    {
                        throw new SharedCoreException(SharedCore.Exceptions.SharedCoreErrorCode.UserDatabaseDoesNotContainUserBlock);
                    }

                    // find user resource
                    Logger.Debug(DEBUG_TAG, "Verifying user against new cache...", "PerformLogin");
                    this.UpdateStatus(SharedResource.CoreStatusAuthenticatingUser);
                    loggedInResource = await this.Core.AssistedLivingManager.Model.GetResourceByObjectId(authenticationResponse.ResourceId);

                    if (loggedInResource == null)
                    {
                        throw new SharedCoreException(SharedCore.Exceptions.SharedCoreErrorCode.UserDatabaseDoesNotContainUserBlock);
                    }
                }

                Logger.Debug(DEBUG_TAG, "Valid resource found -- store Siths session-ID in resource for future integration purpose.",
                    "PerformLogin");
                // The smart-card session id is kept with the worker's resource alongside the
                // session token.
                await PerformCommonPostLoginActions(loggedInResource, authenticationResponse.SessionToken, authenticationResponse.SessionId);

                // Passwords do not apply to smart-card sign-in, so a pending password change is
                // cleared for this session.
                loggedInResource.MustChangePassword = false;
                // Set only after every post-login step has succeeded, so the session is never
                // marked online while the sequence is still running.
                response.IsLoggedInOnline = true;

                return loggedInResource;
            }
            else
            {
                // A null response from the session request counts as a failed sign-in.
                throw new SharedCoreException(SharedCore.Exceptions.SharedCoreErrorCode.LOGIN_FAILED);
            }
        }    
    }
}
