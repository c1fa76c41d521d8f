/*
 * Keeps the local digital-key store in step with the server: it downloads locks, lock keys, access
 * items, key files, schedules, restrictions and related records, maps each JSON item to a model
 * object and hands the lists to the model manager. The work starts either from events raised by
 * the assisted-living sync manager, which the constructor subscribes to, or from three public sync
 * methods. The full cache sync runs its downloads concurrently and raises AccessesRefreashed only
 * when all of them succeed. The public methods wrap their downloads in a model manager transaction
 * that is committed or rolled back. Both lock-key paths also set AccessSanitizeTime from the
 * nearest key expiry.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using DalviDex.AssistedLiving.Authorization;
using DalviDex.AssistedLiving.DigitalKey.Authorization;
using DalviDex.AssistedLiving.DigitalKey.Helpers;
using DalviDex.AssistedLiving.DigitalKey.ResourcePermissions;
using DalviDex.AssistedLiving.DigitalKey.Server;
using DalviDex.AssistedLiving.DigitalKey.Server.Model;
using DalviDex.AssistedLiving.DigitalKey.Server.Response;
using DalviDex.AssistedLiving.DigitalKey.Settings;
using DalviDex.AssistedLiving.Model;
using DalviDex.AssistedLiving.Model.Cache;
using DalviDex.AssistedLiving.Server.Objects;
using SharedCore.Exceptions;
using SharedCore.Helpers;
using SharedCore.Logging;
using SharedCore.ResourcePermissions;
using SharedCore.ResourcePermissions.Model;
using SharedCore.Server;
using SharedCore.Settings;
using SharedCore.Settings.Model;
using SharedCore.Time;
using DalviDex.Bluetooth.Interfaces;

namespace DalviDex.AssistedLiving.DigitalKey.Model.Cache
{
    /// <summary>
    /// Each download method follows the same three steps: a call on serverConnection, mapping
    /// through serverConnection.Mapper, and storage through modelManager. Settings and permissions
    /// are read and written through the injected managers rather than held here.
    /// </summary>
    class DigitalKeySyncManager : IDigitalKeySyncManager
    {
        /// <summary>
        /// Tag passed to the logger by most methods here; SyncDisconnectedLocks logs under its own
        /// method name instead.
        /// </summary>
        private const string DEBUG_TAG = "DigitalKeySyncManager";
        private readonly ModelManager modelManager;
        private readonly ISettingsManager settingsManager;
        private readonly IPermissionManager permissionManager;
        private readonly ServerConnection serverConnection;
        private readonly IConnectionStatusManager connectionStatusManager;
        private readonly IBluetoothManager bluetoothManager;
        /// <summary>
        /// Supplies CurrentUserId and CurrentOrganizationId. These are used for the locksmith
        /// permission check and as the single organization for the public SyncLockAccess and
        /// SyncLockAccessSchedules calls.
        /// </summary>
        private readonly IDigitalKeyAuthorization authurization;

        /// <summary>
        /// Raised with no arguments at the end of SynchronizeDigitalKeyCache, and only after every
        /// download task and the sanitize-time update have succeeded; a failed sync does not raise
        /// it.
        /// </summary>
        public event AsyncEventHandlerHelper.MultiAsyncEventHandler AccessesRefreashed;

        public bool BackgroundSyncInProgress { get; private set; }

        /// <summary>
        /// Local time at which stored accesses should next be re-checked. It is the earliest lock
        /// key expiry reported by the model manager, or 20 hours from now when that call returns
        /// DateTime.MaxValue. Both SyncLockAccess and the full cache sync write it, and it is
        /// publicly settable.
        /// </summary>
        public DateTime AccessSanitizeTime { get; set; }

        /// <summary>
        /// The assisted-living sync manager is not stored; only its six events are subscribed.
        /// Those handlers then drive the full cache sync, group relations, settings and cache
        /// clearing whenever that object raises them.
        /// </summary>
        internal DigitalKeySyncManager(IAssistedLivingSyncManager assistedLivingSyncManager, IDigitalKeyAuthorization userIdentification, ModelManager model, ISettingsManager settings, IPermissionManager permission, ServerConnection server, IConnectionStatusManager connectionStatus, IBluetoothManager bluetoothManager)
        {
            this.modelManager = model;
            this.settingsManager = settings;
            this.permissionManager = permission;
            this.serverConnection = server;
            this.connectionStatusManager = connectionStatus;
            this.bluetoothManager = bluetoothManager;
            this.authurization = userIdentification;
            assistedLivingSyncManager.OnSettingsSynced += AssistedLivingSyncManager_OnSettingsSynced;
            assistedLivingSyncManager.OnCacheSynchronizing += AssistedLivingSyncManager_OnCacheSynchronizing;
            assistedLivingSyncManager.OnGroupsSynced += AssistedLivingSyncManager_OnGroupsSynced;
            assistedLivingSyncManager.OnCacheClear += AssistedLivingSyncManager_OnClearCache;
            assistedLivingSyncManager.OnFullCacheClear += AssistedLivingSyncManager_OnFullCacheClear;
            assistedLivingSyncManager.OnRollback += AssistedLivingSyncManager_OnRollback;

            // The report handler is built from the same model, server connection and connection
            // status manager instances that this class uses.
            this.ReportHandler = new DigitalKeyReportHandler(model,server,connectionStatusManager);

        }

        internal IReportHandler ReportHandler { get; }

        /// <summary>
        /// Downloads disconnected locks, their lock keys and their key files concurrently inside
        /// one model transaction, without clearing existing rows first. Unlike SyncLockAccess, it
        /// neither checks the server connection nor filters error codes. Any failure, including
        /// being offline, rolls the transaction back and is rethrown; success commits and returns
        /// true.
        /// </summary>
        public async Task<bool> SyncDisconnectedLocks()
        {
            Logger.Info(nameof(SyncDisconnectedLocks), $@"Starting to Sync Disconnected Locks", nameof(SyncDisconnectedLocks));
            Exception caughtSyncException = null;
            // The transaction opens before the downloads so that the writes from the three
            // concurrent tasks can be undone together.
            await this.modelManager.BeginTransaction();
            try
            {
                var tasks = new List<Task>
                {
                    this.DownloadAndStoreDisconnectedLocks(),
                    this.DownloadAndStoreDisconnectedLockKeys(),
                    this.DownloadAndStoreDisconnectedKeyFiles(),
                };
                // WhenAll waits for all three tasks to finish. If more than one fails, awaiting it
                // rethrows only the first exception, so only that one is logged and relayed.
                await Task.WhenAll(tasks);
            }
            catch (Exception ex)
            {
                Logger.Error(nameof(SyncDisconnectedLocks), $@"Exception while syncing Disconnected Locks; {ex}", ex, nameof(SyncDisconnectedLocks));
                caughtSyncException = ex;
            }

            // The exception is held in a variable so that rollback and rethrow happen in one place
            // after the try. Commit is reached only when nothing was caught.
            if (caughtSyncException != null)
            {
                Logger.Warn(nameof(SyncDisconnectedLocks), $@"Rollback on transaction and relay exception!", null, nameof(SyncDisconnectedLocks));
                await this.modelManager.RollbackTransaction();
                throw caughtSyncException;
            }

            await this.modelManager.CommitTransaction();
            Logger.Info(nameof(SyncDisconnectedLocks), @"Sync Disconnected Locks Completed", nameof(SyncDisconnectedLocks));
            return true;
        }

        /// <summary>
        /// Refreshes only the lock keys and access items for the current organization, plus
        /// disconnected lock keys for locksmiths, inside one transaction. An unverified or
        /// unconnected server is treated as a normal outcome: the error is logged, the transaction
        /// is committed and true is returned. Callers therefore cannot tell a skipped sync from a
        /// completed one by the result.
        /// </summary>
        public async Task<bool> SyncLockAccess()
        {
            Logger.Info(DEBUG_TAG, @"Starting to Sync LockAccess", nameof(this.SyncLockAccess));
            Exception caughtSyncException = null;
            await this.modelManager.BeginTransaction();
            try
            {
                // The true argument is passed through to the connection status check. Any state
                // other than Connected becomes ServerNotVerified, so it takes the quiet path in
                // the first catch block.
                var serverConnectionState =
                    await this.connectionStatusManager.GetConnectionStatus<ServerConnection>(true);
                if (serverConnectionState != ServerConnectionState.Connected)
                {
                    throw new SharedCoreException(SharedCoreErrorCode.ServerNotVerified);
                }
                
                // Existing lock keys and access items are removed before the download, so the
                // stored set becomes what the server returns now, minus expired keys. If a later
                // step fails with another error, the rollback restores the removed rows.
                await this.modelManager.RemoveAllLockKeys();
                await this.modelManager.RemoveAllAccessItems();
                await this.DownloadAndStoreLockKeys(new List<string>() { authurization.CurrentOrganizationId });

                // Locksmith permission is checked for the current user in the current
                // organization. Only for such users are disconnected lock keys added on top of the
                // organization's keys.
                var userIsLocksmith = await this.permissionManager.HasPermission(DigitalKeyPermissionType.Locksmith, this.authurization.CurrentUserId, this.authurization.CurrentOrganizationId);
                if (userIsLocksmith)
                {
                    await this.DownloadAndStoreDisconnectedLockKeys();
                }

                // The synced time is written in UTC, whereas the 20-hour fallback for
                // AccessSanitizeTime below uses local time.
                await settingsManager.UpdateCoreSetting(DigitalKeySettingTypes.AccessesSyncedTime, TimeManager.GetTimeUTC());

                // Example: if the earliest stored key expires at 14:00, the next sanitize is at
                // 14:00. If the model manager returns DateTime.MaxValue, a sync at 09:00 local
                // time sets it to 05:00 the next day.
                this.AccessSanitizeTime = await this.modelManager.GetClosestLockKeyExpirationDateTime();
                if (this.AccessSanitizeTime == DateTime.MaxValue)
                {
                    this.AccessSanitizeTime = TimeManager.GetTimeLocal().AddHours(20);
                }

                Logger.Debug(DEBUG_TAG, $@"Next sanitize update at: {this.AccessSanitizeTime.ToString()}", nameof(this.SyncLockAccess));
            }
            catch (SharedCoreException ex)
            {
                // Only these two codes are downgraded to an info log. Any other
                // SharedCoreException is kept, which causes a rollback and a rethrow.
                if (ex.GetEnumErrorCode() == SharedCoreErrorCode.ServerNotVerified
                    || ex.GetEnumErrorCode() == SharedCoreErrorCode.ServerNotConnected)
                {
                    Logger.Info(DEBUG_TAG, @"No server connection when downloading LockKeys", nameof(this.SyncLockAccess));
                }
                else
                {
                    caughtSyncException = ex;
                }
            }
            catch (Exception ex)
            {
                Logger.Error(DEBUG_TAG, $@"Exception while syncing LockKeys; {ex}", ex, nameof(this.SyncLockAccess));
                caughtSyncException = ex;
            }

            if (caughtSyncException != null)
            {
                Logger.Warn(DEBUG_TAG, @"Rollback on transaction and relay exception!", null, nameof(this.SyncLockAccess));
                await this.modelManager.RollbackTransaction();
                throw caughtSyncException;
            }

            await this.modelManager.CommitTransaction();
            Logger.Info(DEBUG_TAG, @"Sync LockKeys Completed", nameof(this.SyncLockAccess));
            return true;
        }

        /// <summary>
        /// Refreshes lock access schedules for the current organization inside a transaction. As in
        /// SyncLockAccess, being offline is logged and committed rather than rethrown, which leaves
        /// the cached schedules in place. Other failures roll back and are rethrown.
        /// </summary>
        public async Task<bool> SyncLockAccessSchedules()
        {
            Logger.Info(DEBUG_TAG, @"Starting to Sync LockAccessSchedules", nameof(this.SyncLockAccessSchedules));
            Exception caughtSyncException = null;
            await this.modelManager.BeginTransaction();
            try
            {
                var serverConnectionState =
                    await this.connectionStatusManager.GetConnectionStatus<ServerConnection>(true);
                if (serverConnectionState != ServerConnectionState.Connected)
                {
                    throw new SharedCoreException(SharedCoreErrorCode.ServerNotVerified);
                }
                
                // The list holds just the current organization id, so only that organization's
                // schedules are fetched. DownloadAndStoreLockAccessSchedules then removes every
                // stored schedule before storing these.
                await this.DownloadAndStoreLockAccessSchedules(new List<string>() {this.authurization.CurrentOrganizationId});

            }
            catch (SharedCoreException ex)
            {
                // ServerNotConnected can also come from the download call itself, not only from
                // the status check above; both codes take this path.
                if (ex.GetEnumErrorCode() == SharedCoreErrorCode.ServerNotVerified
                    || ex.GetEnumErrorCode() == SharedCoreErrorCode.ServerNotConnected)
                {
                    Logger.Info(DEBUG_TAG, @"No server connection when downloading LockSchedules, this is ok since we fallback on cached schedules", nameof(this.SyncLockAccessSchedules));
                }
                else
                {
                    caughtSyncException = ex;
                }
            }
            catch (Exception ex)
            {
                Logger.Error(DEBUG_TAG, $@"Exception while syncing Client Messages; {ex}", ex, nameof(this.SyncLockAccessSchedules));
                caughtSyncException = ex;
            }

            if (caughtSyncException != null)
            {
                Logger.Warn(DEBUG_TAG, @"Rollback on transaction and relay exception!", null, nameof(this.SyncLockAccessSchedules));
                await this.modelManager.RollbackTransaction();
                throw caughtSyncException;
            }

            await this.modelManager.CommitTransaction();
            Logger.Info(DEBUG_TAG, @"Sync LockAccessSchedules Completed", nameof(this.SyncLockAccessSchedules));
            return true;
        }
        
        /// <summary>
        /// Returns the model manager's task directly instead of awaiting it here; the plain cache
        /// clear uses ClearCacheData.
        /// </summary>
        private Task AssistedLivingSyncManager_OnClearCache()
        {
            return this.modelManager.ClearCacheData();
        }

        /// <summary>
        /// The full clear calls ClearAllData, whereas the plain cache clear above calls
        /// ClearCacheData.
        /// </summary>
        private Task AssistedLivingSyncManager_OnFullCacheClear()
        {
            return this.modelManager.ClearAllData();
        }

        /// <summary>
        /// Passes the rollback event from the assisted-living sync manager on to the model manager.
        /// </summary>
        private Task AssistedLivingSyncManager_OnRollback()
        {
            return this.modelManager.OnRollback();
        }

        /// <summary>
        /// Stores group relations one group at a time. Each id list is applied only when it is not
        /// null, so a null list leaves that group's existing relations as they are, while an empty
        /// list is still passed on. Lock ids go through the generic object relation update with the
        /// Lock object type. A null groups argument would throw at Count in the first log line.
        /// </summary>
        private async Task AssistedLivingSyncManager_OnGroupsSynced(List<JsonGroup> groups)
        {
            Logger.Info(DEBUG_TAG, $@"Storing {groups.Count} groups to DB", nameof(this.AssistedLivingSyncManager_OnGroupsSynced));

            foreach (JsonGroup group in groups)
            {
                if (group.MedicineCabinetIds != null)
                {
                    await this.modelManager.UpdateMedicineCabinetRelationsToGroup(group.Id, group.MedicineCabinetIds);
                }
                if (group.LocationIds != null)
                {
                    await this.modelManager.UpdateLocationRelationsToGroup(group.Id, group.LocationIds);
                }
                if (group.KeySafeIds != null)
                {
                    await this.modelManager.UpdateKeySafeRelationsToGroup(group.Id, group.KeySafeIds);
                }
                if (group.LockIds != null)
                {
                    await this.modelManager.UpdateRenritoObjectRelationsToGroup(group.Id, group.LockIds, RenritoObjectType.Lock);
                }
            }
        }

        /// <summary>
        /// Reduces the synced organizations to their ObjectIds and runs the full digital-key cache
        /// sync for them. An exception from that sync propagates back to the event raiser.
        /// </summary>
        private async Task AssistedLivingSyncManager_OnCacheSynchronizing(OrganizationCollection syncedOrganizations)
        {
            await SynchronizeDigitalKeyCache(syncedOrganizations.Select(o => o.ObjectId).ToList());
        }

        /// <summary>
        /// Copies each digital-key value from the synced settings into core settings, awaiting each
        /// write in turn so they run one after another. LighthouseDriveLabels is the only value
        /// serialized to a JSON string first; the others are stored as given.
        /// </summary>
        private async Task AssistedLivingSyncManager_OnSettingsSynced(JsonSettings eventArgs)
        {
            await this.settingsManager.UpdateCoreSetting(DigitalKeySettingTypes.DisplayLockBatteryStatus, eventArgs.DisplayLockBatteryStatus);
            await this.settingsManager.UpdateCoreSetting(DigitalKeySettingTypes.DisplayWarningOfNotConfirmedLockingPopup, eventArgs.DisplayWarningOfNotConfirmedLockingPopup);
            await this.settingsManager.UpdateCoreSetting(DigitalKeySettingTypes.EnableBatteryDepassivation, eventArgs.EnableBatteryDepassivation);
            await this.settingsManager.UpdateCoreSetting(DigitalKeySettingTypes.LighthouseDriveLabels, Newtonsoft.Json.JsonConvert.SerializeObject(eventArgs.LighthouseDriveLabels));
            await this.settingsManager.UpdateCoreSetting(DigitalKeySettingTypes.UrlToLightHouseDrive, eventArgs.UrlToLighthouseDrive);
            await this.settingsManager.UpdateCoreSetting(DigitalKeySettingTypes.B3fotaEnabled, eventArgs.BitByBitFirmwareDistributionEnabled);
            await this.settingsManager.UpdateCoreSetting(DigitalKeySettingTypes.B3fotaChunkSizeBytes, eventArgs.BitByBitFirmwareDistributionPackageSizeBytes);
            await this.settingsManager.UpdateCoreSetting(DigitalKeySettingTypes.B3fotaInitialArriveTransferSeconds, eventArgs.BitByBitFirmwareDistributionArrivalTransferDuration);
            await this.settingsManager.UpdateCoreSetting(DigitalKeySettingTypes.B3fotaInitialLeaveTransferSeconds, eventArgs.BitByBitFirmwareDistributionDepartureTransferDuration);
            await this.settingsManager.UpdateCoreSetting(DigitalKeySettingTypes.B3fotaInitialLockTransferSeconds, eventArgs.BitByBitFirmwareDistributionLockTransferDuration);
            await this.settingsManager.UpdateCoreSetting(DigitalKeySettingTypes.B3fotaInitialUnlockTransferSeconds, eventArgs.BitByBitFirmwareDistributionUnlockTransferDuration);
            await this.settingsManager.UpdateCoreSetting(DigitalKeySettingTypes.B3fotaSubsequentFallbackSeconds, eventArgs.BitByBitFirmwareDistributionBackoffDuration);
            await this.settingsManager.UpdateCoreSetting(DigitalKeySettingTypes.B3fotaSubsequentTransferSeconds, eventArgs.BitByBitFirmwareDistributionSequenceTransferDuration);
            await this.settingsManager.UpdateCoreSetting(DigitalKeySettingTypes.B3fotaNbrOfSubSeqConnectionAttempts, eventArgs.BitByBitFirmwareDistributionSequenceReconnections);
            await this.settingsManager.UpdateCoreSetting(DigitalKeySettingTypes.CriticalBatteryDenyLockCommunication, eventArgs.CriticalBatteryDenyLockCommunication);
            await this.settingsManager.UpdateCoreSetting(DigitalKeySettingTypes.CriticalBatteryDenyLockCommunicationDelay, eventArgs.CriticalBatteryDenyLockCommunicationDelay);
            await this.settingsManager.UpdateCoreSetting(DigitalKeySettingTypes.CriticalBatteryDenyLockCommunicationWarningDelay, eventArgs.CriticalBatteryDenyLockCommunicationWarningDelay);
            await this.settingsManager.UpdateCoreSetting(DigitalKeySettingTypes.BluetoothClassicDiscoveryDuration, eventArgs.BluetoothClassicDiscoveryDuration);
            await this.settingsManager.UpdateCoreSetting(DigitalKeySettingTypes.BluetoothLowEnergyDiscoveryDuration, eventArgs.BluetoothLowEnergyDiscoveryDuration);
        }

        /// <summary>
        /// Runs the full download for the given organizations. Eleven download tasks start at once
        /// and must all finish before the locksmith-only downloads begin. No transaction is opened
        /// here. On failure, the cached AccessesSyncedTime setting is reloaded and the exception is
        /// rethrown. On success, the synced time and AccessSanitizeTime are updated and
        /// AccessesRefreashed is raised.
        /// </summary>
        private async Task<bool> SynchronizeDigitalKeyCache(List<string> organizationIDs)
        {
            Logger.Info(DEBUG_TAG, @"Starting to Sync All", nameof(this.SynchronizeDigitalKeyCache));
            try
            {
                Logger.Debug(DEBUG_TAG, @"Starting cache update", nameof(this.SynchronizeDigitalKeyCache));
                // Every call starts as soon as the list is built, so these write through the same
                // model manager at the same time. Lock keys here are stored without first removing
                // old ones, unlike in SyncLockAccess.
                var tasks = new List<Task>
                {
                    this.DownloadAndStoreLocations(organizationIDs),
                    this.DownloadAndStoreLocks(organizationIDs),
                    this.DownloadAndStoreKeySafes(organizationIDs),
                    this.DownloadAndStoreMedicineCabinets(organizationIDs),
                    this.DownloadAndStoreParameters(),
                    this.DownloadAndStoreBluetoothTags(organizationIDs),
                    this.DownloadAndStoreLockKeys(organizationIDs),
                    this.DownloadAndStoreBlackLists(organizationIDs),
                    this.DownloadAndStoreKeyFiles(organizationIDs),
                    this.DownloadAndStoreLockAccessSchedules(organizationIDs),
                    this.DownloadAndStoreRestrictedLocks(organizationIDs)
                };
                // An empty organization list makes DownloadAndStoreRestrictedLocks throw
                // NoOrganizationAccess. That fails this await once the other tasks have completed.
                await Task.WhenAll(tasks);

                // The locksmith downloads run only after the main batch completes. They depend on
                // the Locksmith permission in the current organization, which is independent of
                // the organizationIDs being synced.
                var userIsLocksmith = await this.permissionManager.HasPermission(DigitalKeyPermissionType.Locksmith, this.authurization.CurrentUserId, this.authurization.CurrentOrganizationId);
                if (userIsLocksmith)
                {
                    var locksmithTasks = new List<Task>
                    {
                        this.DownloadAndStoreDisconnectedLocks(),
                        this.DownloadAndStoreDisconnectedLockKeys(),
                        this.DownloadAndStoreDisconnectedKeyFiles()
                    };
                    await Task.WhenAll(locksmithTasks);
                }

                // Reached only if every download above succeeded, so a failed sync never advances
                // the synced time.
                await settingsManager.UpdateCoreSetting(DigitalKeySettingTypes.AccessesSyncedTime, TimeManager.GetTimeUTC());

                // Uses the same sanitize-time rule as SyncLockAccess: the earliest key expiry, or
                // local now plus 20 hours when none is reported.
                this.AccessSanitizeTime = await this.modelManager.GetClosestLockKeyExpirationDateTime();
                if (this.AccessSanitizeTime == DateTime.MaxValue)
                {
                    this.AccessSanitizeTime = TimeManager.GetTimeLocal().AddHours(20);
                }

                Logger.Debug(DEBUG_TAG, $@"Next sanitize update at: {this.AccessSanitizeTime.ToString()}", nameof(this.SynchronizeDigitalKeyCache));


            }
            catch (Exception ex)
            {
                Logger.Error(DEBUG_TAG, $@"Exception while syncing BasicData; {ex}", ex, nameof(this.SynchronizeDigitalKeyCache));
                // Re-reads AccessesSyncedTime into the settings cache. The bare throw then
                // rethrows the caught exception with its original stack trace.
                await this.settingsManager.ReloadCachedCoreSetting(DigitalKeySettingTypes.AccessesSyncedTime);
                throw;
            }

            // The null-conditional call skips raising the event when nothing is subscribed.
            AccessesRefreashed?.Invoke();
            Logger.Info(DEBUG_TAG, @"Sync all Completed", nameof(this.SynchronizeDigitalKeyCache));
            return true;
        }

        /// <summary>
        /// Maps each downloaded location with a null destination, so the mapper builds a new
        /// Location, and stores the whole list in one call.
        /// </summary>
        private async Task DownloadAndStoreLocations(List<string> organizationIDs)
        {
            Logger.Info(DEBUG_TAG, @"Downloading Location", nameof(this.DownloadAndStoreLocations));
            var locationsResponse = await serverConnection.GetLocations(organizationIDs);
            Logger.Info(DEBUG_TAG, @"Location downloaded", nameof(this.DownloadAndStoreLocations));

            Logger.Info(DEBUG_TAG, $@"Storing {locationsResponse.Locations.Count} locations to DB", nameof(this.DownloadAndStoreLocations));

            var locations = new List<Location>();
            foreach (DigitalKey.Server.Model.JsonLocation jsonLocation in locationsResponse.Locations)
            {
                locations.Add(serverConnection.Mapper.MapToModel<DigitalKey.Server.Model.JsonLocation, Location>(jsonLocation, null));
            }

            await modelManager.StoreLocations(locations);
            Logger.Info(DEBUG_TAG, @"Storing locations completed", nameof(this.DownloadAndStoreLocations));
        }

        /// <summary>
        /// Maps each lock, computes its discharged battery status and wake-up setting, and marks
        /// whether it is disconnected. It also builds relation lists that tie the lock to its
        /// holder and the holder to clients. Locks are stored before the relation lists, which are
        /// written in four separate calls after the loop.
        /// </summary>
        private async Task DownloadAndStoreLocks(List<string> organizationIDs)
        {
            Logger.Info(DEBUG_TAG, @"Downloading Locks", nameof(this.DownloadAndStoreLocks));
            JsonLocksResponse locksResponse = await serverConnection.GetLocks(organizationIDs);
            Logger.Info(DEBUG_TAG, @"Locks downloaded", nameof(this.DownloadAndStoreLocks));

            Logger.Info(DEBUG_TAG, $@"Processing {locksResponse.Locks.Count} locks for DB storage", nameof(this.DownloadAndStoreLocks));
            
            var locks = new LockCollection();
            var renritoObjectToRenritoObjectHolderMappings = new List<RenritoObjectRenritoObjectHolderMapping>();
            var clientKeySafeMappings = new List<ClientKeySafeMapping>();
            var clientLocationMappings = new List<ClientLocationMapping>();
            var clientMedicineCabinetMappings = new List<ClientMedicineCabinetMapping>();
            foreach (JsonLock jsonlock in locksResponse.Locks)
            {
                var locallock = serverConnection.Mapper.MapToModel<JsonLock, Lock>(jsonlock, null);

                // Uses the settings manager's current values to set the lock's discharged battery
                // status.
                LockHelpers.CalculateBatteryStatusDischarged(locallock,this.settingsManager);

                // The wake-up value is resolved from the JSON lock together with the Bluetooth
                // manager, replacing whatever the mapper set.
                locallock.WakeUp = JsonLock.LockWakeUpResolver(jsonlock, bluetoothManager);

                // Example: no client ids and a null or empty location id give Disconnected = true.
                // A single client id, or a location id such as "A", gives false. The lock category
                // plays no part here.
                locallock.Disconnected = !jsonlock.ClientIds.Any() && string.IsNullOrEmpty(jsonlock.LocationId);

                locks.Add(locallock);

                // The order of these branches sets precedence. A client lock is tied to each of its
                // clients; a location lock reaches the location branch further down, which ties it
                // to its location and the location to its clients.
                if (locallock.Category == LockCategoryType.ClientLock && jsonlock.ClientIds.Any())
                {
                    // A client lock gets one holder mapping per client id, so a lock with clients
                    // c1 and c2 adds two mappings.
                    foreach (string clientId in jsonlock.ClientIds)
                    {
                        renritoObjectToRenritoObjectHolderMappings.Add(new RenritoObjectRenritoObjectHolderMapping
                        {
                            RenritoObjectId = locallock.ObjectId,
                            RenritoObjectType = RenritoObjectType.Lock,
                            RenritoObjectHolderId = clientId,
                            RenritoObjectHolderType = RenritoObjectHolderType.Client,
                        });
                    }
                }
                else if (locallock.Category == LockCategoryType.KeySafeLock && jsonlock.KeySafeId != null)
                {
                    // The key-safe branch adds one lock-to-key-safe mapping, then a
                    // client-to-key-safe mapping for each client id on the lock.
                    renritoObjectToRenritoObjectHolderMappings.Add(new RenritoObjectRenritoObjectHolderMapping
                    {
                        RenritoObjectId = locallock.ObjectId,
                        RenritoObjectType = RenritoObjectType.Lock,
                        RenritoObjectHolderId = jsonlock.KeySafeId,
                        RenritoObjectHolderType = RenritoObjectHolderType.KeySafe,
                    });
                    foreach (string clientId in jsonlock.ClientIds)
                    {
                        clientKeySafeMappings.Add(new ClientKeySafeMapping
                        {
                            ClientId = clientId,
                            KeySafeId = jsonlock.KeySafeId,
                        });
                    }
                }
                else if (locallock.Category == LockCategoryType.MedicineCabinetLock && jsonlock.MedicineCabinetId != null)
                {
                    // Follows the key-safe pattern, with the medicine cabinet as the holder and
                    // one client mapping per client id.
                    renritoObjectToRenritoObjectHolderMappings.Add(new RenritoObjectRenritoObjectHolderMapping
                    {
                        RenritoObjectId = locallock.ObjectId,
                        RenritoObjectType = RenritoObjectType.Lock,
                        RenritoObjectHolderId = jsonlock.MedicineCabinetId,
                        RenritoObjectHolderType = RenritoObjectHolderType.MedicineCabinet,
                    });
                    foreach (string clientId in jsonlock.ClientIds)
                    {
                        clientMedicineCabinetMappings.Add(new ClientMedicineCabinetMapping
                        {
                            ClientId = clientId,
                            MedicineCabinetId = jsonlock.MedicineCabinetId,
                        });
                    }
                }
                else if (locallock.Category == LockCategoryType.LocationLock && jsonlock.LocationId != null)
                {
                    // A lock whose category matches but whose holder id is null, or a client lock
                    // with no clients, matches no branch and adds no mappings.
                    renritoObjectToRenritoObjectHolderMappings.Add(new RenritoObjectRenritoObjectHolderMapping
                    {
                        RenritoObjectId = locallock.ObjectId,
                        RenritoObjectType = RenritoObjectType.Lock,
                        RenritoObjectHolderId = jsonlock.LocationId,
                        RenritoObjectHolderType = RenritoObjectHolderType.Location,
                    });
                    foreach (string clientId in jsonlock.ClientIds)
                    {
                        // Only location mappings are checked for duplicates. Example: locks L1 and
                        // L2 both at location A with client c1 add two holder mappings but only
                        // one (c1, A) client mapping. The check scans the whole list for each
                        // client.
                        if (!clientLocationMappings.Any(x => x.ClientId == clientId && x.LocationId == jsonlock.LocationId))
                        {
                            clientLocationMappings.Add(new ClientLocationMapping
                            {
                                ClientId = clientId,
                                LocationId = jsonlock.LocationId,
                            });
                        }
                    }
                }
            }

            Logger.Info(DEBUG_TAG, @"Storing locks completed to DB...", nameof(this.DownloadAndStoreLocks));
            // Locks are stored first, then the relations that refer to them by id.
            await modelManager.StoreLocks(locks);
            await modelManager.StoreRenritoObjectHolderRelationsToRenritoObjects(renritoObjectToRenritoObjectHolderMappings);
            await modelManager.StoreClientRelationsToKeySafe(clientKeySafeMappings);
            await modelManager.StoreClientRelationsToLocation(clientLocationMappings);
            await modelManager.StoreClientRelationsToMedicineCabinet(clientMedicineCabinetMappings);
            Logger.Info(DEBUG_TAG, @"Storing locks completed", nameof(this.DownloadAndStoreLocks));
        }
        /// <summary>
        /// Maps each key safe into a new model object and stores the list in one call. Its
        /// relations to groups and clients are written by the group handler and
        /// DownloadAndStoreLocks.
        /// </summary>
        private async Task DownloadAndStoreKeySafes(List<string> organizationIDs)
        {
            Logger.Info(DEBUG_TAG, @"Downloading KeySafes", nameof(this.DownloadAndStoreKeySafes));
            var keySafesResponse = await serverConnection.GetKeySafes(organizationIDs);
            Logger.Info(DEBUG_TAG, @"KeySafes downloaded", nameof(this.DownloadAndStoreKeySafes));

            Logger.Info(DEBUG_TAG, $@"Storing {keySafesResponse.KeySafes.Count} KeySafes to DB", nameof(this.DownloadAndStoreKeySafes));
            var keySafes = new List<KeySafe>();
            foreach (var jsonKeySafe in keySafesResponse.KeySafes)
            {
                keySafes.Add(serverConnection.Mapper.MapToModel<JsonKeySafe, KeySafe>(jsonKeySafe, null));
            }

            await modelManager.StoreKeySafes(keySafes);
            Logger.Info(DEBUG_TAG, @"Storing KeySafes to completed", nameof(this.DownloadAndStoreKeySafes));
        }

        /// <summary>
        /// A null response skips storage and the completion log, leaving stored medicine cabinets
        /// untouched.
        /// </summary>
        private async Task DownloadAndStoreMedicineCabinets(List<string> organizationIDs)
        {
            Logger.Info(DEBUG_TAG, @"Downloading MedicineCabinets", nameof(this.DownloadAndStoreMedicineCabinets));
            var medicineCabinetsResponse = await serverConnection.GetMedicineCabinets(organizationIDs);
            Logger.Info(DEBUG_TAG, @"MedicineCabinets downloaded", nameof(this.DownloadAndStoreMedicineCabinets));
                
            if (medicineCabinetsResponse != null)
            {
                Logger.Info(DEBUG_TAG, $@"Storing {medicineCabinetsResponse.MedicineCabinets.Count} MedicineCabinets to DB", nameof(this.DownloadAndStoreMedicineCabinets));
                
                var medicineCabinets = new List<MedicineCabinet>();
                foreach (var jsonMedicineCabinet in medicineCabinetsResponse.MedicineCabinets)
                {
                    medicineCabinets.Add(serverConnection.Mapper.MapToModel<JsonMedicineCabinet, MedicineCabinet>(jsonMedicineCabinet, null));
                }

                await modelManager.StoreMedicineCabinets(medicineCabinets);
                Logger.Info(DEBUG_TAG, @"Storing MedicineCabinets completed", nameof(this.DownloadAndStoreMedicineCabinets));
            }
        }
        /// <summary>
        /// Two parameter files may come back. Each one present is parsed, with the literal passed
        /// to ParseParameterFile as its ObjectId, and stored; a missing one is skipped. The
        /// completion log is written even when nothing was stored.
        /// </summary>
        private async Task DownloadAndStoreParameters()
        {
            Logger.Info(DEBUG_TAG, @"Downloading Parameters", nameof(this.DownloadAndStoreParameters));
            var parametersResponse = await serverConnection.GetParameters();
            Logger.Info(DEBUG_TAG, @"Parameters downloaded", nameof(this.DownloadAndStoreParameters));

            Logger.Info(DEBUG_TAG, @"Storing parameters to DB", nameof(this.DownloadAndStoreParameters));
            if (parametersResponse != null)
            {
                if (parametersResponse.Harald != null)
                {
                    ParameterFile parameterFile = this.ParseParameterFile("harald", parametersResponse.Harald);

                    await this.modelManager.StoreParameterFile(parameterFile);
                }
                if (parametersResponse.Tyra != null)
                {
                    ParameterFile parameterFile = this.ParseParameterFile("tyra", parametersResponse.Tyra);

                    await this.modelManager.StoreParameterFile(parameterFile);
                }
            }
            Logger.Info(DEBUG_TAG, @"Storing parameters completed", nameof(this.DownloadAndStoreParameters));

        }

        /// <summary>
        /// Same null handling as medicine cabinets; the tags are collected in a
        /// BluetoothTagCollection before a single store call.
        /// </summary>
        private async Task DownloadAndStoreBluetoothTags(List<string> organizationIDs)
        {
            Logger.Info(DEBUG_TAG, @"Downloading BluetoothTags", nameof(this.DownloadAndStoreBluetoothTags));
            var tagsResponse = await serverConnection.GetBluetoothTags(organizationIDs);
            Logger.Info(DEBUG_TAG, @"BluetoothTags downloaded", nameof(this.DownloadAndStoreBluetoothTags));
            if (tagsResponse != null)
            {
                Logger.Info(DEBUG_TAG, $@"Storing {tagsResponse.BluetoothTags.Count} BluetoothTags to DB", nameof(this.DownloadAndStoreBluetoothTags));
                var tags = new BluetoothTagCollection();
                foreach (var jsonBluetoothTag in tagsResponse.BluetoothTags)
                {
                    tags.Add(serverConnection.Mapper.MapToModel<JsonBluetoothTag, BluetoothTag>(jsonBluetoothTag, null));
                }
                    
                await modelManager.StoreBluetoothTags(tags);
                Logger.Info(DEBUG_TAG, @"Storing BluetoothTags completed", nameof(this.DownloadAndStoreBluetoothTags));
            }
        }

        /// <summary>
        /// Drops expired keys, maps the rest, and flattens each key's accesses into one access item
        /// list linked by lock id. Keys are stored before access items.
        /// </summary>
        private async Task DownloadAndStoreLockKeys(List<string> organizationIDs)
        {
            Logger.Info(DEBUG_TAG, @"Downloading LockKeys", nameof(this.DownloadAndStoreLockKeys));
            var lockKeysResponse = await serverConnection.GetLockKeys(organizationIDs,true);
            Logger.Info(DEBUG_TAG, @"LockKeys downloaded", nameof(this.DownloadAndStoreLockKeys));


            Logger.Info(DEBUG_TAG, $@"Processing {lockKeysResponse.LockKeys.Count} lockKeys to DB", nameof(this.DownloadAndStoreLockKeys));
            var lockKeys = new List<LockKey>();
            var accessItems = new List<AccessItem>();
            foreach (var jsonLockKey in lockKeysResponse.LockKeys)
            {
                // A key counts as expired only if its expiry is strictly earlier than the current
                // UTC time. Example: an expiry of 10:00 UTC with now at 10:05 skips the key and
                // all its accesses, while an expiry exactly at now keeps it.
                if (DateTimeHandler.GetUTCDateTimeFromISO8601UTCString(jsonLockKey.AccessesExpiresAt) < TimeManager.GetTimeUTC())
                {
                    // Skip Expired
                    continue;
                }
                // The JSON key's Id is overwritten with its LockId before mapping, so the mapped
                // key is identified by its lock. This changes the response object itself.
                jsonLockKey.Id = jsonLockKey.LockId;
                LockKey locallockKey = this.serverConnection.Mapper.MapToModel<JsonLockKey, LockKey>(jsonLockKey, null);
                lockKeys.Add(locallockKey);
                // The creation and expiry dates are masked with stars before logging.
                Logger.Developer("CacheManager", $"LockId = {locallockKey.LockId} CreatedAt: {locallockKey.AccessesCreatedAt.ToString().MaskWithStars()} ExpiresAt: {locallockKey.AccessesExpiresAt.ToString().MaskWithStars()}", nameof(this.DownloadAndStoreLockKeys));

                foreach (var jsonAccessItem in jsonLockKey.Accesses)
                {
                    var accessItem = this.serverConnection.Mapper.MapToModel<JsonAccessItem, AccessItem>(jsonAccessItem, null);
                    // Access items point to their key through the lock id, which matches the Id
                    // set above.
                    accessItem.LockKeyId = locallockKey.LockId;
                    accessItems.Add(accessItem);
                }
            }
            Logger.Info(DEBUG_TAG, $"Storing {lockKeys.Count} lockKeys and {accessItems.Count} accessItems to DB...", nameof(this.DownloadAndStoreLockKeys));

            await modelManager.StoreLockKeys(lockKeys);
            
            await modelManager.StoreAccessItems(accessItems);
            Logger.Info(DEBUG_TAG, @"Storing lockKeys completed", nameof(this.DownloadAndStoreLockKeys));
        }

        /// <summary>
        /// Maps each blacklist item to a LockBlacklist and stores all of them in a single call.
        /// </summary>
        private async Task DownloadAndStoreBlackLists(List<string> organizationIDs)
        {
            Logger.Info(DEBUG_TAG, @"Downloading Blacklists", nameof(this.DownloadAndStoreBlackLists));
            var blackListResponse = await serverConnection.GetBlacklists(organizationIDs);
            Logger.Info(DEBUG_TAG, @"Blacklists downloaded", nameof(this.DownloadAndStoreBlackLists));

            Logger.Info(DEBUG_TAG, $@"Storing {blackListResponse.Blacklists.Count} blacklists to DB", nameof(this.DownloadAndStoreBlackLists));
            var blackLists = new List<LockBlacklist>();
            foreach (var jsonBlacklistItem in blackListResponse.Blacklists)
            {
                blackLists.Add(serverConnection.Mapper.MapToModel<JsonBlacklistItem, LockBlacklist>(jsonBlacklistItem, null));
            }

            await modelManager.StoreLockBlacklists(blackLists);
            Logger.Info(DEBUG_TAG, @"Storing blacklists completed", nameof(this.DownloadAndStoreBlackLists));
        }

        /// <summary>
        /// Each entry pairs an optional key file with an optional offline passthru for one lock,
        /// and either part is skipped on its own when null. Both stored objects take the entry Id
        /// as ObjectId and LockId, so each is keyed by the lock's id.
        /// </summary>
        private async Task DownloadAndStoreKeyFiles(List<string> organizationIDs)
        {
            Logger.Info(DEBUG_TAG, @"Downloading KeyFiles", nameof(this.DownloadAndStoreKeyFiles));
            JsonGetKeyFilesResponse keyFileResponse = await serverConnection.GetKeyFiles(organizationIDs);
            Logger.Info(DEBUG_TAG, @"KeyFiles downloaded", nameof(this.DownloadAndStoreKeyFiles));
            if (keyFileResponse != null)
            {
                Logger.Info(DEBUG_TAG, $@"Storing {keyFileResponse.Locks.Count} Keyfiles and Offline Passthrus to DB", nameof(this.DownloadAndStoreKeyFiles));
                var keyFiles = new List<KeyFile>();
                var offlinePassthrus = new List<OfflinePassthru>();
                foreach (var keyFileOfflinePassthruPair in keyFileResponse.Locks)
                {
                    if (keyFileOfflinePassthruPair.KeyFile != null)
                    {
                        var localKeyFile = serverConnection.Mapper.MapToModel<JsonKeyFile, KeyFile>(keyFileOfflinePassthruPair.KeyFile, null);
                        localKeyFile.ObjectId = keyFileOfflinePassthruPair.Id;
                        localKeyFile.LockId = keyFileOfflinePassthruPair.Id;
                        keyFiles.Add(localKeyFile);
                    }

                    if (keyFileOfflinePassthruPair.Passthru != null)
                    {
                        var localOfflinePassthru = serverConnection.Mapper.MapToModel<JsonOfflinePassthru, OfflinePassthru>(keyFileOfflinePassthruPair.Passthru, null);
                        localOfflinePassthru.ObjectId = keyFileOfflinePassthruPair.Id;
                        localOfflinePassthru.LockId = keyFileOfflinePassthruPair.Id;
                        offlinePassthrus.Add(localOfflinePassthru);
                    }
                }

                // Key files are stored before passthrus. Either list may be empty when no entry
                // carried that part.
                await modelManager.StoreKeyFiles(keyFiles);
                await modelManager.StoreOfflinePassthrus(offlinePassthrus);
                Logger.Info(DEBUG_TAG, @"Storing Keyfiles and Offline Passthrus completed", nameof(this.DownloadAndStoreKeyFiles));
            }
            else
            {
                Logger.Info(DEBUG_TAG, @"No Keyfiles and Offline Passthrus return from server", nameof(this.DownloadAndStoreKeyFiles));
            }

        }

        /// <summary>
        /// Processes locks like DownloadAndStoreLocks but forces Disconnected to true instead of
        /// deriving it, and builds no holder or client relations.
        /// </summary>
        private async Task DownloadAndStoreDisconnectedLocks()
        {
            Logger.Info(DEBUG_TAG, @"Downloading Disconnected Locks", nameof(this.DownloadAndStoreDisconnectedLocks));
            var locksResponse = await serverConnection.GetLocksDisconnected();
            Logger.Info(DEBUG_TAG, @"Disconnected Locks downloaded", nameof(this.DownloadAndStoreDisconnectedLocks));

            Logger.Info(DEBUG_TAG, $@"Processing {locksResponse.Locks.Count} Disconnected locks for DB storage", nameof(this.DownloadAndStoreDisconnectedLocks));

            var locks = new LockCollection();
            foreach (JsonLock jsonlock in locksResponse.Locks)
            {
                var locallock = serverConnection.Mapper.MapToModel<JsonLock, Lock>(jsonlock, null);
                    
                LockHelpers.CalculateBatteryStatusDischarged(locallock,this.settingsManager);

                locallock.WakeUp = JsonLock.LockWakeUpResolver(jsonlock, bluetoothManager);

                locallock.Disconnected = true;

                locks.Add(locallock);
            }

            Logger.Info(DEBUG_TAG, @"Storing Disconnected locks completed to DB...", nameof(this.DownloadAndStoreDisconnectedLocks));
            await modelManager.StoreLocks(locks);
            Logger.Info(DEBUG_TAG, @"Storing Disconnected locks completed", nameof(this.DownloadAndStoreDisconnectedLocks));
        }

        /// <summary>
        /// Applies the same expiry filter, id rewrite and storage order as
        /// DownloadAndStoreLockKeys, but takes its data from the disconnected lock keys call. The
        /// stored keys are added alongside any keys already in the store.
        /// </summary>
        private async Task DownloadAndStoreDisconnectedLockKeys()
        {
            Logger.Info(DEBUG_TAG, @"Downloading Disconnected LockKeys", nameof(this.DownloadAndStoreDisconnectedLockKeys));
            var lockKeysResponse = await serverConnection.GetLockKeysDisconnected();
            Logger.Info(DEBUG_TAG, @"Disconnected LockKeys downloaded", nameof(this.DownloadAndStoreDisconnectedLockKeys));


            Logger.Info(DEBUG_TAG, $@"Processing {lockKeysResponse.LockKeys.Count} Disconnected lockKeys to DB", nameof(this.DownloadAndStoreDisconnectedLockKeys));
            var lockKeys = new List<LockKey>();
            var accessItems = new List<AccessItem>();
            foreach (var jsonLockKey in lockKeysResponse.LockKeys)
            {
                if (DateTimeHandler.GetUTCDateTimeFromISO8601UTCString(jsonLockKey.AccessesExpiresAt) < TimeManager.GetTimeUTC())
                {
                    // Skip Expired
                    continue;
                }
                jsonLockKey.Id = jsonLockKey.LockId;
                LockKey locallockKey = this.serverConnection.Mapper.MapToModel<JsonLockKey, LockKey>(jsonLockKey, null);
                lockKeys.Add(locallockKey);
                Logger.Developer("CacheManager", $"LockId = {locallockKey.LockId} CreatedAt: {locallockKey.AccessesCreatedAt.ToString().MaskWithStars()} ExpiresAt: {locallockKey.AccessesExpiresAt.ToString().MaskWithStars()}", nameof(this.DownloadAndStoreDisconnectedLockKeys));

                foreach (var jsonAccessItem in jsonLockKey.Accesses)
                {
                    var accessItem = this.serverConnection.Mapper.MapToModel<JsonAccessItem, AccessItem>(jsonAccessItem, null);
                    accessItem.LockKeyId = locallockKey.LockId;
                    accessItems.Add(accessItem);
                }
            }
            Logger.Info(DEBUG_TAG, $"Storing Disconnected {lockKeys.Count} lockKeys and {accessItems.Count} accessItems to DB...", nameof(this.DownloadAndStoreDisconnectedLockKeys));

            await modelManager.StoreLockKeys(lockKeys);
            
            await modelManager.StoreAccessItems(accessItems);
            Logger.Info(DEBUG_TAG, @"Storing lockKeys completed", nameof(this.DownloadAndStoreDisconnectedLockKeys));
        }

        /// <summary>
        /// Uses the same pairing and id rules as DownloadAndStoreKeyFiles, but takes its data from
        /// the disconnected key files call.
        /// </summary>
        private async Task DownloadAndStoreDisconnectedKeyFiles()
        {
            Logger.Info(DEBUG_TAG, @"Downloading disconnected KeyFiles", nameof(this.DownloadAndStoreDisconnectedKeyFiles));
            JsonGetKeyFilesResponse keyFileResponse = await serverConnection.GetKeyFilesDisconnected();
            Logger.Info(DEBUG_TAG, @"Disconnected KeyFiles downloaded", nameof(this.DownloadAndStoreDisconnectedKeyFiles));
            if (keyFileResponse != null)
            {
                Logger.Info(DEBUG_TAG, $@"Storing {keyFileResponse.Locks.Count} disconnected Keyfiles and Offline Passthrus to DB", nameof(this.DownloadAndStoreDisconnectedKeyFiles));
                var keyFiles = new List<KeyFile>();
                var offlinePassthrus = new List<OfflinePassthru>();
                foreach (var keyFileOfflinePassthruPair in keyFileResponse.Locks)
                {
                    if (keyFileOfflinePassthruPair.KeyFile != null)
                    {
                        var localKeyFile = serverConnection.Mapper.MapToModel<JsonKeyFile, KeyFile>(keyFileOfflinePassthruPair.KeyFile, null);
                        localKeyFile.ObjectId = keyFileOfflinePassthruPair.Id;
                        localKeyFile.LockId = keyFileOfflinePassthruPair.Id;
                        keyFiles.Add(localKeyFile);
                    }

                    if (keyFileOfflinePassthruPair.Passthru != null)
                    {
                        var localOfflinePassthru = serverConnection.Mapper.MapToModel<JsonOfflinePassthru, OfflinePassthru>(keyFileOfflinePassthruPair.Passthru, null);
                        localOfflinePassthru.ObjectId = keyFileOfflinePassthruPair.Id;
                        localOfflinePassthru.LockId = keyFileOfflinePassthruPair.Id;
                        offlinePassthrus.Add(localOfflinePassthru);
                    }
                }

                await modelManager.StoreKeyFiles(keyFiles);
                await modelManager.StoreOfflinePassthrus(offlinePassthrus);
                Logger.Info(DEBUG_TAG, @"Storing disconnected Keyfiles and Offline Passthrus completed", nameof(this.DownloadAndStoreDisconnectedKeyFiles));
            }
            else
            {
                Logger.Info(DEBUG_TAG, @"No disconnected Keyfiles and Offline Passthrus return from server", nameof(this.DownloadAndStoreDisconnectedKeyFiles));
            }

        }

        /// <summary>
        /// A null response returns before anything is removed, so the cached schedules stay in use.
        /// Otherwise every schedule and its items are mapped first, and only then are all stored
        /// schedules removed and replaced.
        /// </summary>
        private async Task DownloadAndStoreLockAccessSchedules(List<string> organisations)
        {
            Logger.Info(DEBUG_TAG, $@"Downloading LockAccessSchedules for {organisations.Count} organizations", nameof(this.DownloadAndStoreLockAccessSchedules));
            JsonLockAccessSchedulesResponse schedulesResponse = await serverConnection.GetLockAccessSchedules(organisations);
            Logger.Info(DEBUG_TAG, @"LockAccessSchedules downloaded", nameof(this.DownloadAndStoreLockAccessSchedules));

            if (schedulesResponse == null)
            {
                Logger.Info(DEBUG_TAG, @"LockAccessSchedules not returned by server, probably missing support for LockAccessSchedules.", nameof(this.DownloadAndStoreLockAccessSchedules));
                return;
            }

            Logger.Info(DEBUG_TAG, $@"Processing {schedulesResponse.Schedules.Count} Schedules to DB", nameof(this.DownloadAndStoreLockAccessSchedules));
            var lockAccessSchedules = new LockAccessScheduleCollection();
            foreach (var jsonLockAccessSchedule in schedulesResponse.Schedules)
            {
                var lockAccessSchedule = serverConnection.Mapper.MapToModel<JsonLockAccessSchedule, LockAccessSchedule>(jsonLockAccessSchedule, null);
                // The mapped Items collection is replaced with a fresh one filled from the JSON
                // items. Each item gets the schedule's ObjectId as its ScheduleId, so the mapper
                // must already have set that ObjectId.
                lockAccessSchedule.Items = new LockAccessScheduleItemCollection();
                foreach (JsonLockAccessScheduleItem jsonLockAccessScheduleItem in jsonLockAccessSchedule.Items)
                {
                    LockAccessScheduleItem lockAccessScheduleItem = serverConnection.Mapper.MapToModel<JsonLockAccessScheduleItem, LockAccessScheduleItem>(jsonLockAccessScheduleItem, null);
                    lockAccessScheduleItem.ScheduleId = lockAccessSchedule.ObjectId;
                    lockAccessSchedule.Items.Add(lockAccessScheduleItem);
                }
                lockAccessSchedules.Add(lockAccessSchedule);
            }

            // Removal comes after mapping, so an exception during mapping leaves the stored
            // schedules intact.
            await modelManager.RemoveAllLockAccessSchedules();
            Logger.Info(DEBUG_TAG, $@"Storing {lockAccessSchedules.Count} LockAccessSchedules to DB...", nameof(this.DownloadAndStoreLockAccessSchedules));
            
            await modelManager.StoreLockAccessSchedules(lockAccessSchedules);
            Logger.Info(DEBUG_TAG, @"Storing LockAccessSchedules completed", nameof(this.DownloadAndStoreLockAccessSchedules));
        }

        /// <summary>
        /// Requires at least one organization: an empty list throws NoOrganizationAccess before any
        /// request is made. A null response sets RestrictedLocksSupported to false and keeps the
        /// existing restrictions, while any other response sets it to true.
        /// </summary>
        private async Task DownloadAndStoreRestrictedLocks(List<string> organizations)
        {

            Logger.Info(DEBUG_TAG, $@"Downloading Restricted Locks for {organizations.Count} organizations", nameof(this.DownloadAndStoreRestrictedLocks));
            if (organizations.Count == 0)
            {
                throw new SharedCoreException(SharedCoreErrorCode.NoOrganizationAccess);
            }

            var response = await serverConnection.GetRestrictedLocks(organizations);
            Logger.Info(DEBUG_TAG, @"Restricted Locks downloaded", nameof(this.DownloadAndStoreRestrictedLocks));

            if (response == null)
            {
                Logger.Info(DEBUG_TAG, @"Restricted Locks not returned by server, probably missing support for Restricted Locks.", nameof(this.DownloadAndStoreRestrictedLocks));
                await settingsManager.UpdateCoreSetting(DigitalKeySettingTypes.RestrictedLocksSupported, false);
                return;
            }
            else
            {
                await settingsManager.UpdateCoreSetting(DigitalKeySettingTypes.RestrictedLocksSupported, true);
            }

            var restrictions = new LockRestrictionCollection();

            foreach (var jsonOrganizationMapping in response.Organizations)
            {
                // The log sums lock counts over all restricted-lock permissions of the
                // organization. For example, two permissions with 3 and 4 locks log a total of 7.
                Logger.Info(DEBUG_TAG, $@"Processing Organization {jsonOrganizationMapping.OrganizationId} with {jsonOrganizationMapping.RestrictedLockPermissions.Count} permission and total {jsonOrganizationMapping.RestrictedLockPermissions.Sum(x => x.Locks.Count)} locks to DB", nameof(this.DownloadAndStoreRestrictedLocks));
                // The same restrictions collection is passed for every organization, so entries
                // from all organizations end up in the one collection stored below.
                this.serverConnection.Mapper.MapToModel(jsonOrganizationMapping, restrictions);
            }

            Logger.Info(DEBUG_TAG, $@"Storing {restrictions.Count} Lock restriction entries to DB...", nameof(this.DownloadAndStoreRestrictedLocks));
            await modelManager.StoreLockRestrictions(restrictions);
            Logger.Info(DEBUG_TAG, @"Storing Restricted Locks completed", nameof(this.DownloadAndStoreRestrictedLocks));
        }


        /// <summary>
        /// Builds a ParameterFile whose ObjectId is the given name, copies the name and version
        /// from the JSON file, and maps each parameter. Each parameter's FileName is set to that
        /// ObjectId, which links it to the file. Parameters are added to file.Parameters directly,
        /// so that collection must exist after construction.
        /// </summary>
        private ParameterFile ParseParameterFile(string name, JsonParameterFile jsonFile)
        {
            var file = new ParameterFile();
            file.ObjectId = name;
            file.Name = jsonFile.Name;
            file.Version = jsonFile.Version;
            foreach (var jsonParameter in jsonFile.Parameters)
            {
                var newParameter = this.serverConnection.Mapper.MapToModel<JsonLockParameter, LockParameter>(jsonParameter, null);
                newParameter.FileName = file.ObjectId;
                file.Parameters.Add(newParameter);
            }
            return file;
        }
    }
}
