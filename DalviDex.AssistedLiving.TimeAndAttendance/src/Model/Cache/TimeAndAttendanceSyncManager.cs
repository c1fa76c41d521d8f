/*
 * Keeps a local store of time-and-attendance data in step with the server. The constructor
 * subscribes to four events of the shared assisted-living sync manager. Through them, settings
 * sync becomes core-setting updates, cache synchronizing starts a parallel download of reference
 * data, and the two clear events forward to the model manager. Planned workshifts are synced on
 * demand inside a model-manager transaction: check the connection, download, reconcile cached
 * workshifts and activities against the server copy, fetch ordered services for the clients found,
 * then commit, or roll back on an exception. During reconciliation, local progress (state and
 * completion) is kept from cached records and everything else comes from the server.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using DalviDex.AssistedLiving.TimeAndAttendance.Exceptions;
using DalviDex.AssistedLiving.TimeAndAttendance.ResourcePermissions;
using DalviDex.AssistedLiving.TimeAndAttendance.Server.Response;
using SharedCore.Logging;
using DalviDex.AssistedLiving.TimeAndAttendance.Server.Model;
using DalviDex.AssistedLiving.Server.Objects;
using SharedCore.Settings.Model;
using DalviDex.AssistedLiving.TimeAndAttendance.Settings;
using SharedCore.Helpers;
using SharedCore.Settings;
using System.Diagnostics;
using DalviDex.AssistedLiving.TimeAndAttendance.Authorization;
using DalviDex.AssistedLiving.TimeAndAttendance.Server;
using DalviDex.AssistedLiving.Model;
using SharedCore.Server;
using DalviDex.AssistedLiving.Model.Cache;
using SharedCore.ResourcePermissions;
using SharedCore.Exceptions;
using DalviDex.AssistedLiving.Settings;

namespace DalviDex.AssistedLiving.TimeAndAttendance.Model.Cache
{
    /// <summary>
    /// Responsible for the synchronization of data from the server into the local storage.
    /// </summary>
    internal class TimeAndAttendanceSyncManager : ITimeAndAttendanceSyncManager
    {
        /// <summary>
        /// Tag for the timing messages written around each download and store step of the
        /// basic-data sync.
        /// </summary>
        private static readonly string PROFILE_TAG = "PROFILING";
        // LogTag Constants
        private const string DEBUG_TAG = "FastCacheManager";

        // Dependencies
        private readonly ModelManager modelManager;
        private readonly ISettingsManager settingsManager;
        private readonly IPermissionManager permissionManager;
        /// <summary>
        /// Supplies both the download calls and the Mapper that turns each Json object into its
        /// model type; each mapping call here passes null as the second argument.
        /// </summary>
        private readonly ServerConnection serverConnection;
        private readonly IConnectionStatusManager connectionStatusManager;

        // Authorization
        private readonly ITimeAndAttendanceAuthorization authurization = null;

        /// <summary>
        /// Event that fires when PlannedWorkshifts has been updated 
        /// </summary>
        public event AsyncEventHandlerHelper.MultiAsyncEventHandler PlannedWorkshiftsUpdated;

        public event AsyncEventHandlerHelper.SingleAsyncEventHandler<bool> OnExternalCacheDependecy;

        public bool BackgroundSyncInProgress { get; private set; }

        /// <summary>
        /// The assisted-living sync manager is not stored; it is only used to attach the four
        /// handlers below, which is how this class learns when to sync settings, fill the cache or
        /// clear it.
        /// </summary>
        internal TimeAndAttendanceSyncManager(IAssistedLivingSyncManager assistedLivingSyncManager, ITimeAndAttendanceAuthorization userIdentification, ModelManager model, ISettingsManager settings, IPermissionManager permission, ServerConnection server, IConnectionStatusManager connectionStatus)
        {
            this.modelManager = model;
            this.settingsManager = settings;
            this.permissionManager = permission;
            this.serverConnection = server;
            this.connectionStatusManager = connectionStatus;
            this.authurization = userIdentification;
            // The report handler is built on the same model manager, server connection and
            // connection status manager, so it shares storage and connection state with this
            // class.
            this.ReportHandler = new TimeAndAttendanceReportHandler(modelManager, serverConnection, connectionStatusManager);

            // Settings sync copies four values from the server's settings into the core settings;
            // cache synchronizing triggers the reference-data download for the given
            // organizations.
            assistedLivingSyncManager.OnSettingsSynced += AssistedLivingSyncManager_OnSettingsSynced;
            assistedLivingSyncManager.OnCacheSynchronizing += AssistedLivingSyncManager_OnCacheSynchronizing;
            assistedLivingSyncManager.OnCacheClear += AssistedLivingSyncManager_OnClearCache;
            assistedLivingSyncManager.OnFullCacheClear += AssistedLivingSyncManager_OnFullCacheClear;
        }

        internal IReportHandler ReportHandler { get; }


        /// <summary>
        /// Returns true on success and never returns false. Any failure is logged, rolled back and
        /// rethrown. If the user lacks the planned permission, the download step returns false
        /// without writing, but that result is discarded, so an empty transaction is committed and
        /// true is still returned.
        /// </summary>
        public async Task<bool> SyncPlannedWorkshifts()
        {
            Logger.Info("SyncPlannedWorkshifts", "Starting to Sync Planned workshifts", "SyncPlannedWorkshifts", 66);
            Exception caughtSyncException = null;
            // The transaction starts before the try block, so only failures after it has begun
            // lead to the rollback below.
            await modelManager.BeginTransaction();
            try
            {
                // Get Connection with NO priority connection
                ServerConnectionState connectionstate = await connectionStatusManager.GetConnectionStatus<ServerConnection>(true);
                // The connection check runs inside the transaction, so being offline follows the
                // same path as any other failure: log, roll back, rethrow.
                if (connectionstate != ServerConnectionState.Connected) throw new SharedCoreException(SharedCoreErrorCode.MissingConnection);

                Logger.Debug("SyncPlannedWorkshifts", "Starting update planned workshifts", "SyncPlannedWorkshifts", 78);
                await DownloadAndStorePlannedWorkshifts();
            }
            catch (Exception e)
            {
                Logger.Error("SyncPlannedWorkshifts", string.Format("Exception while syncing Planned Workshifts; {0}", e), e, "SyncPlannedWorkshifts", 83);
                // The exception is stored rather than handled in the catch, so the rollback can be
                // awaited after the try block before the exception is passed on.
                caughtSyncException = e;
            }
            // Check for exceptions during sync and cancel transaction if so.
            if (caughtSyncException != null)
            {
                Logger.Warn("SyncPlannedWorkshifts", "Rollback on transaction and relay exception!", null, "SyncPlannedWorkshifts", 90);
                await modelManager.RollbackTransaction();
                // Rethrown after the rollback so the caller sees the failure and no partial
                // workshift or activity changes stay in the store.
                throw caughtSyncException;
            }

            // complete the transaction
            await modelManager.CommitTransaction();
            Logger.Info("SyncPlannedWorkshifts", "Sync Planned Workshifts Completed", "SyncPlannedWorkshifts", 98);
            return true;

        }

        /// <summary>
        /// Refreshes one workshift and its clients' ordered services. Unlike the bulk sync, it does
        /// no permission check and raises no update event. After a rollback, only MissingWorkshift
        /// is rethrown; every other failure, including a missing connection, makes it return false.
        /// </summary>
        public async Task<bool> SyncPlannedWorkshift(string plannedWorkshiftId)
        {
            Logger.Info("SyncPlannedWorkshift", string.Format("Starting to Sync Planned workshift with ID {0}", plannedWorkshiftId), "SyncPlannedWorkshift", 104);
            Exception caughtSyncException = null;
            await modelManager.BeginTransaction();
            try
            {
                // Get Connection with NO priority connection
                ServerConnectionState connectionstate = await connectionStatusManager.GetConnectionStatus<ServerConnection>(true);
                if (connectionstate != ServerConnectionState.Connected) throw new SharedCoreException(SharedCoreErrorCode.MissingConnection);

                Logger.Debug("SyncPlannedWorkshift", "Starting update planned workshift", "SyncPlannedWorkshift", 115);
                var plannedWorkshift = await this.serverConnection.GetPlannedWorkshift(plannedWorkshiftId);
                // The server answers null for an unknown id; turning that into MissingWorkshift
                // lets the caller tell a deleted workshift apart from other failures.
                if (plannedWorkshift == null)
                {
                    throw new TimeAndAttendanceException(TimeAndAttendanceErrorCode.MissingWorkshift);
                }
                // The returned list holds the distinct client ids of this workshift's client
                // activities, so only those clients' ordered services are refreshed.
                var clientsInWorkshift = await UpdatePlannedWorkshift(plannedWorkshift);

                // This step logs and swallows errors per client, so one failing client does not
                // roll back the workshift that was just stored.
                await DownloadAndStoreClientsOrderedServices(clientsInWorkshift);
            }
            catch (Exception e)
            {
                Logger.Error("SyncPlannedWorkshift", string.Format("Exception while syncing Planned Workshift with ID {0}; Exception: {1}", plannedWorkshiftId, e), e, "SyncPlannedWorkshift", 127);
                caughtSyncException = e;
            }
            // Check for exceptions during sync and cancel transaction if so.
            if (caughtSyncException != null)
            {
                Logger.Warn("SyncPlannedWorkshift", "Rollback on transaction and relay exception!", null, "SyncPlannedWorkshift", 134);
                await modelManager.RollbackTransaction();
                // If missing workshift relay the exception.
                if (caughtSyncException is TimeAndAttendanceException aex && aex.GetEnumErrorCode() == TimeAndAttendanceErrorCode.MissingWorkshift)
                {
                    throw caughtSyncException;
                }
                return false;
            }

            // complete the transaction
            await modelManager.CommitTransaction();
            Logger.Info("SyncPlannedWorkshift", "Sync Planned Workshift Completed", "SyncPlannedWorkshift", 145);
            return true;

        }

        #region Caching LifeCycle

        /// <summary>
        /// The clear handlers return the model manager's task directly, so whoever raises the event
        /// can await the clearing.
        /// </summary>
        private Task AssistedLivingSyncManager_OnClearCache()
        {
            return modelManager.ClearCacheData();
        }

        private Task AssistedLivingSyncManager_OnFullCacheClear()
        {
            return modelManager.ClearAllData();
        }

        private async Task AssistedLivingSyncManager_OnCacheSynchronizing(OrganizationCollection eventArgs)
        {
            // Only the organization ids are passed on, and among the downloads only the NFC tag
            // request uses them.
            await SynchronizeTimeAndAttendanceCache(eventArgs.Select(o => o.ObjectId).ToList());
        }

        private async Task AssistedLivingSyncManager_OnSettingsSynced(JsonSettings eventArgs)
        {
            await settingsManager.UpdateCoreSetting(TimeAndAttendanceSettingTypes.ClearCacheAfterEndedWorkShift, eventArgs.ClearCacheAfterEndedWorkShift);
            // The two display modes arrive from the server as strings and are parsed to enums;
            // Full and All are the defaults handed to the parse helper.
            await settingsManager.UpdateCoreSetting(TimeAndAttendanceSettingTypes.NationalIdNumberDisplayModeType, eventArgs.NationalIdNumberDisplayMode.ParseEnum(NationalIdNumberDisplayMode.Full));
            await settingsManager.UpdateCoreSetting(TimeAndAttendanceSettingTypes.ServicesDisplayModeType, eventArgs.ServicesDisplayMode.ParseEnum(ServicesDisplayMode.All));
            await settingsManager.UpdateCoreSetting(TimeAndAttendanceSettingTypes.DisplayPlannedTravelTime, eventArgs.DisplayPlannedTravelTime);
        }

        /// <summary>
        /// Downloads and stores seven kinds of reference data with no transaction and no connection
        /// check. On any failure, the cached DataSyncedTime setting is reloaded in the settings
        /// manager and the exception is rethrown. Returns true only when every download has
        /// finished.
        /// </summary>
        private async Task<bool> SynchronizeTimeAndAttendanceCache(List<string> organizationIDs)
        {
            Logger.Info("SyncBasicData", "Starting to Sync Basic Data", "SynchronizeTimeAndAttendanceCache", 176);

            try
            {
                Logger.Info(PROFILE_TAG, "Start Syncing Basic Data", "SynchronizeTimeAndAttendanceCache", 180);
                // Each download starts running as soon as it is called while the list is built, so
                // all seven share the same server connection and model manager at the same time.
                var tasks = new List<Task>
                {
                    DownloadAndStoreNFCTags(organizationIDs),
                    DownloadAndStoreServiceCategories(),
                    DownloadAndStoreSpecifiedTimeCategories(),
                    DownloadAndStoreServices(),
                    DownloadAndStoreResourceTasks(),
                    DownloadAndStoreResourceTaskCategories(),
                    DownloadAndStoreActivityNoteTypes()
                };
                // WhenAll waits for every task even if one fails early, so downloads that succeed
                // have already stored their data when the exception surfaces; the await rethrows
                // only the first exception.
                await Task.WhenAll(tasks);
                Logger.Info(PROFILE_TAG, "Stop syncData", "SynchronizeTimeAndAttendanceCache", 193);
            }
            catch (TimeAndAttendanceException aex)
            {
                // Both catch branches reload the setting and rethrow; they differ only in the log
                // message.
                Logger.Error(DEBUG_TAG, string.Format("AssistedLivingExceptionException while syncing BasicData; {0}", aex), aex, "SynchronizeTimeAndAttendanceCache", 197);
                await settingsManager.ReloadCachedCoreSetting(AssistedLivingSettingTypes.DataSyncedTime);
                // A bare throw keeps the original stack trace for the caller.
                throw;
            }
            catch (Exception e)
            {
                Logger.Error(DEBUG_TAG, string.Format("Exception while syncing BasicData; {0}", e), e, "SynchronizeTimeAndAttendanceCache", 203);
                await settingsManager.ReloadCachedCoreSetting(AssistedLivingSettingTypes.DataSyncedTime);
                throw;
            }

            Logger.Info(DEBUG_TAG, "Sync Basic Data Completed", "SynchronizeTimeAndAttendanceCache", 208);
            return true;
        }

        #endregion

        #region NFCTags

        /// <summary>
        /// A null response stores nothing, so the existing NFC tags stay in the cache. Otherwise
        /// every tag is mapped and the whole collection goes to the store in one call, even when
        /// the server list is empty. The six downloads below follow the same pattern.
        /// </summary>
        private async Task DownloadAndStoreNFCTags(List<string> organizationIDs)
        {
            Logger.Info(PROFILE_TAG, "Downloading NFCTags", "DownloadAndStoreNFCTags", 213);
            JsonNfcTagsResponse nfcTagsResponse = await this.serverConnection.GetNFCTags(organizationIDs);
            Logger.Info(PROFILE_TAG, "NFCTags downloaded", "DownloadAndStoreNFCTags", 215);

            if (nfcTagsResponse != null)
            {
                Logger.Info(PROFILE_TAG, "Storing " + nfcTagsResponse.NFCTags.Count + " NFCTags to DB", "DownloadAndStoreNFCTags", 219);

                NfcTagCollection newCache = new NfcTagCollection();
                foreach (var fetchedNFCTagObject in nfcTagsResponse.NFCTags)
                {
                    newCache.Add(this.serverConnection.Mapper.MapToModel<JsonNfcTag, NfcTag>(fetchedNFCTagObject, null));
                }

                // One store call receives the full set, so the store sees what the server sent as
                // a single collection rather than tag by tag.
                await modelManager.StoreNFCTags(newCache);

                Logger.Info(PROFILE_TAG, "Storing NFCTags completed", "DownloadAndStoreNFCTags", 225);
            }
        }

        #endregion

        #region ServiceCategories

        private async Task DownloadAndStoreServiceCategories()
        {
            Logger.Info(PROFILE_TAG, "Downloading ServiceCategories", "DownloadAndStoreServiceCategories", 230);
            // The server takes no organization ids for service categories, unlike the NFC tag
            // request.
            JsonServiceCategoriesResponse serviceCategoryResponse = await this.serverConnection.GetServiceCategories();
            Logger.Info(PROFILE_TAG, "ServiceCategories downloaded", "DownloadAndStoreServiceCategories", 232);

            if (serviceCategoryResponse != null)
            {
                Logger.Info(PROFILE_TAG, "Storing " + serviceCategoryResponse.ServiceCategories.Count + " ServiceCategories to DB", "DownloadAndStoreServiceCategories", 236);

                ServiceCategoryCollection newCache = new ServiceCategoryCollection();
                foreach (var serviceCategory in serviceCategoryResponse.ServiceCategories)
                {
                    newCache.Add(this.serverConnection.Mapper.MapToModel<JsonServiceCategory, ServiceCategory>(serviceCategory, null));
                }

                // Null response leaves cached service categories as they are; an empty list still
                // reaches the store.
                await modelManager.StoreServiceCategories(newCache);

                Logger.Info(PROFILE_TAG, "Storing ServiceCategories completed", "DownloadAndStoreServiceCategories", 242);
            }
        }

        #endregion

        #region SpecifiedTimeCategories

        private async Task DownloadAndStoreSpecifiedTimeCategories()
        {
            Logger.Info(PROFILE_TAG, "Downloading SpecifiedTimeCategories", "DownloadAndStoreSpecifiedTimeCategories", 247);
            // Same pattern for specified time categories: a null response skips storing, otherwise
            // every item is mapped and stored in one call.
            JsonSpecifiedTimeCategoriesResponse activityCategoryResponse = await this.serverConnection.GetSpecifiedTimeCategories();
            Logger.Info(PROFILE_TAG, "SpecifiedTimeCategories downloaded", "DownloadAndStoreSpecifiedTimeCategories", 249);

            if (activityCategoryResponse != null)
            {
                Logger.Info(PROFILE_TAG, "Storing " + activityCategoryResponse.SpecifiedTimeCategories.Count + " SpecifiedTimeCategories to DB", "DownloadAndStoreSpecifiedTimeCategories", 253);

                SpecifiedTimeCategoryCollection newCache = new SpecifiedTimeCategoryCollection();
                foreach (var activityCategory in activityCategoryResponse.SpecifiedTimeCategories)
                {
                    newCache.Add(this.serverConnection.Mapper.MapToModel<JsonSpecifiedTimeCategory, SpecifiedTimeCategory>(activityCategory, null));
                }

                await modelManager.StoreSpecifiedTimeCategories(newCache);

                Logger.Info(PROFILE_TAG, "Storing SpecifiedTimeCategories completed", "DownloadAndStoreSpecifiedTimeCategories", 258);
            }
        }

        #endregion

        #region Services

        private async Task DownloadAndStoreServices()
        {
            Logger.Info(PROFILE_TAG, "Downloading Services", "DownloadAndStoreServices", 263);
            // The services stored here are the ones the ordered-services step looks up by id, so
            // that step only finds services that this download has stored.
            JsonServicesResponse serviceResponse = await this.serverConnection.GetServices();
            Logger.Info(PROFILE_TAG, "Services downloaded", "DownloadAndStoreServices", 265);

            if (serviceResponse != null)
            {
                Logger.Info(PROFILE_TAG, "Storing " + serviceResponse.Services.Count + " Services to DB", "DownloadAndStoreServices", 269);

                ServiceCollection newCache = new ServiceCollection();
                foreach (var service in serviceResponse.Services)
                {
                    newCache.Add(this.serverConnection.Mapper.MapToModel<JsonService, Service>(service, null));
                }

                // All mapped services are passed to one store call.
                await modelManager.StoreServices(newCache);

                Logger.Info(PROFILE_TAG, "Storing Services completed", "DownloadAndStoreServices", 275);
            }
        }

        #endregion

        #region ActivityNoteTypes

        private async Task DownloadAndStoreActivityNoteTypes()
        {
            Logger.Info(PROFILE_TAG, "Downloading ActivityNoteTypes", "DownloadAndStoreActivityNoteTypes", 280);
            // Note types follow the same rule: store only on a non-null response, with the full
            // mapped collection.
            JsonNoteTypesResponse noteTypeResponse = await this.serverConnection.GetActivityNoteTypes();
            Logger.Info(PROFILE_TAG, "ActivityNoteTypes downloaded", "DownloadAndStoreActivityNoteTypes", 282);

            if (noteTypeResponse != null)
            {
                Logger.Info(PROFILE_TAG, "Storing " + noteTypeResponse.NoteTypes.Count + " NoteTypes to DB", "DownloadAndStoreActivityNoteTypes", 286);

                ActivityNoteTypeCollection newCache = new ActivityNoteTypeCollection();
                foreach (var noteType in noteTypeResponse.NoteTypes)
                {
                    newCache.Add(this.serverConnection.Mapper.MapToModel<JsonNoteType, ActivityNoteType>(noteType, null));
                }

                await modelManager.StoreActivityNoteTypes(newCache);

                Logger.Info(PROFILE_TAG, "Storing NoteTypes completed", "DownloadAndStoreActivityNoteTypes", 292);
            }
        }

        #endregion

        #region ResourceTasks

        private async Task DownloadAndStoreResourceTasks()
        {
            Logger.Info(PROFILE_TAG, "Downloading ResourceTasks", "DownloadAndStoreResourceTasks", 297);
            // Resource tasks: a null response leaves the cache untouched; otherwise each task is
            // mapped and all are stored together.
            JsonResourceTaskResponse resourceTasksResponse = await this.serverConnection.GetResourceTasks();
            Logger.Info(PROFILE_TAG, "ResourceTasks downloaded", "DownloadAndStoreResourceTasks", 299);

            if (resourceTasksResponse != null)
            {
                Logger.Info(PROFILE_TAG, "Storing " + resourceTasksResponse.ResourceTasks.Count + " RespurcesTasks to DB", "DownloadAndStoreResourceTasks", 303);

                ResourceTaskCollection newCache = new ResourceTaskCollection();
                foreach (var resourceTask in resourceTasksResponse.ResourceTasks)
                {
                    newCache.Add(this.serverConnection.Mapper.MapToModel<JsonResourceTask, ResourceTask>(resourceTask, null));
                }

                await modelManager.StoreResourceTasks(newCache);

                Logger.Info(PROFILE_TAG, "Storing ResourceTasks completed", "DownloadAndStoreResourceTasks", 309);
            }
        }

        #endregion

        #region ResourceTaskCategories

        private async Task DownloadAndStoreResourceTaskCategories()
        {
            Logger.Info(PROFILE_TAG, "Downloading ResourceTasksCategories", "DownloadAndStoreResourceTaskCategories", 314);
            // Resource task categories are fetched and stored the same way as the other reference
            // data.
            JsonResourceTaskCategoryResponse resourceTaskCategoryResponse = await this.serverConnection.GetResourceTaskCategories();
            Logger.Info(PROFILE_TAG, "ResourceTasksCategories downloaded", "DownloadAndStoreResourceTaskCategories", 316);

            if (resourceTaskCategoryResponse != null)
            {
                Logger.Info(PROFILE_TAG, "Storing " + resourceTaskCategoryResponse.ResourceTaskCategories.Count + " ResourceTasksCategories to DB", "DownloadAndStoreResourceTaskCategories", 320);

                ResourceTaskCategoryCollection newCache = new ResourceTaskCategoryCollection();
                foreach (var resourceTaskCategory in resourceTaskCategoryResponse.ResourceTaskCategories)
                {
                    newCache.Add(this.serverConnection.Mapper.MapToModel<JsonResourceTaskCategory, ResourceTaskCategory>(resourceTaskCategory, null));
                }

                await modelManager.StoreResourceTaskCategories(newCache);

                Logger.Info(PROFILE_TAG, "Storing ResourceTasksCategories completed", "DownloadAndStoreResourceTaskCategories", 326);
            }
        }

        #endregion

        #region PlannedWorkshifts

        /// <summary>
        /// Returns false without touching the store when the current user lacks the planned
        /// permission in the current organization. Otherwise it runs three passes in order: remove
        /// cached Planned workshifts the server no longer lists, upsert every server workshift,
        /// then refresh ordered services for the union of their clients. It raises
        /// PlannedWorkshiftsUpdated last and returns true.
        /// </summary>
        private async Task<bool> DownloadAndStorePlannedWorkshifts()
        {
            var hasPermission = await this.permissionManager.HasPermission(TimeAndAttendancePermissionType.PlannedTimeAndAttendance, authurization.CurrentUserId, authurization.CurrentOrganizationId);
            if (!hasPermission)
            {
                return false;
            }
            else
            {
                var clientIds = new List<string>();
                var jsonPlannedWorkshifts = await this.serverConnection.GetPlannedWorkshifts(authurization.CurrentUserId, authurization.CurrentOrganizationId);
                Logger.Info("CacheManager", string.Format("Server returned {0} PlannedWorkshifts.", jsonPlannedWorkshifts.PlannedWorkShifts.Count), "DownloadAndStorePlannedWorkshifts", 337);

                // Get a list of the current PlannedWorkshifts
                var currentPlannedWorkshifts = await this.modelManager.GetPlannedWorkshiftsByResourceId(authurization.CurrentUserId);

                // Remove no longer valid plannedWorkshifts
                foreach (var existing in currentPlannedWorkshifts)
                {
                    // Only workshifts still in Planned state are removed. Example: the cache holds
                    // A (Planned) and B (another state) and the server returns only C. A is
                    // removed with its activities, B stays so local work is kept, and C is
                    // inserted in the next pass. The match is a linear scan over the server list
                    // for each cached workshift.
                    if (existing.State == WorkshiftState.Planned && !jsonPlannedWorkshifts.PlannedWorkShifts.Any(ws => ws.Id == existing.ObjectId))
                    {
                        Logger.Info("CacheManager", string.Format("Detected deleted plannedworkshift. ObjectId: {0} Removing it from cache.", existing.ObjectId), "DownloadAndStorePlannedWorkshifts", 346);
                        // Workshift was not found, remove it from Cache
                        var plannedClientActivities = await this.modelManager.GetPlannedClientActivitiesByPlannedWorkshiftId(existing.ObjectId);
                        Logger.Debug("CacheManager", string.Format("Found {0} PlannedClientActivities in PlannedWorkshift {1} to Remove", plannedClientActivities.Count, existing.ObjectId), "DownloadAndStorePlannedWorkshifts", 348);

                        var plannedResourceActivities = await this.modelManager.GetPlannedResourceActivitiesByPlannedWorkshiftId(existing.ObjectId);
                        Logger.Debug("CacheManager", string.Format("Found {0} PlannedResourceActivities in PlannedWorkshift {1} to Remove", plannedResourceActivities.Count, existing.ObjectId), "DownloadAndStorePlannedWorkshifts", 350);

                        foreach (var plannedClientActivity in plannedClientActivities)
                        {
                            Logger.Debug("CacheManager", string.Format("Removing up PlannedClientActivity {0} with State {1}", plannedClientActivity.ObjectId, plannedClientActivity.CurrentState), "DownloadAndStorePlannedWorkshifts", 355);
                            await this.modelManager.RemovePlannedClientActivityById(plannedClientActivity.ObjectId);
                        }

                        foreach (var plannedResourceActivity in plannedResourceActivities)
                        {
                            Logger.Debug("CacheManager", string.Format("Removing up PlannedResourceActivities {0} with State {1}", plannedResourceActivity.ObjectId, plannedResourceActivity.CurrentState), "DownloadAndStorePlannedWorkshifts", 362);
                            await this.modelManager.RemovePlannedResourceActivityById(plannedResourceActivity.ObjectId);
                        }

                        // The workshift record is removed only after its client and resource
                        // activities.
                        await this.modelManager.RemovePlannedWorkshiftById(existing.ObjectId);
                        Logger.Debug("CacheManager", string.Format("PlannedWorkshiftId: {0} has been removed", existing.ObjectId), "DownloadAndStorePlannedWorkshifts", 367);
                    }
                }

                // Update the cached ones
                foreach (var workshift in jsonPlannedWorkshifts.PlannedWorkShifts)
                {
                    // Each server workshift goes through the same upsert used by the
                    // single-workshift sync.
                    var clientsInWorkshift = await UpdatePlannedWorkshift(workshift);
                    foreach (var client in clientsInWorkshift)
                    {
                        // Client ids are deduplicated across workshifts. Example: a client in
                        // three workshifts appears once, so its ordered services are downloaded
                        // once.
                        if (!clientIds.Contains(client))
                        {
                            clientIds.Add(client);
                        }
                    }
                }
                // Runs after every workshift has been stored, over the combined client list.
                await DownloadAndStoreClientsOrderedServices(clientIds);

                // Handlers run before the calling method commits the transaction, so they see the
                // store while the transaction is still open.
                if (PlannedWorkshiftsUpdated != null)
                {
                    //This has to run synchronously, because: 
                    // ("the method will return after all event handlers are called") - which is NOT true if you call, then await.
                    await AsyncEventHandlerHelper.InvokeAllAsync(PlannedWorkshiftsUpdated);
                }

                return true;
            }
        }

        /// <summary>
        /// For each non-blank client id, fetches the client's ongoing ordered services, keeps only
        /// those whose id matches a cached Service, and stores them if at least one matched. Errors
        /// are logged and swallowed per client, so the loop always goes on to the next id.
        /// </summary>
        private async Task DownloadAndStoreClientsOrderedServices(List<String> clientIds)
        {
            // for all the clients in the plannedWorkshift, we need to download the services ordered for them.
            foreach (var clientId in clientIds)
            {
                // A client activity mapped without a client id adds a blank entry to the list; it
                // is skipped here.
                if (!String.IsNullOrWhiteSpace(clientId))
                {
                    try
                    {
                        var ongoingServices = await serverConnection.GetClientsOngoingOrderedServices(clientId, authurization.CurrentOrganizationId);
                        var orderedServices = new ServiceCollection();
                        foreach (var service in ongoingServices)
                        {
                            // This depends on services already stored by the reference-data sync;
                            // if none are cached, every lookup misses and nothing is written for
                            // the client.
                            var cachedService = await modelManager.GetServiceById(service.Id);
                            if (cachedService != null)
                            {
                                orderedServices.Add(cachedService);
                            }
                        }
                        // Example: the server lists 3 services and 2 are cached, so those 2 are
                        // stored. If 0 are cached, the store is skipped and whatever was stored
                        // before for that client stays.
                        if (orderedServices != null && orderedServices.Count > 0)
                        {
                            await modelManager.UpdateOrderedServicesForClient(clientId, orderedServices);
                        }
                    }
                    catch (TimeAndAttendanceException aex)
                    {
                        // Both catch branches only log, with the same message; they differ only in
                        // the exception type they match.
                        Logger.Error(DEBUG_TAG, string.Format("RenritoSharedCoreException while getting ordered service for clientId{0}. Exception: {1}", clientId, aex), aex, "DownloadAndStoreClientsOrderedServices", 414);
                    }
                    catch (Exception ex)
                    {
                        Logger.Error(DEBUG_TAG, string.Format("RenritoSharedCoreException while getting ordered service for clientId{0}. Exception: {1}", clientId, ex), ex, "DownloadAndStoreClientsOrderedServices", 418);
                    }
                }
            }
        }

        /// <summary>
        /// Maps the server workshift and makes the current user its resource. If the workshift is
        /// cached, it keeps the cached State and IsCompleted and removes cached activities the
        /// server dropped, but only those still Planned. Then it upserts each client and resource
        /// activity and stores the workshift last. Returns the distinct client ids in server order;
        /// the list is empty when there are no client activities.
        /// </summary>
        private async Task<List<String>> UpdatePlannedWorkshift(JsonPlannedWorkshift jsonWorkshift)
        {
            Logger.Info(DEBUG_TAG, string.Format("Starting to update planned workshift {0}. Containing {1} PlannedClientActivities and {2} PlannedResourceActivities.", jsonWorkshift.Id, jsonWorkshift.PlannedClientActivities.Count, jsonWorkshift.PlannedResourceActivities.Count), "UpdatePlannedWorkshift", 425);
            var clientsInPlannedWorkshift = new List<string>();
            var workshift = this.serverConnection.Mapper.MapToModel<JsonPlannedWorkshift, PlannedWorkshift>(jsonWorkshift, null);
            // Setting the resource id lets the removal pass of the next bulk sync find this
            // workshift by the current user.
            workshift.ResourceId = authurization.CurrentUserId;

            var existingPlannedWorkshift = await this.modelManager.GetPlannedWorkshiftsById(workshift.ObjectId);
            if (existingPlannedWorkshift != null)
            {
                Logger.Info("CacheManager", string.Format("Plannedworkshift Id {0} already existed in database, attempting to update.", jsonWorkshift.Id), "UpdatePlannedWorkshift", 435);
                // For these two fields, local progress wins over the server copy.
                workshift.IsCompleted = existingPlannedWorkshift.IsCompleted;
                workshift.State = existingPlannedWorkshift.State;

                var existingClientActivites = await existingPlannedWorkshift.GetPlannedClientActivities(this.modelManager, false);
                Logger.Info("CacheManager", string.Format("Found {0} PlannedClientActivities already existed in database for PlannedWorkshift Id: {1}", existingClientActivites.Count, jsonWorkshift.Id), "UpdatePlannedWorkshift", 443);
                foreach (var clientActivity in existingClientActivites)
                {
                    // An activity the server dropped is removed only while it is still Planned;
                    // one already started stays in the cache.
                    if (!jsonWorkshift.PlannedClientActivities.Any(pca => pca.Id == clientActivity.ObjectId) && clientActivity.CurrentState == ActivityState.Planned)
                    {
                        Logger.Info("CacheManager", string.Format("Detected deleted PlannedClientActivity Id: {0} For PlannedWorkshift Id {1}, Removing it from cache.", clientActivity.ObjectId, existingPlannedWorkshift.ObjectId), "UpdatePlannedWorkshift", 449);
                        // activity was not found, remove it from Cache
                        await this.modelManager.RemovePlannedClientActivityById(clientActivity.ObjectId);
                    }
                }

                var existingResourceActivities = await existingPlannedWorkshift.GetPlannedResourceActivities(this.modelManager, false);
                Logger.Info("CacheManager", string.Format("Found {0} PlannedResourceActivities already existed in database for PlannedWorkshift Id: {1}", existingResourceActivities.Count, jsonWorkshift.Id), "UpdatePlannedWorkshift", 456);
                foreach (var resourceActivity in existingResourceActivities)
                {
                    if (!jsonWorkshift.PlannedResourceActivities.Any(pra => pra.Id == resourceActivity.ObjectId) && resourceActivity.CurrentState == ActivityState.Planned)
                    {
                        Logger.Info("CacheManager", string.Format("Detected deleted PlannedResourceActivity Id: {0} For PlannedWorkshift Id {1}, Removing it from cache.", resourceActivity.ObjectId, existingPlannedWorkshift.ObjectId), "UpdatePlannedWorkshift", 461);
                        // activity was not found, remove it from Cache
                        await this.modelManager.RemovePlannedResourceActivityById(resourceActivity.ObjectId);
                    }
                }
            }
            else
            {
                Logger.Info("CacheManager", string.Format("Plannedworkshift Id {0} DONT exist in database, This is something new.", jsonWorkshift.Id), "UpdatePlannedWorkshift", 467);
            }

            foreach (var jsonClientActivity in jsonWorkshift.PlannedClientActivities)
            {
                // This is the fresh server copy; the cached record is the similarly named variable
                // read below, and only this copy is stored.
                var existingPlannedClientActivity = this.serverConnection.Mapper.MapToModel<JsonPlannedClientActivities, PlannedClientActivity>(jsonClientActivity, null);
                // A blank resource id on the server copy defaults to the current user.
                if (String.IsNullOrWhiteSpace(existingPlannedClientActivity.ResourceId))
                {
                    existingPlannedClientActivity.ResourceId = authurization.CurrentUserId;
                }

                var existingPlannedClientAtivity = await this.modelManager.GetPlannedClientActivityById(jsonClientActivity.Id);
                if (existingPlannedClientAtivity != null)
                {
                    Logger.Info("CacheManager", string.Format("PlannedClientActivity Id {0} already existed in database for PlannedWorkshift Id {1}, attempting to update.", jsonClientActivity.Id, jsonWorkshift.Id), "UpdatePlannedWorkshift", 480);
                    // As with the workshift, the cached state and completion override the server's
                    // values.
                    existingPlannedClientActivity.CurrentState = existingPlannedClientAtivity.CurrentState;
                    existingPlannedClientActivity.IsCompleted = existingPlannedClientAtivity.IsCompleted;
                    // Comments are removed whatever the state, then reinserted from the server
                    // below, so comments always mirror the server.
                    await this.modelManager.RemoveAllPlannedActivityCommentsByPlannedClientActivityId(existingPlannedClientAtivity.ObjectId);
                    // Services are dropped only while the activity is still Planned; after that,
                    // the local services are kept and the server's are ignored.
                    if (existingPlannedClientAtivity.CurrentState == ActivityState.Planned)
                    {
                        Logger.Debug("CacheManager", string.Format("Removing the PlannedServices for PlannedClientActivity Id {0} in Workshift {1} since it is still Planned, will recreate services later.", jsonClientActivity.Id, jsonWorkshift.Id), "UpdatePlannedWorkshift", 491);
                        await this.modelManager.RemovePlannedServicesByPlannedClientActivityId(existingPlannedClientAtivity.ObjectId);
                    }
                }
                else
                {
                    Logger.Info("CacheManager", string.Format("PlannedClientActivity Id {0} DONT exist in database for PlannedWorkshift Id {1}, This is something new.", jsonClientActivity.Id, jsonWorkshift.Id), "UpdatePlannedWorkshift", 496);
                }

                // Insert new comments
                var comments = new PlannedClientActivityCommentCollection();
                foreach (var comment in jsonClientActivity.PlannedActivityComments)
                {
                    var c = this.serverConnection.Mapper.MapToModel<JsonPlannedActivityComment, PlannedClientActivityComment>(comment, null);
                    c.PlannedClientActivityId = existingPlannedClientActivity.ObjectId;
                    comments.Add(c);
                }
                // Called even when the server sent no comments, in which case an empty collection
                // is stored.
                await modelManager.StorePlannedActivityComments(comments);


                // Links the activity to the workshift through the mapped workshift's ObjectId.
                existingPlannedClientActivity.WorkshiftId = workshift.ObjectId;
                await this.modelManager.StorePlannedClientActivity(existingPlannedClientActivity);
                // Mirrors the removal above: new activities and ones still Planned get the
                // server's services. Example: a cached activity in another state keeps its old
                // services and skips this loop, so no duplicates are added.
                if (existingPlannedClientAtivity == null || existingPlannedClientAtivity.CurrentState == ActivityState.Planned)
                {
                    Logger.Debug("CacheManager", string.Format("Storing {0} PlannedServices for PlannedClientActivity Id {1} ", jsonClientActivity.PlannedServices.Count, jsonClientActivity.Id), "UpdatePlannedWorkshift", 514);
                    foreach (var jsonService in jsonClientActivity.PlannedServices)
                    {
                        var service = this.serverConnection.Mapper.MapToModel<JsonPlannedService, PlannedService>(jsonService, null);
                        service.PlannedClientActivityId = existingPlannedClientActivity.ObjectId;
                        await this.modelManager.StorePlannedService(service);
                    }
                }

                // Update the client

                if (!clientsInPlannedWorkshift.Contains(existingPlannedClientActivity.ClientId))
                {
                    // Keeps the list distinct; a missing client id can be added once and is
                    // skipped later by the blank check.
                    clientsInPlannedWorkshift.Add(existingPlannedClientActivity.ClientId);
                }
            }

            foreach (var jsonResourceActivity in jsonWorkshift.PlannedResourceActivities)
            {
                // Resource activities carry no comments or services, so they only link to the
                // workshift and keep the cached state and completion.
                var plannedResourceActivity = this.serverConnection.Mapper.MapToModel<JsonPlannedResourceActivity, PlannedResourceActivity>(jsonResourceActivity, null);
                plannedResourceActivity.WorkshiftId = workshift.ObjectId;

                var existingResourceActivity = await this.modelManager.GetPlannedResourceActivityById(jsonResourceActivity.Id);
                if (existingResourceActivity != null)
                {
                    Logger.Info("CacheManager", string.Format("PlannedResourceActivity Id {0} already existed in database for PlannedWorkshift Id {1}, attempting to update.", jsonResourceActivity.Id, jsonWorkshift.Id), "UpdatePlannedWorkshift", 536);
                    plannedResourceActivity.CurrentState = existingResourceActivity.CurrentState;
                    plannedResourceActivity.IsCompleted = existingResourceActivity.IsCompleted;
                }
                else
                {
                    Logger.Info("CacheManager", string.Format("PlannedResourceActivity Id {0} DONT exist in database for PlannedWorkshift Id {1}, This is something new.", jsonResourceActivity.Id, jsonWorkshift.Id), "UpdatePlannedWorkshift", 542);
                }
                // Stored whether new or existing, with the merged state.
                await this.modelManager.StorePlannedResourceActivity(plannedResourceActivity);
            }
            // The workshift is stored after all its activities, carrying the merged State and
            // IsCompleted.
            await this.modelManager.StorePlannedWorkshift(workshift);

            return clientsInPlannedWorkshift;
        }

        #endregion

    }
}
