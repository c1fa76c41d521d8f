/*
 * Rebuilds the lists of online and offline resources for the current organization. The
 * preconditions reject a call made sooner than MinTimeSinceLastRefreshRequest after the last
 * refresh. When RefreshFromBackend is set, they also reject a call made without a server
 * connection. Processing can first download online devices and resource mappings and store them.
 * It then records the refresh time and rebuilds the manager's OnlineResources and OfflineResources
 * lists from stored resources, leaving out the current user. Finally it raises the refreshed
 * notification.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using System.Threading.Tasks;
using DalviDex.AssistedLiving.Communication.Model;
using DalviDex.AssistedLiving.Communication.Response;
using DalviDex.AssistedLiving.Communication.Server;
using DalviDex.AssistedLiving.Communication.Settings;
using DalviDex.AssistedLiving.Model;
using DalviDex.AssistedLiving.Request;
using SharedCore.Exceptions;
using SharedCore.Logging;
using SharedCore.Request;
using SharedCore.Server;
using SharedCore.Time;

namespace DalviDex.AssistedLiving.Communication.Request {
    public class RefreshOnlineResourcesRequest : AbstractLoggedInRequest<RefreshOnlineResourcesResponse, IAssistedLivingCommunicationSupportedCore> {
        #region Properties

        private const string DEBUG_TAG = "RefreshOnlineResourcesRequest";

        /// <summary>
        /// Defaults to one minute between refreshes.
        /// </summary>
        public TimeSpan MinTimeSinceLastRefreshRequest { get; set; } = new TimeSpan(0, 1, 0);
        public bool RefreshFromBackend { get; set; } = true;

        #endregion

        protected override async Task VerifyPreconditions() {
            await base.VerifyPreconditions();

            // The null-conditional makes this null when CommunicationManager is null, and a null
            // difference makes the comparison below false, so the throttle check passes.
            TimeSpan? timeSinceLastRefresh = TimeManager.GetTimeUTC() - Core.CommunicationManager?.OnlineResourcesLastRefresh;

            // With the one-minute default, a refresh 30 seconds after the last one throws here.
            if(timeSinceLastRefresh < MinTimeSinceLastRefreshRequest) {
                throw new SharedCoreException(SharedCoreErrorCode.RequestFrequencyToLow);
            }

            // The connection is checked only when a download is requested, so a storage-only
            // rebuild works offline.
            if (RefreshFromBackend && await Core.ConnectionStatus.GetConnectionStatus<CommunicationServerConnector>(true) != ServerConnectionState.Connected) {
                throw new SharedCoreException(SharedCoreErrorCode.ServerNoConnection);
            }
        }

        protected override async Task<RefreshOnlineResourcesResponse> ProcessRequest() {
            if (Core.CommunicationManager == null) {
                throw new SharedCoreException(SharedCoreErrorCode.NotInitiated);
            }

            if (RefreshFromBackend) {
                OnlineDeviceCollection onlineDevices = await Core.CommunicationManager.CommunicationServerConnector.GetOnlineDevices(new List<string> { Core.AssistedLivingManager.Authorization.CurrentOrganizationId });
                Logger.Info(DEBUG_TAG, $"Downloaded {onlineDevices.Count} online devices");

                ResourceOnlineStatusMappingsCollection onlineResourcesMappings = await Core.CommunicationManager.CommunicationServerConnector.GetOnlineResources(new List<string> { Core.AssistedLivingManager.Authorization.CurrentOrganizationId });
                Logger.Info(DEBUG_TAG, $"Downloaded {onlineResourcesMappings.Count} resources mappings from backend");

                // Only devices with a non-blank phone number are stored, while every downloaded
                // mapping is stored.
                IEnumerable<OnlineDevice> onlineDevicesWithPhone = onlineDevices.Where(d => !string.IsNullOrWhiteSpace(d.Phonenumber));
                Logger.Info(DEBUG_TAG, $"Storing {onlineDevicesWithPhone.Count()} online devices with phonenumber");
                await Core.CommunicationManager.CommunicationModelManager.StoreOnlineDevices(onlineDevicesWithPhone.ToList());

                Logger.Info(DEBUG_TAG, $"Storing {onlineResourcesMappings.Count} online resources mappings");
                await Core.CommunicationManager.CommunicationModelManager.StoreOnlineResourceMappings(onlineResourcesMappings);
            }

            // Written even when the backend download is skipped.
            await Core.Settings.UpdateCoreSetting(CommunicationSettingTypes.LastOnlineResourcesRefresh, TimeManager.GetTimeUTC());

            Logger.Info(DEBUG_TAG, "Loading all resources from storage");
            var existingResources = await Core.AssistedLivingManager.Model.GetAllResources();
            Logger.Info(DEBUG_TAG, $"Found {existingResources.Count} resources in storage");

            var onlineResources = await Core.CommunicationManager.CommunicationModelManager.GetAllOnlineResources(existingResources);
            // The current user never appears among online resources.
            onlineResources.RemoveAll(x => x.Resource?.ObjectId == Core.AssistedLivingManager.Authorization.CurrentUserId);
            Logger.Info(DEBUG_TAG, $"Found {onlineResources.Count} online resources status in storage");

            Core.CommunicationManager.OnlineResources.Clear();
            Core.CommunicationManager.OnlineResources.AddRange(onlineResources);

            // This projection is lazy, so each Contains call below re-enumerates onlineResources,
            // and an entry without a Resource contributes a null id.
            IEnumerable<string> onlineResourceIds = onlineResources.Select(r=>r.Resource?.ObjectId);
            // Whatever stored resource is neither online nor the current user becomes offline. For
            // example, stored A, B, C and the current user with only A online gives offline B and
            // C.
            existingResources.RemoveAll(r => onlineResourceIds.Contains(r.ObjectId));
            existingResources.RemoveAll(r => r.ObjectId == Core.AssistedLivingManager.Authorization.CurrentUserId);
            List<ResourceOnlineStatus> offlineResources = new List<ResourceOnlineStatus>();
            foreach (Resource resource in existingResources) {
                offlineResources.Add(new ResourceOnlineStatus() {Resource = resource, IsOnline = false});
            }
            
            Logger.Info(DEBUG_TAG, $"Calculated {offlineResources.Count} offline resources");

            Core.CommunicationManager.OfflineResources.Clear();
            Core.CommunicationManager.OfflineResources.AddRange(offlineResources);

            // Raised only after both lists have been replaced, so listeners see them consistent
            // with each other.
            Core.CommunicationManager.OnResourceOnlineStatusRefreshed();
            return new RefreshOnlineResourcesResponse();
        }
    }
}
