/*
 * Logs the user out and tears down local state in a fixed order. First, if locksmith is enabled,
 * it removes disconnected locks inside a transaction. Next it clears the cache when the server
 * setting asks for it, then sends the unauthenticate request. After that it resets core flags, the
 * core itself and the workspace, and turns off background mode. Suspension data is deleted last.
 */
using System.Threading.Tasks;
using SharedCore.Request;
using DalviDex.AssistedLiving.DigitalKey;
using DalviDex.AssistedLiving.Request;
using TellaRen.Response;
using SharedCore.Settings.Model;
using SharedCore.Logging;
using DalviDex.AssistedLiving.TimeAndAttendance.Settings;
using DalviDex.AssistedLiving.TimeAndAttendance;

namespace TellaRen.Request
{
    public class LogoutRequest : AbstractLoggedInRequest<LogoutResponse, IModuleSupportedCore>
    {
        private const string DEBUG_TAG = "LogoutRequest";

        public string LogoutReason { get; set; } = string.Empty;

        protected override async Task<LogoutResponse> ProcessRequest()
        {
            Logger.Info(DEBUG_TAG, "Logout started");

            if (Core.DigitalKeyManager.Authorization.Permissions.IsLocksmithEnabled)
            {
                // A failure here is logged and does not stop the logout.
                try
                {
                    Logger.Info(DEBUG_TAG, "Remove AllDisconnectedLocks START");

                    // As we disconnect from the server we forget about all locks we had stored on the server
                    await Core.DigitalKeyManager.Model.BeginTransaction();

                    // Begin and commit surround the removal so that it is applied as one unit.
                    await Core.DigitalKeyManager.Model.RemoveAllDisconnectedLocks();

                    await Core.DigitalKeyManager.Model.CommitTransaction();

                    Logger.Info(DEBUG_TAG, "Remove AllDisconnectedLocks DONE");
                }
                catch (System.Exception ie)
                {
                    Logger.Error(DEBUG_TAG, $"Failed to Remove all Disconnected Locks. Exception: {ie}", ie);

                    await Core.AssistedLivingManager.Model.RollbackTransaction();
                }
            }

            // This server-driven setting decides whether cached data survives a logout.
            if (Core.Settings.GetCoreSetting<bool>(TimeAndAttendanceSettingTypes.ClearCacheAfterEndedWorkShift))
            {
                Logger.Debug("Logout", "Deleting cache on logout as requested by server setting.");
                await Core.AssistedLivingManager.Cache.ClearCacheData();
            }

            #pragma warning disable S1155
            var unauthenticateRequest = new UnauthenticateRequest
            {
                Token = Token,
                ExecutingCore = Core,
            };

            // Uses the still-valid token, so this must run before ResetCore clears the session
            // state.
            await unauthenticateRequest.Process();
            #pragma warning restore S1155

            Core.UnsubscribeToSessionInvalid();
            // Clears the completed login and any pending forced logout together with its reason,
            // so the next login starts fresh.
            Core.LoginCompleted = false;

            Core.ForceResourceLogout = false;
            Core.ForceResourceLogoutReson = string.Empty;

            Core.ResetCore();
            Core.TimeAndAttendance.CurrentWorkspace.ResetWorkspace();

            await Core.NativeImplementations.DisableBackgroundMode();

            // Perform after response or problem with transaction during model cleanup
            var deleteSuspensionRequest = new DeleteSuspensionDataRequest();
            await deleteSuspensionRequest.Process();

            Logger.Info("Logout", "Logout finished");

            // Carries no data; finishing the method without an exception is what signals success.
            return new LogoutResponse();
        }
    }
}
