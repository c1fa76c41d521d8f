/*
 * Runs a login request: after the base precondition checks and a device-time check, it waits for
 * any background cache sync to finish and then hands the login itself to a subclass through
 * PerformLogin. The subclass fills in the response that ProcessRequest returns. Any failure during
 * processing unauthorizes the resource before the error propagates. Subclasses build their login
 * from the protected helpers: resource resynchronization, installing the session token and HMAC
 * credentials after an online login, and authorizing the resource against its first organization.
 */
using SharedCore.Exceptions;
using SharedCore.Request;
using SharedCore.Server;
using SharedCore.Time;
using SharedResources.Resources;
using System.Linq;
using System.Threading.Tasks;
using DalviDex.AssistedLiving.Exceptions;
using DalviDex.AssistedLiving.Model;
using DalviDex.AssistedLiving.Response;
using DalviDex.AssistedLiving.Server;
using static SharedCore.Helpers.StringExtensions;
using DalviDex.AssistedLiving.Settings;
using SharedCore.Logging;
using SharedCore.Settings;

namespace DalviDex.AssistedLiving.Request
{
    public abstract class AbstractAuthenticateRequest : AbstractActivatedLicenseRequest<AuthenticateResponse, IAssistedLivingSupportedCore>
    {

        private readonly string DEBUG_TAG = "AbstractAuthenticateRequest";

        /// <summary>
        /// Starts as true, while the other flags below start as false or zero until a subclass sets
        /// them.
        /// </summary>
        protected bool EnableOnlineFunctionallityDuringLogin { get; set; } = true;

        protected int MaxDataCacheAgeHours { get; set; }

        protected int MaxAccessCacheAgeHours { get; set; }

        protected bool OnlineLoginRequired { get; set; }

        protected bool RefreshDataCache { get; set; }

        protected bool RefreshAccessCache { get; set; }

        protected override async Task VerifyPreconditions()
        {
            await base.VerifyPreconditions();

            // Runs only after the awaited base checks have completed without throwing.
            await TimeManager.ValidateDeviceTime<ServerConnection>(Core.ConnectionStatus, Core.Analytics);
        }

        protected override async Task<AuthenticateResponse> ProcessRequest()
        {
            try
            {
                var response = new AuthenticateResponse();

                Logger.Info(DEBUG_TAG, "Login started");

                // Login proceeds only once BackgroundSyncInProgress reads false.
                await WaitForBackgroundSync();

                var loggedInResource = await PerformLogin(response);
                // A null resource counts as failure; the SharedCoreException thrown here is caught
                // by the handler below, so the resource is still unauthorized before rethrow.
                if (loggedInResource == null)
                    throw new SharedCoreException(SharedCoreErrorCode.UnexpectedError);

                Logger.Info(DEBUG_TAG, $"Authentication finished for resource {loggedInResource.ObjectId}");

                return response;

            }
            catch (AssistedLivingException ale)
            {
                // Each handler unauthorizes the resource before the error leaves; the first two
                // rethrow the original exception unchanged.
                Logger.Info(DEBUG_TAG, $"LoginRequest failed with AssistedLivingException: {ale}");
                await Core.AssistedLivingManager.Authorization.UnauthorizeResource();
                throw;
            }
            catch (SharedCoreException sce)
            {
                Logger.Info(DEBUG_TAG, $"LoginRequest failed with SharedCoreException: {sce}");
                await Core.AssistedLivingManager.Authorization.UnauthorizeResource();
                throw;
            }
            catch (System.Exception ex)
            {
                Logger.Info(DEBUG_TAG, $"LoginRequest failed with Exception: {ex}");
                await Core.AssistedLivingManager.Authorization.UnauthorizeResource();
                // Any other exception type is converted into an UnknownException error built from
                // the caught exception.
                throw SharedCoreErrorCode.UnknownException.GetSharedCoreException(ex);
            }
        }

        internal abstract Task<Resource> PerformLogin(AuthenticateResponse response);



        /// <summary>
        /// Polls the cache flag every 100 ms with no upper bound on the wait. The status text is
        /// posted once, and only if a sync was running on entry; it is not cleared here.
        /// </summary>
        internal async Task WaitForBackgroundSync()
        {
            if(Core.AssistedLivingManager.Cache.BackgroundSyncInProgress)
            {
                UpdateStatus(SharedResource.TextBackgroundUpdateOngoing, false, -1, null);
            }

            while (Core.AssistedLivingManager.Cache.BackgroundSyncInProgress)
            {
                await Task.Delay(100);
            }
        }

        /// <summary>
        /// Returns true only when the server is connected and SynchronizeResources reports success.
        /// A false result becomes a ResourceChanged exception that the catch logs and swallows, so
        /// callers get false rather than an exception. The same happens with any other sync error.
        /// </summary>
        protected async Task<bool> RefreshBasicDataCache()
        {
            bool basicDataSynced = false;
            var connectionStatus = await Core.ConnectionStatus.GetConnectionStatus<ServerConnection>(true);
            if (connectionStatus == ServerConnectionState.Connected)
            {
                try
                {
                    UpdateStatus(SharedResource.CoreStatusSynchronizing, false, -1, null);

                    basicDataSynced = await Core.AssistedLivingManager.Cache.SynchronizeResources();
                    if (!basicDataSynced)
                    {
                        throw SharedCoreErrorCode.ResourceChanged.GetSharedCoreException();
                    }
                }
                catch (System.Exception ex)
                {
                    Logger.Error(DEBUG_TAG, $"Exception during Syncronization of BasicData. Exception {ex}", ex);
                }
                finally
                {
                    // Clears the status text on every connected path, whether the sync succeeded
                    // or threw.
                    UpdateStatus(string.Empty, false, -1, null);
                }
            }
            else
            {
                Logger.Debug(DEBUG_TAG, $"Unable to contact server, unable to update Basic DataCache");
            }
            return basicDataSynced;
        }

        protected async Task PerformCommonPostOnlineLoginActions(string sessionToken, string dataEncryptionKey)
        {
            Logger.Info(DEBUG_TAG, "Running common post-login actions...");

            // Set before the security check, so the session token stays installed even if the key
            // check below throws.
            Core.AssistedLivingManager.Server.SetSessionToken(sessionToken);

            var securityType = Core.Settings.GetCoreSetting<DataSecurity>(AssistedLivingSettingTypes.DataSecurityType);

            // Only HMAC256Enabled requires a key; any other security type leaves the storage key
            // and the authenticator untouched.
            if(securityType == DataSecurity.HMAC256Enabled)
            {
                if(string.IsNullOrEmpty(dataEncryptionKey))
                {
                    Logger.Error(DEBUG_TAG, $"Missing encryption key in Login-response!");
                    throw new SharedCoreException(SharedCoreErrorCode.GenericError, "No encryption key returned by server.");

                }

                Logger.Info(DEBUG_TAG, $"Data encryption key detected: {dataEncryptionKey.MaskWithStars()}");
                
                await Core.BaseStorage.SetEncryptionKey(dataEncryptionKey);

                // The device id setting serves as the machine token that is paired with the
                // encryption key in the authenticator.
                var machineToken = Core.Settings.GetCoreSetting<string>(SharedSettingTypes.DeviceId);

                Core.AssistedLivingManager.Server.SetHmacSha256Authenticator(new HmacSha256Authenticator(
                    machineToken,
                    dataEncryptionKey));

            }

           
        }

        protected async Task PerformCommonPostLoginActions(Resource loggedInResource, string sessionToken, string twoFactorToken)
        {
            // Only the first organization returned is used; an empty result is reported as
            // ResourceChanged.
            var organizations = await Core.AssistedLivingManager.Model.GetOrganizationsForResource(loggedInResource.ObjectId);
            var organization = organizations.FirstOrDefault();
            if (organization == null)
            {
                throw SharedCoreErrorCode.ResourceChanged.GetSharedCoreException();
            }

            Logger.Debug(DEBUG_TAG, $"Organization selected: {organization.Name}");

            // The authorization receives this device id together with the app version and the
            // session and two-factor tokens.
            var deviceId = Core.Settings.GetCoreSetting<string>(SharedSettingTypes.DeviceId);

            //Authorize resource
            await Core.AssistedLivingManager.Authorization.AuthorizeAssistedLivingResource(loggedInResource, organization, deviceId, Core.AppVersion, sessionToken, twoFactorToken);
        }
    }
}
