/*
 * Refreshes cached server data for the logged-in user, then checks that the login is still valid.
 * Preconditions require a Connected server state. Processing syncs the main cache, then planned
 * workshifts, online chat resources, administration messages, firmware setup and lock firmware
 * metadata. Every step after the main cache except firmware setup is gated by a permission flag.
 * Each nested request receives this request's token and core. If the user's resource is gone, or
 * the current organization is no longer among its organizations, the user is logged out with a
 * reason set.
 */
using System;
using System.Threading.Tasks;
using SharedCore.Device;
using SharedCore.Exceptions;
using SharedCore.Logging;
using SharedCore.Server;
using DalviDex.AssistedLiving.Communication.Request;
using SharedCore.Helpers;
using SharedCore.Request;
using DalviDex.AssistedLiving.DigitalKey.Request;
using DalviDex.AssistedLiving.Request;
using DalviDex.AssistedLiving.Response;
using DalviDex.AssistedLiving.Server;
using SharedResources.Resources;


namespace TellaRen.Request
{
    public class ServerSyncRequest : AbstractLoggedInRequest<ServerSyncResponse, RenritoPhoneCoreApi>
    {
        #region implemented abstract members of AbstractRequest

        protected override async Task VerifyPreconditions()
        {
            await base.VerifyPreconditions();

            // Any connection state other than Connected fails with LastServerCommunicationFailed
            // before any sync work starts.
            ServerConnectionState connectionState = await Core.ConnectionStatus.GetConnectionStatus<ServerConnection>(true);
            if (connectionState != ServerConnectionState.Connected) {
                throw new SharedCoreException(SharedCoreErrorCode.LastServerCommunicationFailed);
			}
        }

        protected override async Task<ServerSyncResponse> ProcessRequest()
        {
            Logger.Debug("SyncWithServer", "SyncWithServer started", nameof(ProcessRequest));

            await Core.AssistedLivingManager.Cache.SynchronizeCache();

            // Workshifts are synced when either plain or planned time and attendance is enabled.
            if (Core.TimeAndAttendance.Authorization.Permissions.IsTimeAndAttendanceEnabled || Core.TimeAndAttendance.Authorization.Permissions.IsPlannedTimeAndAttendanceEnabled)
            {
                await Core.TimeAndAttendance.Cache.SyncPlannedWorkshifts();
            }

            // The null-conditional with ?? false skips this step when there is no communication
            // manager, instead of throwing.
            if (Core.CommunicationManager?.Authorization.Permissions.EnableConversations ?? false)
            {
                var chatRequest = new RefreshOnlineResourcesRequest { MinTimeSinceLastRefreshRequest = new TimeSpan(0) };
                chatRequest.Token = Token;
                chatRequest.SetExecutingCore(Core);
                await chatRequest.Process();
            }

            if (Core.CommunicationManager?.Authorization.Permissions.EnableAdministrationMessages ?? false)
            {
                var administrationMessagesRequest = new RefreshAdministrationMessagesRequest() { RefreshAll = true, MinTimeSinceLastRefreshRequest = new TimeSpan(0) };
                administrationMessagesRequest.Token = Token;
                administrationMessagesRequest.SetExecutingCore(Core);
                await administrationMessagesRequest.Process();
            }

            // Firmware setup runs on every sync regardless of permissions.
            var firmwareRequest = new SetupFirmwaresRequest();
            firmwareRequest.Token = Token;
            firmwareRequest.SetExecutingCore(Core);
            await firmwareRequest.Process();

            if (Core.DigitalKeyManager.Authorization.Permissions.IsLocksmithEnabled)
            {
                // This is the only step that reports a status text through UpdateStatus.
                UpdateStatus(SharedResource.TextDownloadingLockUpgrades);
                var digitalKeysRequest = new DownloadFirmwaresMetaDataRequest();
                digitalKeysRequest.Token = Token;
                digitalKeysRequest.SetExecutingCore(Core);
                await digitalKeysRequest.Process();
            }

            //Validate the login
                var resource = await Core.AssistedLivingManager.Model.GetResourceByObjectId(Core.AssistedLivingManager.Authorization.CurrentUserId);

                // The currently selected organization must still be among the organizations the
                // just-synced model lists for the current user.
                var currentOrgIsValid = (await Core.AssistedLivingManager.Model.GetOrganizationsForResource(Core.AssistedLivingManager.Authorization.CurrentUserId)).Exists(org => org.ObjectId == Core.AssistedLivingManager.Authorization.CurrentOrganizationId);
                if (resource == null || !currentOrgIsValid)
                {
                    // The reason is assigned before LogoutResource is awaited, so it is already in
                    // place when logout runs.
                    Core.ForceResourceLogoutReson = SharedResource.UsernameOrPasswordNoLongerValid;
                    await Core.LogoutResource();
                }

            return new ServerSyncResponse();
        }
        #endregion
    }
}
