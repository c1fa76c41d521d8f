/*
 * Adds digital-key rules on top of the shared assisted-living model manager and its SQLite tables.
 * These rules cover cascading deletes, parent and child assembly, group-mapping diffs,
 * battery-status bookkeeping and per-lock access restrictions. Many methods pass straight through
 * to the private Storage, which is built over the same base storage given to the inherited
 * manager. The inherited settingsManager holds the access sync time that both clear methods reset.
 * GetLockBy… lookups and several lock-holder queries pass through ValidateLockRestrictionForLock,
 * which reads the optional digital-key authorization and throws when it is absent and a lock id is
 * given. Report storage, removal and collection of unsubmitted reports each dispatch over the same
 * report types. Stored battery changes raise LockBatteryStatusChanged.
 */
using System;
using System.Threading.Tasks;
using System.Collections.Generic;
using DalviDex.AssistedLiving.Model;
using DalviDex.AssistedLiving.DigitalKey.Model.Reports;
using DalviDex.AssistedLiving.Model.Reports;
using SharedCore.Model;
using DalviDex.AssistedLiving.DigitalKey.Settings;
using SharedCore.Settings;
using System.Linq;
using DalviDex.AssistedLiving.DigitalKey.ResourcePermissions;
using SharedCore.Helpers;
using SharedCore.Logging;
using SharedCore.Storage.BaseSQLite;
using SharedCore.Time;
using DalviDex.AssistedLiving.Authorization;
using DalviDex.AssistedLiving.DigitalKey.Authorization;
using DalviDex.AssistedLiving.DigitalKey.Extensions;
using DalviDex.AssistedLiving.DigitalKey.Model.Views;
using DalviDex.AssistedLiving.DigitalKey.Storage;

namespace DalviDex.AssistedLiving.DigitalKey.Model
{
    /// <summary>
    /// Inherited members used here include settingsManager, GetClientByObjectId,
    /// GetGroupsForResource and the client checks ValidateResourceRestrictionForClient and
    /// ValidateResourceRestrictionForClients. Lock-level checks are defined in this class instead.
    /// </summary>
    public class ModelManager : AssistedLiving.Model.ModelManager
    {
        /// <summary>
        /// Passed as the first argument to every Logger call in this class, so its log lines carry
        /// one shared tag.
        /// </summary>
        private const string DEBUG_TAG = "ModelManager";
        /// <summary>
        /// Optional. When null, ValidateLockRestrictionForLock throws UnauthorizedAccessException
        /// for any non-empty lock id, and both medicine cabinet queries return empty collections
        /// instead.
        /// </summary>
        private readonly IDigitalKeyAuthorization digitalKeyAuthorization;
        /// <summary>
        /// Raised by UpdateLockBatteryStatus with the updated lock, only after a change was
        /// detected and StoreLock reported success. Handlers run synchronously inside that call.
        /// </summary>
        public event EventHandler<Lock> LockBatteryStatusChanged;
        /// <summary>
        /// Digital-key tables, created in the constructor over the same IBaseSQLiteStorage instance
        /// the inherited manager receives.
        /// </summary>
        private SQLiteStorage Storage { get; set; }

        /// <summary>
        /// The digital-key authorization defaults to null, so callers that only store data can omit
        /// it. Anything that reaches the lock restriction check with a lock id will then throw.
        /// </summary>
        protected internal ModelManager(IBaseSQLiteStorage baseSQLiteStorage, SharedCore.Settings.ISettingsManager settings, ICommonAssistedLivingAuthorization authorization, IDigitalKeyAuthorization digitalKeyAuthorization = null) : base(baseSQLiteStorage, settings, authorization)
        {
            Storage = new SQLiteStorage(baseSQLiteStorage);
            this.digitalKeyAuthorization = digitalKeyAuthorization;
        }

        /// <summary>
        /// Returns whatever SQLiteStorage.Initialize reports. The manager keeps no initialised flag
        /// of its own, so nothing here stops calls made before this completes.
        /// </summary>
        internal Task<bool> Initialize()
        {
            return Storage.Initialize();
        }

        /// <summary>
        /// Reports success only when the database clear succeeded. The sync-time reset runs only in
        /// that case, so a failed clear leaves the stored sync time as it was.
        /// </summary>
        internal async Task<bool> ClearAllData()
        {
            bool success = await Storage.ClearDatabase();

            if (success)
            {
                // Sets the access sync time to the earliest DateTime, so the stored value no
                // longer points at data that has just been deleted.
                await settingsManager.UpdateCoreSetting(DigitalKeySettingTypes.AccessesSyncedTime, DateTime.MinValue.ToUniversalTime());
                return true;
            }
            else
                return false;
        }

        /// <summary>
        /// Same shape as ClearAllData, but clears only what SQLiteStorage.ClearCacheData removes.
        /// The sync time is still reset on success and left alone on failure.
        /// </summary>
        internal async Task<bool> ClearCacheData()
        {
            bool success = await Storage.ClearCacheData();

            if (success)
            {
                await settingsManager.UpdateCoreSetting(DigitalKeySettingTypes.AccessesSyncedTime, DateTime.MinValue.ToUniversalTime());
                return true;
            }
            else
                return false;
        }

        /// <summary>
        /// Re-reads only AccessesSyncedTime, the one setting the two clear methods write, so its
        /// cached copy is brought back in line with the settings store.
        /// </summary>
        internal Task OnRollback()
        {
            return settingsManager.ReloadCachedCoreSetting(DigitalKeySettingTypes.AccessesSyncedTime);
        }

        /// <summary>
        /// Assembles each schedule with its items. The schedules come from one query and each
        /// schedule's items from a further query, so three schedules cost four storage calls.
        /// </summary>
        internal async Task<LockAccessScheduleCollection> GetLockAccessSchedulesByOrganisationId(string organizationId)
        {
            LockAccessScheduleCollection accessSchedules = await Storage.GetLockAccessesSchedulesByOrganizationId(organizationId);

            foreach (LockAccessSchedule accessSchedule in accessSchedules)
            {
                // Items are matched by the schedule's ObjectId and replace whatever Items
                // collection the loaded schedule held.
                LockAccessScheduleItemCollection askingCollection = await Storage.GetLockAccessScheduleItemsByScheduleId(accessSchedule.ObjectId);

                accessSchedule.Items = askingCollection;
            }

            return accessSchedules;
        }

        /// <summary>
        /// Writes the parent schedules first and then every item of every schedule in a single
        /// batched call, keeping the two tables filled in parent-then-child order.
        /// </summary>
        internal async Task<bool> StoreLockAccessSchedules(LockAccessScheduleCollection lockAccessSchedules)
        {
            LockAccessScheduleItemCollection lockAccessScheduleItems = new LockAccessScheduleItemCollection();

            await Storage.StoreLockAccessSchedules(lockAccessSchedules);

            // Flattens the items, for example two schedules with 2 and 3 items give one collection
            // of 5 for a single store call.
            foreach (var al in lockAccessSchedules)
            {
                lockAccessScheduleItems.AddRange(al.Items);
            }

            await Storage.StoreLockAccessScheduleItems(lockAccessScheduleItems);

            // True is returned whatever the two storage calls did, since their results are not
            // inspected.
            return true;
        }

        /// <summary>
        /// Child items are removed before their schedules, the reverse of the order
        /// StoreLockAccessSchedules writes them.
        /// </summary>
        internal async Task RemoveAllLockAccessSchedules()
        {
            await Storage.RemoveAllLockAccessScheduleItems();

            await Storage.RemoveAllLockAccessSchedules();
        }

        /// <summary>
        /// The rows stored here are the ones ValidateLockRestrictionForLock later reads by lock id
        /// to decide whether the current user may see a lock.
        /// </summary>
        internal Task StoreLockRestrictions(LockRestrictionCollection lockRestrictionCollection)
        {
            return Storage.StoreLockRestrictions(lockRestrictionCollection);
        }

        /// <summary>
        /// The storage result is awaited and dropped, so the returned Task completes the same way
        /// whether or not the tags were stored.
        /// </summary>
        internal async Task StoreBluetoothTags(BluetoothTagCollection bluetoothTags)
        {
            bool result = await Storage.StoreBluetoothTags(bluetoothTags);
        }

        /// <summary>
        /// Returns null both when the client fails the inherited resource restriction check and
        /// when no tag is stored for the client. Callers cannot tell the two cases apart.
        /// </summary>
        internal async Task<BluetoothTag> GetBluetoothTagForClient(string clientId)
        {
            if (!await ValidateResourceRestrictionForClient(clientId))
            {
                return null;
            }

            BluetoothTag clientBluetoothTag = await Storage.GetBluetoothTagForClient(clientId);

            return clientBluetoothTag;
        }

        internal Task StoreAccessItem(AccessItem accessItemObject)
        {
            return Storage.StoreAccessItem(accessItemObject);
        }

        public Task StoreAccessItems(List<AccessItem> accessItemObjects)
        {
            return Storage.StoreAccessItems(accessItemObjects);
        }

        /// <summary>
        /// Called from RemoveLockKeyByObjectId after the key row is removed, so removing a key
        /// through that path also removes its access items.
        /// </summary>
        internal Task RemoveAllAccessItemsForLockKeyId(string lockKeyId)
        {
            return Storage.RemoveAllAccessItemsForLockKeyId(lockKeyId);
        }

        internal Task RemoveAllAccessItems()
        {
            return Storage.RemoveAllAccessItems();
        }

        /// <summary>
        /// As with the other bulk stores below that assign to result, the storage outcome is
        /// discarded and not reported to the caller.
        /// </summary>
        internal async Task StoreMedicineCabinets(List<MedicineCabinet> medicineCabinets)
        {
            bool result = await Storage.StoreMedicineCabinets(medicineCabinets);
        }

        internal async Task StoreKeySafes(List<KeySafe> keySafes)
        {
            bool result = await Storage.StoreKeySafes(keySafes);
        }

        internal Task<Location> GetLocationByObjectId(string id)
        {
            return Storage.GetLocationByObjectId(id);
        }

        internal Task StoreLocation(Location locationObject)
        {
            return Storage.StoreLocation(locationObject);
        }

        internal async Task StoreLocations(List<Location> locations)
        {
            bool result = await Storage.StoreLocations(locations);
        }

        /// <summary>
        /// No entries are dropped, and no restriction check runs. The result is a new collection
        /// holding every stored location, separate from the object storage returned.
        /// </summary>
        public async Task<LocationCollection> GetAllLocations()
        {
            LocationCollection locations = await Storage.GetAllLocations();
            LocationCollection filteredLocationCollection = new LocationCollection();
            filteredLocationCollection.AddRange(locations);
        
            return filteredLocationCollection;
        }

        /// <summary>
        /// The filter string goes to GetLocationsForFilter unchanged, so how it matches is decided
        /// by storage. The result is copied into a new collection just as in GetAllLocations.
        /// </summary>
        public async Task<LocationCollection> GetLocationByFilter(string filter)
        {
            LocationCollection locations = await Storage.GetLocationsForFilter(filter);
            LocationCollection filteredLocationCollection = new LocationCollection();
            filteredLocationCollection.AddRange(locations);

            return filteredLocationCollection;
        }

        /// <summary>
        /// Which locks count as disconnected is decided by the storage query. No restriction check
        /// is applied to this list.
        /// </summary>
        internal Task<LockCollection> GetAllDisconnectedLocks()
        {
            return Storage.GetAllDisconnectedLocks();
        }

        /// <summary>
        /// Removes each lock through RemoveLockByObjectId, so every removed lock also loses its
        /// keys and, through them, their access items.
        /// </summary>
        public async Task<int> RemoveAllDisconnectedLocks()
        {
            LockCollection disconnectedLocksToRemove = await GetAllDisconnectedLocks();

            foreach (Lock disconnectedLock in disconnectedLocksToRemove)
            {
                await RemoveLockByObjectId(disconnectedLock.ObjectId);
            }

            // The count is of locks found, not of removals that succeeded, because
            // RemoveLockByObjectId reports nothing back.
            return disconnectedLocksToRemove.Count;
        }

        /// <summary>
        /// Returns null when the lock is missing or when the restriction check denies it. With no
        /// digital-key authorization, a found lock makes the check throw.
        /// </summary>
        internal async Task<Lock> GetLockByObjectId(string id)
        {
            Lock lockObject = await Storage.GetLockByObjectId(id);
            return await ValidateLockRestrictionForLock(lockObject);
        }

        /// <summary>
        /// Same rule as GetLockByObjectId: a stored lock is returned only if it passes the
        /// restriction check.
        /// </summary>
        internal async Task<Lock> GetLockByDeviceAddress(string deviceAddress)
        {
            Lock lockObject = await Storage.GetLockByDeviceAddress(deviceAddress);
            return await ValidateLockRestrictionForLock(lockObject);
        }

        /// <summary>
        /// Same rule as GetLockByObjectId, looked up by serial number instead.
        /// </summary>
        internal async Task<Lock> GetLockBySerialnumber(string serialnumber)
        {
            Lock lockObject = await Storage.GetLockBySerialNumber(serialnumber);
            return await ValidateLockRestrictionForLock(lockObject);
        }

        /// <summary>
        /// Plain store. No battery event is raised here, unlike in UpdateLockBatteryStatus, which
        /// also calls StoreLock.
        /// </summary>
        internal Task StoreLock(Lock lockObject)
        {
            return Storage.StoreLock(lockObject);
        }

        internal async Task StoreLocks(List<Lock> lockObjects)
        {
            bool result = await Storage.StoreLocks(lockObjects);
        }

        /// <summary>
        /// Cascades only when the lock row was actually removed. For example, a lock with two keys
        /// ends with both keys and all their access items gone.
        /// </summary>
        internal async Task RemoveLockByObjectId(string id)
        {
            bool success = await Storage.RemoveLockByObjectId(id);

            if (success)
            {
                // Keys are read by lock id after the lock row is gone. This still works because
                // key rows are only deleted in the loop below.
                LockKeyCollection keys = await Storage.GetLockKeysForLockId(id);

                foreach (LockKey lk in keys)
                {
                    await RemoveLockKeyByObjectId(lk.ObjectId);
                }
            }
        }

        /// <summary>
        /// Reads the lock straight from storage, without the restriction check that
        /// GetLockByObjectId applies. A missing lock reaches the overload below as null, which
        /// returns false.
        /// </summary>
        internal async Task<bool> UpdateLockBatteryStatus(string lockId, BatteryStatus batteryStatus, DateTime? becameCriticalOrWorseAt, TimeSpan criticalBatteryDenyLockCommunicationDelay)
        {
            Lock lockObject = await Storage.GetLockByObjectId(lockId);

            return await UpdateLockBatteryStatus(lockObject, batteryStatus, becameCriticalOrWorseAt, criticalBatteryDenyLockCommunicationDelay);
        }

        /// <summary>
        /// Merges a new battery reading into a stored lock. It returns true only when something
        /// changed and the lock was stored, and in that case the event is raised.
        /// </summary>
        internal async Task<bool> UpdateLockBatteryStatus(Lock existingLock, BatteryStatus batteryStatus, DateTime? becameCriticalOrWorseAt, TimeSpan criticalBatteryDenyLockCommunicationDelay)
        {
            // Locks that are not battery powered are ignored, so readings for mains-powered locks
            // never change their stored state.
            if (existingLock == null || !existingLock.BatteryPowered) return false;

            Logger.Debug(DEBUG_TAG, $"Updateing lock {existingLock.ObjectId} with new battery status, {batteryStatus} CriticalSince: {becameCriticalOrWorseAt}");

            bool changes = false;

            // Takes the new status first. The check further down may still overwrite it with
            // Discharged.
            if (existingLock.LastKnownBatteryStatus != batteryStatus)
            {
                existingLock.LastKnownBatteryStatus = batteryStatus;
                changes = true;
            }

            // The timestamp is set when none is stored and the reading is Critical or worse, for
            // example Low to Critical with T gives T. It is cleared when the reading is below
            // Critical and the caller passes no timestamp. An already stored timestamp is kept
            // while readings stay critical, so the duration counts from the first critical
            // reading.
            if ((!existingLock.BatteryStatusCriticalSince.HasValue && batteryStatus >= BatteryStatus.Critical) ||
                (!becameCriticalOrWorseAt.HasValue && batteryStatus < BatteryStatus.Critical))
            {
                existingLock.BatteryStatusCriticalSince = becameCriticalOrWorseAt;
                changes = true;
            }

            // Uses the stored timestamp, which may have just been set, cleared or kept by the step
            // above.
            if (existingLock.BatteryStatusCriticalSince.HasValue)
            {
                TimeSpan durationSinceBatteryBecameCriticalOrWorse = TimeManager.GetTimeUTC() - existingLock.BatteryStatusCriticalSince.Value;
                
                // For example, with a 24-hour delay and a lock critical for 30 hours, 30h > 24h
                // and the status becomes Discharged. Past the delay, this sets changes on every
                // call, so each such call stores the lock and raises the event again.
                if(durationSinceBatteryBecameCriticalOrWorse > criticalBatteryDenyLockCommunicationDelay)
                {
                    Logger.Info(DEBUG_TAG, $"LockId {existingLock.ObjectId} has been critical for too long, marking as Discharged");
                    existingLock.LastKnownBatteryStatus = BatteryStatus.Discharged;
                    changes = true;
                }
            }

            // Storing is skipped when nothing changed. The event fires only if StoreLock returns
            // true, so listeners never see a change that failed to persist.
            if(changes && await Storage.StoreLock(existingLock))
            {
                LockBatteryStatusChanged?.Invoke(this, existingLock);
                return true;
            }

            return false;
        }

        /// <summary>
        /// The match on status is done by the storage query. No restriction check filters the
        /// returned locks.
        /// </summary>
        internal Task<LockCollection> GetLocksWithBatteryStatus(BatteryStatus batteryStatus)
        {
            return Storage.GetLocksWithBatteryStatus(batteryStatus);
        }

        internal Task StoreLockKey(LockKey lockKeyObject)
        {
            return Storage.StoreLockKey(lockKeyObject);
        }

        internal Task StoreLockKeys(List<LockKey> lockKeyObjects)
        {
            return Storage.StoreLockKeys(lockKeyObjects);
        }

        /// <summary>
        /// Removes the key row first and then the access items stored under that key id.
        /// </summary>
        internal async Task RemoveLockKeyByObjectId(string id)
        {
            await Storage.RemoveLockKeyByObjectId(id);
            await RemoveAllAccessItemsForLockKeyId(id);
        }

        /// <summary>
        /// Only key rows are removed here. Their access items stay until RemoveAllAccessItems or a
        /// per-key removal clears them.
        /// </summary>
        internal async Task RemoveAllLockKeys()
        {
            await Storage.RemoveAllLockKeys();
        }

        internal Task<LockKeyCollection> GetAllLockKeys()
        {
            return Storage.GetAllLockKeys();
        }

        internal Task<KeyFile> GetKeyFileByObjectId(string id)
        {
            return Storage.GetKeyFileByObjectId(id);
        }

        internal Task StoreKeyFile(KeyFile Object)
        {
            return Storage.StoreKeyFile(Object);
        }

        internal Task StoreKeyFiles(List<KeyFile> Objects)
        {
            return Storage.StoreKeyFiles(Objects);
        }

        internal Task RemoveKeyFileByObjectId(string id)
        {
            return Storage.RemoveKeyFileByObjectId(id);
        }

        internal Task<OfflinePassthru> GetOfflinePassthruByObjectId(string id)
        {
            return Storage.GetOfflinePassthruByObjectId(id);
        }

        internal Task StoreOfflinePassthrus(List<OfflinePassthru> Objects)
        {
            return Storage.StoreOfflinePassthrus(Objects);
        }

        /// <summary>
        /// Replaces a parameter file and its parameters. The old file row is removed before the new
        /// one is stored, and the parameter rows are swapped only when that store succeeded.
        /// </summary>
        internal async Task StoreParameterFile(ParameterFile Object)
        {
            await Storage.RemoveParameterFileById(Object.ObjectId);

            bool success = await Storage.StoreParameterFile(Object);

            if (success)
            {
                // Parameters are keyed by the file's ObjectId. Old ones are removed before the new
                // set is stored, so the new set replaces the old rather than merging with it.
                await Storage.RemoveAllLockParameter(Object.ObjectId);
                await Storage.StoreLockParameters(Object.Parameters);
            }
        }

        /// <summary>
        /// The filename is used as the file's ObjectId. Parameters are attached only when the file
        /// exists, so a missing file returns null without a second query.
        /// </summary>
        internal async Task<ParameterFile> GetParameterFile(string filename)
        {
            ParameterFile parFile = await Storage.GetParameterFileByObjectId(filename);

            if (parFile != null)
            {
                LockParameterCollection lpc = await Storage.GetLockParameters(filename);

                parFile.Parameters = lpc;
            }

            return parFile;
        }

        internal Task StoreLockBlacklist(LockBlacklist lockBlacklistObject)
        {
            return Storage.StoreLockBlacklist(lockBlacklistObject);
        }

        internal Task StoreLockBlacklists(List<LockBlacklist> lockBlacklistObjects)
        {
            return Storage.StoreLockBlacklists(lockBlacklistObjects);
        }

        /// <summary>
        /// Returns the firmware metadata rows. Content is kept in a separate table, read through
        /// GetFirmwareContentByUUID.
        /// </summary>
        internal Task<FirmwareFileCollection> GetAllFirmwareFiles()
        {
            return Storage.GetAllFirmwareFiles();
        }

        internal Task<FirmwareFile> GetFirmwareFileByUUID(string fileUUID)
        {
            return Storage.GetFirmwareFileByUUID(fileUUID);
        }

        internal Task<FirmwareFileContent> GetFirmwareContentByUUID(string fileUUID)
        {
            return Storage.GetFirmwareFileContentByUUID(fileUUID);
        }

        /// <summary>
        /// Metadata is always stored. Content goes to its own table, keyed by the same ObjectId,
        /// only when the file is marked as downloaded and carries content, and otherwise any stored
        /// content row is left as it was.
        /// </summary>
        internal async Task StoreFirmwareFile(FirmwareFile firmwareFile)
        {
            await Storage.StoreFirmwareFile(firmwareFile);

            if (firmwareFile.HasDownloadedContent && firmwareFile.FileContent != null)
            {
                await Storage.StoreFirmwareFileContent(new FirmwareFileContent()
                {
                    ObjectId = firmwareFile.ObjectId,
                    Content = firmwareFile.FileContent.Content
                });
            }
        }

        /// <summary>
        /// Removes both the metadata row and its content row under the same UUID.
        /// </summary>
        internal async Task RemoveFirmwareFileByUUID(string fileUUID)
        {
            await Storage.RemoveFirmwareFileByUUID(fileUUID);
            await Storage.RemoveFirmwareFileContentByUUID(fileUUID);
        }

        /// <summary>
        /// Keeps the metadata but drops the downloaded content. A missing file is logged as a
        /// warning and left as is.
        /// </summary>
        internal async Task RemoveFirmwareContentByUUID(string fileUUID)
        {
            var firmware = await Storage.GetFirmwareFileByUUID(fileUUID);

            if (firmware == null)
            {
                Logger.Warn(DEBUG_TAG, "Firmware file was not found when trying to remove content.");
                return;
            }

            // The flag is cleared before the content row is deleted and the metadata is re-stored,
            // so the stored record does not claim content that no longer exists.
            firmware.HasDownloadedContent = false;
            
            await Storage.RemoveFirmwareFileContentByUUID(fileUUID);
            await Storage.StoreFirmwareFile(firmware);
            
        }

        /// <summary>
        /// Strips the B3Fota mark from every stored firmware file, deleting a file only when that
        /// mark was the only one it had.
        /// </summary>
        internal async Task RemoveFirmwaresMarkedAsB3Fota()
        {
            Logger.Info(DEBUG_TAG, "Clearing firmwares marked as B3Fota");

            FirmwareFileCollection firmwares = await Storage.GetAllFirmwareFiles();

            foreach (var firmwareFile in firmwares)
            {
                // IsFota alone means the file is removed. IsFota with IsCritical means the file is
                // kept and only IsFota is cleared. Files without IsFota are left untouched.
                if (firmwareFile.IsFota && !firmwareFile.IsCritical)
                {
                    Logger.Debug(DEBUG_TAG, $"Removing firmware {firmwareFile.UUID}. Is only marked as B3Fota");
                    await RemoveFirmwareFileByUUID(firmwareFile.UUID);
                }
                else if (firmwareFile.IsFota && firmwareFile.IsCritical)
                {
                    Logger.Debug(DEBUG_TAG, $"Removing B3Fota-flag for firmware {firmwareFile.UUID}. Since it also has other flags");
                    firmwareFile.IsFota = false;
                    // Re-storing goes through StoreFirmwareFile, which also writes content again
                    // if the loaded record is marked downloaded and carries content.
                    await StoreFirmwareFile(firmwareFile);
                }
            }
        }

        /// <summary>
        /// Mirror of RemoveFirmwaresMarkedAsB3Fota with the roles of the two flags swapped.
        /// </summary>
        internal async Task RemoveFirmwaresMarkedAsCritical()
        {
            Logger.Info(DEBUG_TAG, "Clearing firmwares marked as Critical");

            FirmwareFileCollection firmwares = await Storage.GetAllFirmwareFiles();

            foreach (var firmwareFile in firmwares)
            {
                // IsCritical alone means the file is removed. Both flags means only IsCritical is
                // cleared. Files without IsCritical are left untouched.
                if (firmwareFile.IsCritical && !firmwareFile.IsFota)
                {
                    Logger.Debug(DEBUG_TAG, $"Removing firmware {firmwareFile.UUID}. Is only marked as Critical");
                    await RemoveFirmwareFileByUUID(firmwareFile.UUID);
                }
                else if (firmwareFile.IsCritical && firmwareFile.IsFota)
                {
                    Logger.Debug(DEBUG_TAG, $"Removing Critical-flag for firmware {firmwareFile.UUID}. Since it also has other flags");
                    firmwareFile.IsCritical = false;
                    await StoreFirmwareFile(firmwareFile);
                }
            }
        }

        internal Task<BluetoothTag> GetBluetoothTagByDeviceAddress(string deviceAddress)
        {
            return Storage.GetBluetoothTagByDeviceAddress(deviceAddress);
        }

        internal Task<BluetoothTag> GetBluetoothTagBySerialnumber(string serialnumber)
        {
            return Storage.GetBluetoothTagBySerialnumber(serialnumber);
        }

        /// <summary>
        /// Links between a report and its clients are stored apart from the report rows.
        /// RemoveReport clears them through RemoveAllLockReportClientsForReport.
        /// </summary>
        internal Task<LockReportClientCollection> GetLockReportClientsForReport(string reportId)
        {
            return Storage.GetLockReportClientsForReport(reportId);
        }

        internal Task StoreLockReportClient(LockReportClient lockReportClient)
        {
            return Storage.StoreLockReportClient(lockReportClient);
        }

        internal Task RemoveAllLockReportClientsForReport(string reportId)
        {
            return Storage.RemoveAllLockReportClientsForReportId(reportId);
        }

        /// <summary>
        /// Picks the storage table from the report's runtime type. Each report type needs a case
        /// here, in RemoveReport and in GetAllUnsubmittedReports, or it cannot be stored, removed
        /// or collected.
        /// </summary>
        internal async Task StoreReport(Report report)
        {
            // A type pattern switch takes the first case that matches, so if one report type
            // derives from another, the derived case has to come before its base.
            switch(report)
            {
                case ArrivedLockReport arrivedLockReport:
                    await Storage.StoreArrivedLockReport(arrivedLockReport);
                    return;

                case BatteryChangeLockReport batteryChangeLockReport:
                    await Storage.StoreBatteryChangeLockReport(batteryChangeLockReport);
                    return;

                case BatteryStatusLockReport batteryStatusLockReport:
                    await Storage.StoreBatteryStatusLockReport(batteryStatusLockReport);
                    return;

                case CommunicationFailedLockReport communicationFailedLockReport:
                    await Storage.StoreCommunicationFailedLockReport(communicationFailedLockReport);
                    return;

                case LockBlacklistInstalledVersionLockReport lockBlacklistInstalledVersionLockReport:
                    await Storage.StoreLockBlacklistInstalledVersionLockReport(lockBlacklistInstalledVersionLockReport);
                    return;

                case KeyFileVersionLockReport keyFileVersionLockReport:
                    await Storage.StoreKeyFileVersionLockReport(keyFileVersionLockReport);
                    return;

                case LockedLockReport lockedLockReport:
                    await Storage.StoreLockedLockReport(lockedLockReport);
                    return;

                case SoftwareVersionLockReport softwareVersionLockReport:
                    await Storage.StoreSoftwareVersionLockReport(softwareVersionLockReport);
                    return;

                case UnlockedLockReport unlockedLockReport:
                    await Storage.StoreUnlockedLockReport(unlockedLockReport);
                    return;

                case UploadLogFileLockReport uploadLogFileLockReport:
                    await Storage.StoreUploadLogFileLockReport(uploadLogFileLockReport);
                    return;

                case UploadCountersLockReport uploadCountersLockReport:
                    await Storage.StoreUploadCountersLockReport(uploadCountersLockReport);
                    return;

                case UploadLockDataLockReport uploadLockDataLockReport:
                    await Storage.StoreUploadLockDataLockReport(uploadLockDataLockReport);
                    return;

                case UploadParametersLockReport uploadParametersLockReport:
                    await Storage.StoreUploadParametersLockReport(uploadParametersLockReport);
                    return;

                case UploadSeedsLockReport uploadSeedsLockReport:
                    await Storage.StoreUploadSeedsLockReport(uploadSeedsLockReport);
                    return;

                case WentLockReport wentLockReport:
                    await Storage.StoreWentLockReport(wentLockReport);
                    return;

                case PassthruUsedLockReport passthruUsedLockReport:
                    await Storage.StorePassthruUsedLockReport(passthruUsedLockReport);
                    return;

                case OfflinePassthruUsedLockReport offlinePassthruUsedLockReport:
                    await Storage.StoreOfflinePassthruUsedLockReport(offlinePassthruUsedLockReport);
                    return;

                case IsBatteryPoweredLockReport isBatteryPoweredLockReport:
                    await Storage.StoreIsBatteryPoweredLockReport(isBatteryPoweredLockReport);
                    return;

                case TemperatureValueLockReport temperatureValueLockReport:
                    await Storage.StoreTemperatureValueLockReport(temperatureValueLockReport);
                    return;

                case RequiresLiftedDoorHandleBeforeLockingLockReport requiresLiftedDoorHandleBeforeLockingLockReport:
                    await Storage.StoreRequiresLiftedDoorHandleBeforeLockingLockReport(requiresLiftedDoorHandleBeforeLockingLockReport);
                    return;

                case SluggishDoorLockReport sluggishDoorLockReport:
                    await Storage.StoreSluggishDoorLockReport(sluggishDoorLockReport);
                    return;
                case LatchboltLockReport latchboltLockReport:
                    await Storage.StoreLatchboltLockReport(latchboltLockReport);
                    return;

                case SoftwareUpdateStartedLockReport softwareUpdateStartedLockReport:
                    await Storage.StoreSoftwareUpdateStartedLockReport(softwareUpdateStartedLockReport);
                    return;

                case SoftwareUpdateEndedLockReport softwareUpdateEndedLockReport:
                    await Storage.StoreSoftwareUpdateEndedLockReport(softwareUpdateEndedLockReport);
                    return;

                case SoftwareUpdateAbortedLockReport softwareUpdateAbortedLockReport:
                    await Storage.StoreSoftwareUpdateAbortedLockReport(softwareUpdateAbortedLockReport);
                    return;

                case B3FotaFirmwareAppliedLockReport b3FotaFirmwareAppliedLockReport:
                    await Storage.StoreB3FotaFirmwareAppliedLockReport(b3FotaFirmwareAppliedLockReport);
                    return;

                case B3FotaSessionEndedLockReport b3FotaSessionEndedLockReport:
                    await Storage.StoreB3FotaSessionEndedLockReport(b3FotaSessionEndedLockReport);
                    return;

                case B3FotaSupportedLockReport b3FotaSupportedLockReport:
                    await Storage.StoreB3FotaSupportedLockReport(b3FotaSupportedLockReport);
                    return;

                case BootloaderVersionLockReport bootloaderVersionLockReport:
                    await Storage.StoreBootloaderVersionLockReport(bootloaderVersionLockReport);
                    return;

                case MeasuringEnergyCostSupportedLockReport measuringEnergyCostSupportedLockReport:
                    await Storage.StoreMeasuringEnergyCostSupportedLockReport(measuringEnergyCostSupportedLockReport);
                    return;

                case BatteryResistorSupportedLockReport batteryResistorSupportedLockReport:
                    await Storage.StoreBatteryResistorSupportedLockReport(batteryResistorSupportedLockReport);
                    return;

                case FirmwareTransferLockReport firmwareTransferLockReport:
                    await Storage.StoreFirmwareTransferLockReport(firmwareTransferLockReport);
                    return;

                case HardwareVersionLockReport hardwareVersionLockReport:
                    await Storage.StoreHardwareVersionLockReport(hardwareVersionLockReport);
                    return;

                // Unsupported types throw rather than being ignored. A null report also lands
                // here, where report.GetType() throws NullReferenceException before the
                // SharedCoreException is built.
                default:
                    throw new SharedCore.Exceptions.SharedCoreException(SharedCore.Exceptions.SharedCoreErrorCode.Unknown, "Failed storing report. Type not supported; " + report.GetType().FullName);
            }
        }

        /// <summary>
        /// Removes the report row by ObjectId from its type's table and then the report's client
        /// links.
        /// </summary>
        internal async Task RemoveReport(Report report)
        {
            switch (report)
            {
                case ArrivedLockReport arrivedLockReport:
                    await Storage.RemoveArrivedLockReportByObjectId(arrivedLockReport.ObjectId);
                    break;

                case BatteryChangeLockReport batteryChangeLockReport:
                    await Storage.RemoveBatteryChangeLockReportByObjectId(batteryChangeLockReport.ObjectId);
                    break;

                case BatteryStatusLockReport batteryStatusLockReport:
                    await Storage.RemoveBatteryStatusLockReportByObjectId(batteryStatusLockReport.ObjectId);
                    break;

                case CommunicationFailedLockReport communicationFailedLockReport:
                    await Storage.RemoveCommunicationFailedLockReportByObjectId(communicationFailedLockReport.ObjectId);
                    break;

                case LockBlacklistInstalledVersionLockReport lockBlacklistInstalledVersionLockReport:
                    await Storage.RemoveLockBlacklistInstalledVersionLockReportByObjectId(lockBlacklistInstalledVersionLockReport.ObjectId);
                    break;

                case KeyFileVersionLockReport keyFileVersionLockReport:
                    await Storage.RemoveKeyFileVersionLockReportByObjectId(keyFileVersionLockReport.ObjectId);
                    break;

                case LockedLockReport lockedLockReport:
                    await Storage.RemoveLockedLockReportByObjectId(lockedLockReport.ObjectId);
                    break;

                case SoftwareVersionLockReport softwareVersionLockReport:
                    await Storage.RemoveSoftwareVersionLockReportByObjectId(softwareVersionLockReport.ObjectId);
                    break;

                case UnlockedLockReport unlockedLockReport:
                    await Storage.RemoveUnlockedLockReportByObjectId(unlockedLockReport.ObjectId);
                    break;

                case UploadLogFileLockReport uploadLogFileLockReport:
                    await Storage.RemoveUploadLogFileLockReportByObjectId(uploadLogFileLockReport.ObjectId);
                    break;

                case UploadCountersLockReport uploadCountersLockReport:
                    await Storage.RemoveUploadCountersLockReportByObjectId(uploadCountersLockReport.ObjectId);
                    break;

                case UploadLockDataLockReport uploadLockDataLockReport:
                    await Storage.RemoveUploadLockDataLockReportByObjectId(uploadLockDataLockReport.ObjectId);
                    break;

                case UploadParametersLockReport uploadParametersLockReport:
                    await Storage.RemoveUploadParametersLockReportByObjectId(uploadParametersLockReport.ObjectId);
                    break;

                case UploadSeedsLockReport uploadSeedsLockReport:
                    await Storage.RemoveUploadSeedsLockReportByObjectId(uploadSeedsLockReport.ObjectId);
                    break;

                case WentLockReport wentLockReport:
                    await Storage.RemoveWentLockReportByObjectId(wentLockReport.ObjectId);
                    break;

                case PassthruUsedLockReport passthruUsedLockReport:
                    await Storage.RemovePassthruUsedLockReportByObjectId(passthruUsedLockReport.ObjectId);
                    break;

                case OfflinePassthruUsedLockReport offlinePassthruUsedLockReport:
                    await Storage.RemoveOfflinePassthruUsedLockReportByObjectId(offlinePassthruUsedLockReport.ObjectId);
                    break;

                case IsBatteryPoweredLockReport isBatteryPoweredLockReport:
                    await Storage.RemoveIsBatteryPoweredLockReportByObjectId(isBatteryPoweredLockReport.ObjectId);
                    break;

                case TemperatureValueLockReport temperatureValueLockReport:
                    await Storage.RemoveTemperatureValueLockReportByObjectId(temperatureValueLockReport.ObjectId);
                    break;

                case RequiresLiftedDoorHandleBeforeLockingLockReport requiresLiftedDoorHandleBeforeLockingLockReport:
                    await Storage.RemoveRequiresLiftedDoorHandleBeforeLockingLockReportByObjectId(requiresLiftedDoorHandleBeforeLockingLockReport.ObjectId);
                    break;

                case SluggishDoorLockReport sluggishDoorLockReport:
                    await Storage.RemoveSluggishDoorLockReportByObjectId(sluggishDoorLockReport.ObjectId);
                    break;

                case LatchboltLockReport latchboltLockReport:
                    await Storage.RemoveLatchboltLockReportByObjectId(latchboltLockReport.ObjectId);
                    break;

                case SoftwareUpdateStartedLockReport softwareUpdateStartedLockReport:
                    await Storage.RemoveSoftwareUpdateStartedLockReportByObjectId(softwareUpdateStartedLockReport.ObjectId);
                    break;

                case SoftwareUpdateEndedLockReport softwareUpdateEndedLockReport:
                    await Storage.RemoveSoftwareUpdateEndedLockReportByObjectId(softwareUpdateEndedLockReport.ObjectId);
                    break;

                case SoftwareUpdateAbortedLockReport softwareUpdateAbortedLockReport:
                    await Storage.RemoveSoftwareUpdateAbortedLockReportByObjectId(softwareUpdateAbortedLockReport.ObjectId);
                    break;

                case B3FotaFirmwareAppliedLockReport b3FotaFirmwareAppliedLockReport:
                    await Storage.RemoveB3FotaFirmwareAppliedLockReportByObjectId(b3FotaFirmwareAppliedLockReport.ObjectId);
                    break;

                case B3FotaSessionEndedLockReport b3FotaSessionEndedLockReport:
                    await Storage.RemoveB3FotaSessionEndedLockReportByObjectId(b3FotaSessionEndedLockReport.ObjectId);
                    break;

                case B3FotaSupportedLockReport b3FotaSupportedLockReport:
                    await Storage.RemoveB3FotaSupportedLockReportByObjectId(b3FotaSupportedLockReport.ObjectId);
                    break;

                case BootloaderVersionLockReport bootloaderVersionLockReport:
                    await Storage.RemoveBootloaderVersionLockReportByObjectId(bootloaderVersionLockReport.ObjectId);
                    break;

                case MeasuringEnergyCostSupportedLockReport measuringEnergyCostSupportedLockReport:
                    await Storage.RemoveMeasuringEnergyCostSupportedLockReportByObjectId(measuringEnergyCostSupportedLockReport.ObjectId);
                    break;

                case BatteryResistorSupportedLockReport batteryResistorSupportedLockReport:
                    await Storage.RemoveBatteryResistorSupportedLockReportByObjectId(batteryResistorSupportedLockReport.ObjectId);
                    break;

                case FirmwareTransferLockReport firmwareTransferLockReport:
                    await Storage.RemoveFirmwareTransferLockReportByObjectId(firmwareTransferLockReport.ObjectId);
                    break;

                case HardwareVersionLockReport hardwareVersionLockReport:
                    await Storage.RemoveHardwareVersionLockReportByObjectId(hardwareVersionLockReport.ObjectId);
                    break;

                default:
                    // Throwing here skips the client-link cleanup below, so the links of an
                    // unsupported report stay stored.
                    throw new SharedCore.Exceptions.SharedCoreException(SharedCore.Exceptions.SharedCoreErrorCode.Unknown, "Failed remove report. Type not supported; " + report.GetType().FullName);
            }

            // Runs for every supported type after the row is removed, so no client links are left
            // pointing at a removed report.
            await RemoveAllLockReportClientsForReport(report.ObjectId);
        }

        /// <summary>
        /// Gathers the unsynchronized rows of each report type into one collection, awaiting each
        /// query in turn.
        /// </summary>
        internal async Task<ReportCollection<Report>> GetAllUnsubmittedReports()
        {
            ReportCollection<Report> allUnsynchronizedReports = new ReportCollection<Report>();

            allUnsynchronizedReports.AddRange(await Storage.GetAllUnsynchronizedArrivedLockReports());
            allUnsynchronizedReports.AddRange(await Storage.GetAllUnsynchronizedBatteryChangeLockReports());
            allUnsynchronizedReports.AddRange(await Storage.GetAllUnsynchronizedBatteryStatusLockReports());
            allUnsynchronizedReports.AddRange(await Storage.GetAllUnsynchronizedCommunicationFailedLockReports());
            allUnsynchronizedReports.AddRange(await Storage.GetAllUnsynchronizedLockBlacklistInstalledVersionLockReports());
            allUnsynchronizedReports.AddRange(await Storage.GetAllUnsynchronizedKeyFileVersionLockReports());
            allUnsynchronizedReports.AddRange(await Storage.GetAllUnsynchronizedLockedLockReports());
            allUnsynchronizedReports.AddRange(await Storage.GetAllUnsynchronizedSoftwareVersionLockReports());
            allUnsynchronizedReports.AddRange(await Storage.GetAllUnsynchronizedUnlockedLockReports());
            allUnsynchronizedReports.AddRange(await Storage.GetAllUnsynchronizedUploadLogFileLockReports());
            allUnsynchronizedReports.AddRange(await Storage.GetAllUnsynchronizedUploadCountersLockReports());
            allUnsynchronizedReports.AddRange(await Storage.GetAllUnsynchronizedUploadLockDataLockReports());
            allUnsynchronizedReports.AddRange(await Storage.GetAllUnsynchronizedUploadParametersLockReports());
            allUnsynchronizedReports.AddRange(await Storage.GetAllUnsynchronizedUploadSeedsLockReports());
            allUnsynchronizedReports.AddRange(await Storage.GetAllUnsynchronizedWentLockReports());
            allUnsynchronizedReports.AddRange(await Storage.GetAllUnsynchronizedPassthruUsedLockReports());
            allUnsynchronizedReports.AddRange(await Storage.GetAllUnsynchronizedOfflinePassthruUsedLockReports());
            allUnsynchronizedReports.AddRange(await Storage.GetAllUnsynchronizedIsBatteryPoweredLockReports());
            allUnsynchronizedReports.AddRange(await Storage.GetAllUnsynchronizedTemperatureValueLockReports());
            allUnsynchronizedReports.AddRange(await Storage.GetAllUnsynchronizedRequiresLiftedDoorHandleBeforeLockingLockReport());
            allUnsynchronizedReports.AddRange(await Storage.GetAllUnsynchronizedSluggishDoorLockReport());
            allUnsynchronizedReports.AddRange(await Storage.GetAllUnsynchronizedLatchboltLockReport());
            allUnsynchronizedReports.AddRange(await Storage.GetAllUnsynchronizedSoftwareUpdateStartedLockReport());
            allUnsynchronizedReports.AddRange(await Storage.GetAllUnsynchronizedSoftwareUpdateEndedLockReport());
            allUnsynchronizedReports.AddRange(await Storage.GetAllUnsynchronizedSoftwareUpdateAbortedLockReport());
            allUnsynchronizedReports.AddRange(await Storage.GetAllUnsynchronizedB3FotaFirmwareAppliedLockReport());
            allUnsynchronizedReports.AddRange(await Storage.GetAllUnsynchronizedB3FotaSessionEndedLockReport());
            allUnsynchronizedReports.AddRange(await Storage.GetAllUnsynchronizedB3FotaSupportedLockReport());
            allUnsynchronizedReports.AddRange(await Storage.GetAllUnsynchronizedBootloaderVersionLockReport());
            allUnsynchronizedReports.AddRange(await Storage.GetAllUnsynchronizedBatteryResistorSupportedLockReport());
            allUnsynchronizedReports.AddRange(await Storage.GetAllUnsynchronizedMeasuringEnergyCostSupportedLockReport());
            allUnsynchronizedReports.AddRange(await Storage.GetAllUnsynchronizedFirmwareTransferLockReport());
            allUnsynchronizedReports.AddRange(await Storage.GetAllUnsynchronizedHardwareVersionLockReport());

            // Sorts oldest first by Created, so reports created at 10:05 and 10:01 come out as
            // 10:01, then 10:05.
            allUnsynchronizedReports.Sort((Report b1, Report b2) => b1.Created.CompareTo(b2.Created));

            return allUnsynchronizedReports;
        }

        /// <summary>
        /// Returns an empty collection when the lock fails the restriction check, has no key, or
        /// its first key has expired. Only the first key returned by storage is ever considered.
        /// </summary>
        internal async Task<AccessItemCollection> GetAllAccessItemForLock(string lockId)
        {
            if (!await ValidateLockRestrictionForLock(lockId))
            {
                return new AccessItemCollection();
            }

            LockKeyCollection keys = await Storage.GetLockKeysForLockId(lockId);

            if (keys.Count == 0)
            {
                Logger.Debug(DEBUG_TAG, "No key(s) found for lock id: " + lockId);
                return new AccessItemCollection();
            }

            LockKey key = keys[0];
            // Expiry is strictly after AccessesExpiresAt, so a key expiring at 12:00 still yields
            // its items at exactly 12:00, matching the strict less-than used when sanitizing.
            if (TimeManager.GetTimeUTC() > key.AccessesExpiresAt)
            {
                Logger.Debug(DEBUG_TAG, "Key has expired for lock id: " + lockId);
                return new AccessItemCollection();
            }

            AccessItemCollection result = await Storage.GetAccessItemsForLockKeyId(key.ObjectId);
            return result;
        }

        /// <summary>
        /// Returns the earliest AccessesExpiresAt over all keys, with no restriction filtering. For
        /// example, keys expiring at 12:00 and 09:00 give 09:00.
        /// </summary>
        internal async Task<DateTime> GetClosestLockKeyExpirationDateTime()
        {
            LockKeyCollection keys = await Storage.GetAllLockKeys();
            // DateTime.MaxValue is the starting point, so with no keys stored the method returns
            // DateTime.MaxValue.
            DateTime closestLockKeyExpiration = DateTime.MaxValue;
            foreach (LockKey key in keys)
            {
                if (key.AccessesExpiresAt < closestLockKeyExpiration)
                {
                    closestLockKeyExpiration = key.AccessesExpiresAt;
                }
            }

            return closestLockKeyExpiration;
        }

        /// <summary>
        /// Runs the per-lock sanitizing for every stored lock, without restriction checks, and adds
        /// up the results.
        /// </summary>
        internal async Task<int> SanitizeExpiredAccessItemsForAllLocks()
        {
            LockCollection locks = await Storage.GetAllLocks();
            int nbrOfSanitizedAccessItems = 0;

            foreach (Lock lockObject in locks)
            {
                // Each lock's result counts removed keys, each of which has taken its access items
                // with it.
                nbrOfSanitizedAccessItems += await SanitizeExpiredAccessItemsForLock(lockObject.ObjectId);
            }

            return nbrOfSanitizedAccessItems;
        }

        /// <summary>
        /// Removes every key of the lock whose AccessesExpiresAt is already in the past and returns
        /// how many keys went.
        /// </summary>
        internal async Task<int> SanitizeExpiredAccessItemsForLock(string lockId)
        {
            LockKeyCollection keys = await Storage.GetLockKeysForLockId(lockId);
            int nbrOfSanitizedAccessItems = 0;
            
            foreach (LockKey key in keys)
            {
                // Both timestamps go through MaskWithStars before logging, and the line is written
                // at Developer level.
                Logger.Developer(DEBUG_TAG, "Check lock " + lockId + "'s keys for expiration; " + key.AccessesCreatedAt.ToString().MaskWithStars() + ", " + key.AccessesExpiresAt.ToString().MaskWithStars());
                // Strict comparison: a key expiring exactly now survives this pass.
                if (key.AccessesExpiresAt < TimeManager.GetTimeUTC())
                {
                    Logger.Debug(DEBUG_TAG, "Key for lock " + lockId + "'s expired @ " + key.AccessesExpiresAt.ToString().MaskWithStars() + ", and is hereby removed!");
                    // Goes through RemoveLockKeyByObjectId so the key's access items are removed
                    // with it.
                    await RemoveLockKeyByObjectId(key.ObjectId);
                    nbrOfSanitizedAccessItems++;
                }
            }

            return nbrOfSanitizedAccessItems;
        }

        /// <summary>
        /// Returns the first blacklist storage gives for the lock, or null when there is none or
        /// the query returned null. No restriction check runs here.
        /// </summary>
        internal async Task<LockBlacklist> GetLockBlacklistForLock(string lockId)
        {
            LockBlacklistCollection blacklists = await Storage.GetLockBlacklistsForLockId(lockId);

            if (blacklists == null || blacklists.Count == 0)
            {
                Logger.Debug(DEBUG_TAG, "No blacklist found for lock id: " + lockId);
                return null;
            }

            return blacklists[0];
        }

        /// <summary>
        /// Makes the group's stored location mappings equal to locationIds by diffing. For example,
        /// stored {A,B} and requested {B,C} give A removed, B kept untouched and C added.
        /// </summary>
        internal async Task UpdateLocationRelationsToGroup(string groupId, List<string> locationIds)
        {
            GroupLocationMappingCollection existingGroupLocationMappings = await Storage.GetGroupLocationMappingsByGroup(groupId);
            List<string> currentLocationIds = new List<string>();
            List<GroupLocationMapping> removedLocationMappings = new List<GroupLocationMapping>();

            // Splits the stored mappings into ones to drop, whose location is no longer requested,
            // and ids to keep, which are skipped when adding.
            foreach (GroupLocationMapping existingMapping in existingGroupLocationMappings)
            {
                if (!locationIds.Contains(existingMapping.LocationId))
                {
                    removedLocationMappings.Add(existingMapping);
                }
                else
                {
                    currentLocationIds.Add(existingMapping.LocationId);
                }
            }
            
            // Removals run before additions. An empty requested list removes every mapping of the
            // group.
            await Storage.RemoveGroupLocationMappings(removedLocationMappings);

            List<GroupLocationMapping> addedMappings = new List<GroupLocationMapping>();
            
            // currentLocationIds is not updated inside this loop, so an id repeated in locationIds
            // that is not yet mapped is added once per repetition.
            foreach (string locationId in locationIds)
            {
                if (!currentLocationIds.Contains(locationId))
                {
                    addedMappings.Add(new GroupLocationMapping()
                    {
                        LocationId = locationId,
                        GroupId = groupId
                    });
                }
            }

            await Storage.StoreGroupLocationMappings(addedMappings);
        }

        internal Task<GroupLocationMappingCollection> GetLocationGroupMappingsByGroup(string groupId)
        {
            return Storage.GetGroupLocationMappingsByGroup(groupId);
        }

        /// <summary>
        /// Same diff as UpdateLocationRelationsToGroup, applied to key safe mappings.
        /// </summary>
        internal async Task UpdateKeySafeRelationsToGroup(string groupId, List<string> keySafeIds)
        {
            GroupKeySafeMappingCollection existingGroupKeySafeMappings = await Storage.GetGroupKeySafeMappingsByGroup(groupId);
            List<string> currentKeySafeIds = new List<string>();
            List<GroupKeySafeMapping> removedKeySafeMappings = new List<GroupKeySafeMapping>();

            foreach (GroupKeySafeMapping existingMapping in existingGroupKeySafeMappings)
            {
                if (!keySafeIds.Contains(existingMapping.KeySafeId))
                {
                    removedKeySafeMappings.Add(existingMapping);
                }
                else
                {
                    currentKeySafeIds.Add(existingMapping.KeySafeId);
                }
            }
            
            await Storage.RemoveGroupKeySafeMappings(removedKeySafeMappings);

            List<GroupKeySafeMapping> addedMappings = new List<GroupKeySafeMapping>();
            
            foreach (string keySafeId in keySafeIds)
            {
                if (!currentKeySafeIds.Contains(keySafeId))
                {
                    addedMappings.Add(new GroupKeySafeMapping()
                    {
                        KeySafeId = keySafeId,
                        GroupId = groupId
                    });
                }
            }

            await Storage.StoreGroupKeySafeMappings(addedMappings);
        }

        /// <summary>
        /// Same diff as UpdateLocationRelationsToGroup, applied to medicine cabinet mappings.
        /// </summary>
        internal async Task UpdateMedicineCabinetRelationsToGroup(string groupId, List<string> medicineCabinetIds)
        {
            GroupMedicineCabinetMappingCollection existingGroupMedicineCabinetMappings = await Storage.GetGroupMedicineCabinetMappingsByGroup(groupId);
            List<string> currentMedicineCabinetIds = new List<string>();
            List<GroupMedicineCabinetMapping> removedMedicineCabinetMappings = new List<GroupMedicineCabinetMapping>();

            foreach (GroupMedicineCabinetMapping existingMapping in existingGroupMedicineCabinetMappings)
            {
                if (!medicineCabinetIds.Contains(existingMapping.MedicineCabinetId))
                {
                    removedMedicineCabinetMappings.Add(existingMapping);
                }
                else
                {
                    currentMedicineCabinetIds.Add(existingMapping.MedicineCabinetId);
                }
            }
            
            await Storage.RemoveGroupMedicineCabinetMappings(removedMedicineCabinetMappings);

            List<GroupMedicineCabinetMapping> addedMappings = new List<GroupMedicineCabinetMapping>();
            
            foreach (string medicineCabinetId in medicineCabinetIds)
            {
                if (!currentMedicineCabinetIds.Contains(medicineCabinetId))
                {
                    addedMappings.Add(new GroupMedicineCabinetMapping()
                    {
                        MedicineCabinetId = medicineCabinetId,
                        GroupId = groupId
                    });
                }
            }

            await Storage.StoreGroupMedicineCabinetMappings(addedMappings);
        }

        /// <summary>
        /// Returns true at the first group mapped to the cabinet, so later groups are not queried.
        /// An empty group list returns false.
        /// </summary>
        internal async Task<bool> HasGroupMedicineCabinetMapping(List<string> groupIds, string medicineCabinetId)
        {
            foreach (string groupId in groupIds)
            {
                bool hasMapping = await Storage.HasGroupMedicineCabinetMapping(groupId, medicineCabinetId);
                if (hasMapping)
                {
                    return hasMapping;
                }
            }

            return false;
        }

        /// <summary>
        /// Returns an empty collection when the client fails the inherited resource restriction
        /// check.
        /// </summary>
        internal async Task<LocationCollection> GetLocationsForClient(string clientId)
        {
            if (!await ValidateResourceRestrictionForClient(clientId))
            {
                return new LocationCollection();
            }
            ClientLocationMappingCollection mappings = await Storage.GetClientLocationMappingsByClientId(clientId);
            LocationCollection locations = new LocationCollection();

            foreach (ClientLocationMapping mapping in mappings)
            {
                Location location = await Storage.GetLocationByObjectId(mapping.LocationId);
                // A location is kept only when its GetLocks call returns at least one lock, so
                // mapped locations without locks are left out.
                if (location != null && (await location.GetLocks(this, false)).Any())
                {
                    locations.Add(location);
                }
            }

            return locations;
        }

        /// <summary>
        /// Returns key safes that hold the lock, found through the generic object-to-holder mapping
        /// table filtered to the KeySafe holder type. A restricted lock gives an empty collection.
        /// </summary>
        internal async Task<KeySafeCollection> GetKeySafesForLock(string lockId)
        {
            KeySafeCollection keysafeCollection = new KeySafeCollection();
            if (!await ValidateLockRestrictionForLock(lockId))
            {
                return keysafeCollection;
            }

            RenritoObjectRenritoObjectHolderMappingCollection mappings = await Storage.GetRenritoObjectRenritoObjectHolderMappingsByRenritoObject(lockId, RenritoObjectType.Lock);

            foreach (RenritoObjectRenritoObjectHolderMapping mapping in mappings)
            {
                if (mapping.RenritoObjectHolderType == RenritoObjectHolderType.KeySafe)
                {
                    KeySafe keysafe = await Storage.GetKeySafeByObjectId(mapping.RenritoObjectHolderId);
                    // A mapping whose key safe row no longer exists is skipped rather than
                    // returned as null.
                    if (keysafe != null)
                    {
                        keysafeCollection.Add(keysafe);
                    }
                }
            }

            return keysafeCollection;
        }

        /// <summary>
        /// Same shape as GetLocationsForClient: a key safe is kept only when its GetLocks call
        /// returns at least one lock.
        /// </summary>
        internal async Task<KeySafeCollection> GetKeySafesForClient(string clientId)
        {
            if (!await ValidateResourceRestrictionForClient(clientId))
            {
                return new KeySafeCollection();
            }

            ClientKeySafeMappingCollection mappings = await Storage.GetClientKeySafeMappingsByClientId(clientId);
            KeySafeCollection keySafes = new KeySafeCollection();

            foreach (ClientKeySafeMapping mapping in mappings)
            {
                KeySafe keySafe = await Storage.GetKeySafeByObjectId(mapping.KeySafeId);
                if (keySafe != null && (await keySafe.GetLocks(this, false)).Any())
                {
                    keySafes.Add(keySafe);
                }
            }

            return keySafes;
        }

        /// <summary>
        /// Lists the cabinets mapped to a client. The rule used depends on whether restricted locks
        /// are supported.
        /// </summary>
        internal async Task<MedicineCabinetCollection> GetMedicineCabinetsForClient(string clientId)
        {
            MedicineCabinetCollection medicineCabinets = new MedicineCabinetCollection();

            // Three gates, each giving an empty result: no digital-key authorization, no
            // AllowOpenMedicineCabinet permission, or a client that fails the resource restriction
            // check. The null test comes first, so Permissions is never read on a null
            // authorization.
            if (digitalKeyAuthorization == null || !digitalKeyAuthorization.Permissions.AllowOpenMedicineCabinet || !await ValidateResourceRestrictionForClient(clientId))
            {
                return medicineCabinets;
            }

            ClientMedicineCabinetMappingCollection mappings = await Storage.GetClientMedicineCabinetMappingsByClientId(clientId);

            // Without restricted-lock support, access is decided by group membership: a cabinet is
            // kept only when one of the current user's groups maps to it. Its locks are not
            // checked.
            if (!settingsManager.GetCoreSetting<bool>(DigitalKeySettingTypes.RestrictedLocksSupported))
            {
                GroupCollection authorizedGroups = await GetGroupsForResource(digitalKeyAuthorization.CurrentUserId);
                foreach (ClientMedicineCabinetMapping mapping in mappings)
                {
                    // The group id list is rebuilt for every mapping, and
                    // HasGroupMedicineCabinetMapping stops at the first matching group.
                    var hasMapping = await HasGroupMedicineCabinetMapping(authorizedGroups.Select(g => g.ObjectId).ToList(), mapping.MedicineCabinetId);
                    if (hasMapping)
                    {
                        MedicineCabinet medicineCabinet = await Storage.GetMedicineCabinetByObjectId(mapping.MedicineCabinetId);
                        if (medicineCabinet != null)
                        {
                            medicineCabinets.Add(medicineCabinet);
                        }
                    }
                }
                return medicineCabinets;
            }

            // With restricted-lock support, group mappings are ignored and a cabinet is kept when
            // its GetLocks call returns at least one lock.
            foreach (ClientMedicineCabinetMapping mapping in mappings)
            {
                MedicineCabinet medicineCabinet = await Storage.GetMedicineCabinetByObjectId(mapping.MedicineCabinetId);
                if (medicineCabinet != null && (await medicineCabinet.GetLocks(this, false)).Any())
                {
                    medicineCabinets.Add(medicineCabinet);
                }
            }

            return medicineCabinets;
        }

        /// <summary>
        /// Lists the cabinets that hold a lock. No check is made on the lock id itself, and a
        /// missing digital-key authorization gives an empty result.
        /// </summary>
        internal async Task<MedicineCabinetCollection> GetMedicineCabinetsByLockId(string lockId)
        {
            MedicineCabinetCollection medicineCabinets = new MedicineCabinetCollection();
            if (digitalKeyAuthorization == null)
            {
                return medicineCabinets;
            }

            // Group mode: a cabinet holding the lock is kept when the user's groups map to it or
            // when the locksmith permission is on. The locksmith permission overrides the group
            // test.
            if (!settingsManager.GetCoreSetting<bool>(DigitalKeySettingTypes.RestrictedLocksSupported))
            {
                GroupCollection authorizedGroups = await GetGroupsForResource(digitalKeyAuthorization.CurrentUserId);
                List<string> authorizedGroupIds = authorizedGroups.Select(x => x.ObjectId).ToList();
                
                var cabinetMappings = await Storage.GetRenritoObjectRenritoObjectHolderMappingsByRenritoObject(lockId, RenritoObjectType.Lock);
                foreach (RenritoObjectRenritoObjectHolderMapping cabinetMapping in cabinetMappings)
                {
                    if (cabinetMapping.RenritoObjectHolderType == RenritoObjectHolderType.MedicineCabinet)
                    {
                        var hasMappingToGroup = await HasGroupMedicineCabinetMapping(authorizedGroupIds, cabinetMapping.RenritoObjectHolderId);
                        if (hasMappingToGroup || digitalKeyAuthorization.Permissions.IsLocksmithEnabled)
                        {
                            MedicineCabinet medicineCabinet = await Storage.GetMedicineCabinetByObjectId(cabinetMapping.RenritoObjectHolderId);
                            if (medicineCabinet != null)
                            {
                                medicineCabinets.Add(medicineCabinet);
                            }
                        }
                    }
                }
                return medicineCabinets;
            }

            // Restricted mode: the same holder mappings are read, and a cabinet is kept when its
            // GetLocks call returns at least one lock.
            var mappings = await Storage.GetRenritoObjectRenritoObjectHolderMappingsByRenritoObject(lockId, RenritoObjectType.Lock);
            foreach (RenritoObjectRenritoObjectHolderMapping mapping in mappings)
            {
                if (mapping.RenritoObjectHolderType == RenritoObjectHolderType.MedicineCabinet)
                {
                    MedicineCabinet medicineCabinet = await Storage.GetMedicineCabinetByObjectId(mapping.RenritoObjectHolderId);
                    if (medicineCabinet != null && (await medicineCabinet.GetLocks(this, false)).Any())
                    {
                        medicineCabinets.Add(medicineCabinet);
                    }
                }
            }

            return medicineCabinets;
        }

        /// <summary>
        /// Collects the clients mapped straight to the lock plus the clients of every key safe,
        /// location and medicine cabinet that holds it. There is no de-duplication, so a client
        /// reached two ways appears twice.
        /// </summary>
        internal async Task<ClientCollection> GetClientsForLock(string lockId)
        {
            ClientCollection clients = new ClientCollection();

            // Each of the four holder queries runs the lock restriction check again, so a
            // restricted lock yields an empty collection at every step.
            ClientCollection clientsWithLockMapping = await GetRenritoObjectHoldersForRenritoObject<Client, ClientCollection>(lockId, RenritoObjectType.Lock);
            clients.AddRange(clientsWithLockMapping);

            KeySafeCollection keySafes = await GetRenritoObjectHoldersForRenritoObject<KeySafe, KeySafeCollection>(lockId, RenritoObjectType.Lock);

            foreach(KeySafe keyObject in keySafes)
            {
                clients.AddRange(await GetClientsForKeysafe(keyObject.ObjectId));
            }

            LocationCollection locations = await GetRenritoObjectHoldersForRenritoObject<Location, LocationCollection>(lockId, RenritoObjectType.Lock);

            foreach(Location locationObject in locations)
            {
                clients.AddRange( await GetClientsForLocation(locationObject.ObjectId));
            }

            MedicineCabinetCollection medicineCabinets = await GetRenritoObjectHoldersForRenritoObject<MedicineCabinet, MedicineCabinetCollection>(lockId, RenritoObjectType.Lock);
            
            foreach(MedicineCabinet medicineCabinetObject in medicineCabinets)
            {
                clients.AddRange(await GetClientsForMedicineCabinet(medicineCabinetObject.ObjectId));
            }

            return clients;
        }

        /// <summary>
        /// Returns the clients mapped to a location. A client is kept only when its ClientLocations
        /// call returns at least one entry.
        /// </summary>
        internal async Task<ClientCollection> GetClientsForLocation(string locationId)
        {
            ClientLocationMappingCollection mappings = await Storage.GetClientLocationMappingsByLocationId(locationId);
            ClientCollection clients = new ClientCollection();

            foreach(ClientLocationMapping mapping in mappings)
            {
                Client client = await GetClientByObjectId(mapping.ClientId);
                if (client != null && (await client.ClientLocations(this, false)).Any())
                {
                    clients.Add(client);
                }
            }

            return clients;
        }

        /// <summary>
        /// Same shape as GetClientsForLocation, with each client's ClientKeySafes used as the test.
        /// </summary>
        internal async Task<ClientCollection> GetClientsForKeysafe(string keysafeId)
        {
            ClientKeySafeMappingCollection mappings = await Storage.GetClientKeySafeMappingsByKeySafeId(keysafeId);
            ClientCollection clients = new ClientCollection();

            foreach (ClientKeySafeMapping mapping in mappings)
            {
                Client client = await GetClientByObjectId(mapping.ClientId);
                if (client != null && (await client.ClientKeySafes(this, false)).Any())
                {
                    clients.Add(client);
                }
            }

            return clients;
        }

        /// <summary>
        /// Same shape as GetClientsForLocation, with each client's ClientMedicineCabinets used as
        /// the test.
        /// </summary>
        internal async Task<ClientCollection> GetClientsForMedicineCabinet(string medicineCabinetId)
        {
            ClientMedicineCabinetMappingCollection mappings = await Storage.GetClientMedicineCabinetMappingsByMedicineCabinetId(medicineCabinetId);
            ClientCollection clients = new ClientCollection();

            foreach (ClientMedicineCabinetMapping mapping in mappings)
            {
                Client client = await GetClientByObjectId(mapping.ClientId);
                if (client != null && (await client.ClientMedicineCabinets(this, false)).Any())
                {
                    clients.Add(client);
                }
            }

            return clients;
        }

        /// <summary>
        /// Logs the count before storing, so an empty list is still logged. The storage result is
        /// discarded.
        /// </summary>
        internal async Task StoreClientRelationsToLocation(List<ClientLocationMapping> clientLocationMappings)
        {
            Logger.Debug(DEBUG_TAG, $"Storing {clientLocationMappings.Count} ClientLocationMapping ");
            bool result = await Storage.StoreClientLocationMappings(clientLocationMappings);
        }

        internal async Task StoreClientRelationsToKeySafe(List<ClientKeySafeMapping> clientKeySafeMappings)
        {
            Logger.Debug(DEBUG_TAG, $"Storing {clientKeySafeMappings.Count} ClientKeySafeMapping ");
            bool result = await Storage.StoreClientKeySafeMappings(clientKeySafeMappings);
        }

        internal async Task StoreClientRelationsToMedicineCabinet(List<ClientMedicineCabinetMapping> clientMedicineCabinetMappings)
        {
            Logger.Debug(DEBUG_TAG, $"Storing {clientMedicineCabinetMappings.Count} ClientMedicineCabinetMapping ");
            bool result = await Storage.StoreClientMedicineCabinetMappings(clientMedicineCabinetMappings);
        }

        /// <summary>
        /// Loads every holder mapped to an object and keeps those of type T. For example, T =
        /// KeySafe returns only key safes, because each other holder type becomes null under the
        /// as-cast and is skipped.
        /// </summary>
        internal async Task<D> GetRenritoObjectHoldersForRenritoObject<T,D>(string renritoObjectId, RenritoObjectType renritoObjectType) where T : RenritoObjectHolder where D : List<T>, new()
        {
            D renritoObjectHolders = new D();
            // Only lock objects are checked against lock restrictions. Other object types go
            // straight to the mapping query.
            if (renritoObjectType == RenritoObjectType.Lock && !await ValidateLockRestrictionForLock(renritoObjectId))
            {
                return renritoObjectHolders;
            }

            RenritoObjectRenritoObjectHolderMappingCollection mappings = await Storage.GetRenritoObjectRenritoObjectHolderMappingsByRenritoObject(renritoObjectId, renritoObjectType);

            foreach (RenritoObjectRenritoObjectHolderMapping mapping in mappings)
            {
                // Every mapped holder is loaded before the cast, including those of other types
                // that are then dropped.
                T renritoObjectHolder = await GetRenritoObjectHolder(mapping.RenritoObjectHolderId, mapping.RenritoObjectHolderType) as T;
                if (renritoObjectHolder != null)
                {
                    renritoObjectHolders.Add(renritoObjectHolder);
                }
            }

            return renritoObjectHolders;
        }
        /// <summary>
        /// Loads a holder by type. Clients come through the inherited GetClientByObjectId, while
        /// locations, key safes and cabinets are read straight from storage.
        /// </summary>
        internal async Task<RenritoObjectHolder> GetRenritoObjectHolder(string renritoObjectHolderid, RenritoObjectHolderType renritoObjectHolderType)
        {
            switch (renritoObjectHolderType)
            {
                case RenritoObjectHolderType.Client:
                    {
                        Client client = await GetClientByObjectId(renritoObjectHolderid);
                        return client;
                    }
                case RenritoObjectHolderType.Location:
                    {
                        Location location = await Storage.GetLocationByObjectId(renritoObjectHolderid);
                        return location;
                    }
                case RenritoObjectHolderType.KeySafe:
                    {
                        KeySafe keysafe = await Storage.GetKeySafeByObjectId(renritoObjectHolderid);
                        return keysafe;
                    }
                case RenritoObjectHolderType.MedicineCabinet:
                    {
                        MedicineCabinet medicine = await Storage.GetMedicineCabinetByObjectId(renritoObjectHolderid);
                        return medicine;
                    }
                // Unknown holder types give null, which callers drop in the same way as a missing
                // row.
                default:
                    return null;
            }
        }

        /// <summary>
        /// The storage call decides which relations go. Its result is discarded, so the caller is
        /// not told whether anything was removed.
        /// </summary>
        internal async Task RemoveAllRenritoObjectHolderRelationsToDisconnectedLock(string lockId)
        {
            Logger.Debug(DEBUG_TAG, "Removing RenritoObjectHolderRelationsToDisconnectedLock");
            bool success = await Storage.RemoveAllRenritoObjectHolderRelationsToDisconnectedLock(lockId);
        }

        /// <summary>
        /// Logs the count, then stores in one batch. The storage result is discarded.
        /// </summary>
        internal async Task StoreRenritoObjectHolderRelationsToRenritoObjects(List<RenritoObjectRenritoObjectHolderMapping> renritoObjectRenritoObjectHolderMappings)
        {
            Logger.Debug(DEBUG_TAG, $"Storing {renritoObjectRenritoObjectHolderMappings.Count} RenritoObjectHolderRelationsToRenritoObjects ");
            bool result = await Storage.StoreRenritoObjectRenritoObjectHolderMappings(renritoObjectRenritoObjectHolderMappings);
        }

        internal Task<BluetoothTag> GetBluetoothTagByObjectId(string objectId)
        {
            return Storage.GetBluetoothTagByObjectId(objectId);
        }

        /// <summary>
        /// Returns the locks mapped directly to a client. The client is checked first, and each
        /// lock is then checked again through GetLockByObjectId.
        /// </summary>
        internal async Task<LockCollection> GetLocksByClientId(string clientId)
        {
            LockCollection clientLocks = new LockCollection();

            if (!await ValidateResourceRestrictionForClient(clientId))
            {
                return clientLocks;
            }

            RenritoObjectRenritoObjectHolderMappingCollection mappings = await Storage.GetRenritoObjectRenritoObjectHolderMappingsByRenritoObjectHolder(clientId, RenritoObjectHolderType.Client);

            foreach (RenritoObjectRenritoObjectHolderMapping mapping in mappings)
            {
                if (mapping.RenritoObjectType == RenritoObjectType.Lock)
                {
                    // Going through GetLockByObjectId rather than storage means restricted or
                    // missing locks are left out, and a missing authorization makes this throw.
                    Lock lockObject = await GetLockByObjectId(mapping.RenritoObjectId);
                    if (lockObject != null)
                    {
                        clientLocks.Add(lockObject);
                    }
                }
            }

            return clientLocks;
        }

        /// <summary>
        /// No client-level check here. Restricted locks are still filtered out through
        /// GetLockByObjectId.
        /// </summary>
        public async Task<LockCollection> GetLocksByLocationId(string locationId)
        {
            LockCollection locationLocks = new LockCollection();

            RenritoObjectRenritoObjectHolderMappingCollection mappings = await Storage.GetRenritoObjectRenritoObjectHolderMappingsByRenritoObjectHolder(locationId, RenritoObjectHolderType.Location);

            foreach (RenritoObjectRenritoObjectHolderMapping mapping in mappings)
            {
                if (mapping.RenritoObjectType == RenritoObjectType.Lock)
                {
                    Lock lockObject = await GetLockByObjectId(mapping.RenritoObjectId);
                    if (lockObject != null)
                    {
                        locationLocks.Add(lockObject);
                    }
                }
            }

            return locationLocks;
        }

        /// <summary>
        /// Same as GetLocksByLocationId, for key safe holders.
        /// </summary>
        internal async Task<LockCollection> GetLocksByKeysafeId(string keysafeId)
        {
            LockCollection keysafeLocks = new LockCollection();

            RenritoObjectRenritoObjectHolderMappingCollection mappings = await Storage.GetRenritoObjectRenritoObjectHolderMappingsByRenritoObjectHolder(keysafeId, RenritoObjectHolderType.KeySafe);

            foreach (RenritoObjectRenritoObjectHolderMapping mapping in mappings)
            {
                if (mapping.RenritoObjectType == RenritoObjectType.Lock)
                {
                    Lock lockObject = await GetLockByObjectId(mapping.RenritoObjectId);
                    if (lockObject != null)
                    {
                        keysafeLocks.Add(lockObject);
                    }
                }
            }

            return keysafeLocks;
        }

        /// <summary>
        /// Same as GetLocksByLocationId, for medicine cabinet holders.
        /// </summary>
        internal async Task<LockCollection> GetLocksByMedicineCabinetId(string medicineCabinetId)
        {
            LockCollection medicineCabinetLocks = new LockCollection();

            RenritoObjectRenritoObjectHolderMappingCollection mappings = await Storage.GetRenritoObjectRenritoObjectHolderMappingsByRenritoObjectHolder(medicineCabinetId, RenritoObjectHolderType.MedicineCabinet);

            foreach (RenritoObjectRenritoObjectHolderMapping mapping in mappings)
            {
                if (mapping.RenritoObjectType == RenritoObjectType.Lock)
                {
                    Lock lockObject = await GetLockByObjectId(mapping.RenritoObjectId);
                    if (lockObject != null)
                    {
                        medicineCabinetLocks.Add(lockObject);
                    }
                }
            }

            return medicineCabinetLocks;
        }

        /// <summary>
        /// Returns the locations that hold a lock, or an empty collection when the lock fails the
        /// restriction check.
        /// </summary>
        internal async Task<LocationCollection> GetLocationByLockId(string lockId)
        {
            LocationCollection locations = new LocationCollection();

            if (!await ValidateLockRestrictionForLock(lockId))
            {
                return locations;
            }

            RenritoObjectRenritoObjectHolderMappingCollection mappings = await Storage.GetRenritoObjectRenritoObjectHolderMappingsByRenritoObject(lockId, RenritoObjectType.Lock);
            foreach (RenritoObjectRenritoObjectHolderMapping mapping in mappings)
            {
                if (mapping.RenritoObjectHolderType == RenritoObjectHolderType.Location)
                {
                    Location location = await GetLocationByObjectId(mapping.RenritoObjectHolderId);
                    if (location != null)
                    {
                        locations.Add(location);
                    }
                }
            }

            return locations;
        }

        /// <summary>
        /// Diffs the group's mappings for one object type only. For example, with type Lock, stored
        /// locks {L1,L2} and requested {L2,L3}, L1 is removed and L3 added, and mappings of other
        /// types are never touched.
        /// </summary>
        internal async Task UpdateRenritoObjectRelationsToGroup(string groupId, List<string> renritoObjectIds, RenritoObjectType type)
        {
            GroupRenritoObjectMappingCollection existingGroupRelations = await Storage.GetGroupRenritoObjectMappingsByGroup(groupId);
            List<string> currentRenritoObjectIds = new List<string>();
            List<GroupRenritoObjectMapping> removedGroupMappings = new List<GroupRenritoObjectMapping>();
            foreach (GroupRenritoObjectMapping existingMapping in existingGroupRelations)
            {
                // The filter on type keeps mappings of other object types out of both the removal
                // list and the kept-id list.
                if (existingMapping.RenritoObjectType == type)
                {
                    if (!renritoObjectIds.Contains(existingMapping.RenritoObjectId))
                    {
                        removedGroupMappings.Add(existingMapping);
                    }
                    else
                    {
                        currentRenritoObjectIds.Add(existingMapping.RenritoObjectId);
                    }
                }
                
            }
            await Storage.RemoveGroupRenritoObjectMappings(removedGroupMappings);

            List<GroupRenritoObjectMapping> addedMappings = new List<GroupRenritoObjectMapping>();
            foreach (string renritoObjectId in renritoObjectIds)
            {
                // An id already mapped under a different type is not in currentRenritoObjectIds,
                // so it gets a new mapping for this type.
                if (!currentRenritoObjectIds.Contains(renritoObjectId))
                {
                    addedMappings.Add(new GroupRenritoObjectMapping()
                    {
                        RenritoObjectId = renritoObjectId,
                        RenritoObjectType = type,
                        GroupId = groupId
                    });
                }
            }

            await Storage.StoreGroupRenritoObjectMappings(addedMappings);
        }

        /// <summary>
        /// Returns the per-client device count rows. When the inherited check reports that not all
        /// clients are allowed, only rows for the permitted client ids are kept.
        /// </summary>
        public async Task<List<ClientsAmountOfDevicesView>> GetClientsAmountOfDevicesView()
        {
            List<ClientsAmountOfDevicesView> clientsAmountOfDevices = await Storage.GetClientsAmountOfDevicesView();

            // all is true when every client id passed the check. Then filteredClientIds is not
            // consulted and the list is returned whole.
            var (all, filteredClientIds) = await ValidateResourceRestrictionForClients(clientsAmountOfDevices.Select(mapping => mapping.ClientId));
            if (!all)
            {
                List<ClientsAmountOfDevicesView> filteredClientsAmountOfDevices = clientsAmountOfDevices
                    .Where(mapping => filteredClientIds.Contains(mapping.ClientId))
                    .ToList();
                // The filtered rows replace the contents of the same list object, so the returned
                // list is the instance storage produced.
                clientsAmountOfDevices.Clear();
                clientsAmountOfDevices.AddRange(filteredClientsAmountOfDevices);
            }

            return clientsAmountOfDevices;
        }

        #region Resource restrictions

        /// <summary>
        /// Passes a null lock through as null. Otherwise it returns the lock itself when allowed
        /// and null when denied.
        /// </summary>
        private async Task<Lock> ValidateLockRestrictionForLock(Lock lockToValidate)
        {
            if (lockToValidate == null)
            {
                return null;
            }
            
            var valid = await ValidateLockRestrictionForLock(lockToValidate.ObjectId);
            if (valid)
            {
                return lockToValidate;
            }
            
            return null;
        }

        /// <summary>
        /// Decides whether the current user may see a lock. Locksmiths see every lock, and a lock
        /// with no restriction rows is open to all.
        /// </summary>
        private async Task<bool> ValidateLockRestrictionForLock(string lockId)
        {
            // An empty or null id is denied without touching the authorization, so this path never
            // throws for it.
            if (string.IsNullOrEmpty(lockId))
            {
                return false;
            }

            // A missing authorization throws rather than denying, so callers get an
            // UnauthorizedAccessException instead of an empty result.
            if (digitalKeyAuthorization == null)
            {
                throw new UnauthorizedAccessException("No DigitalKey authorization available, unable to verify access.");
            }
            
            // The locksmith permission skips the restriction table entirely.
            if (digitalKeyAuthorization.Permissions.IsLocksmithEnabled)
            {
                return true;
            }
            
            var lockRestrictions = await Storage.GetLockRestrictionsByLockId(lockId);
            // Denies when the lock has restriction rows and none of the current organisation's
            // rows grants a permission the user holds. For example, with rows only for
            // organisation Y, a user in X is denied. Because && short-circuits, Guid.Parse runs
            // only when the matching permission flag is set, and it throws FormatException for a
            // malformed PermissionGuid.
            if (lockRestrictions != null && lockRestrictions.Any() && !lockRestrictions.Where(lr => lr.OrganizationId == digitalKeyAuthorization.CurrentOrganizationId).Any(lr =>
                (digitalKeyAuthorization.Permissions.AllowOpenRestrictedLockAndKeysafe && DigitalKeyPermissionType.OpenRestrictedLockAndKeysafe.Id.Equals(Guid.Parse(lr.PermissionGuid))) || 
                (digitalKeyAuthorization.Permissions.AllowOpenMedicineCabinet && digitalKeyAuthorization.Permissions.AllowOpenRestrictedMedicineCabinet && DigitalKeyPermissionType.OpenRestrictedMedicineCabinet.Id.Equals(Guid.Parse(lr.PermissionGuid)))))
            {
                return false;
            }

            // Reached when there are no restriction rows, or when at least one row of the user's
            // organisation grants a permission the user holds.
            return true;
        }

        #endregion
    }
}
