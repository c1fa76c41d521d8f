/*
 * Gives the digital key feature typed access to its SQLite cache. The cache holds locks, lock keys
 * and access items, schedules, locations, key safes, medicine cabinets, Bluetooth tags, key,
 * parameter and firmware files, group and client mapping tables, and many kinds of lock reports.
 * Nearly every method logs under one debug tag and then makes one call on the inherited storage
 * object. Each call names an SQLite row class and a model class, and that pair picks the table and
 * the conversion. Single writes return a completed true; most single removals turn the removed
 * object into a boolean, and bulk removals return a count. Two wipe methods and a few per-table
 * clears reset state, Initialize only reconciles a version preference, one raw SQL query builds a
 * per-client device count view, and the unsynchronized report getters go through a helper in the
 * base class.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;
using System.Threading.Tasks;

using SharedCore;
using SharedCore.Device;
using SharedCore.Logging;

using DalviDex.AssistedLiving.DigitalKey.Model;
using DalviDex.AssistedLiving.DigitalKey.Model.Reports;
using DalviDex.AssistedLiving.DigitalKey.Storage.Model.SQLite;
using DalviDex.AssistedLiving.DigitalKey.Storage.Model.SQLite.Reports;
using DalviDex.AssistedLiving.DigitalKey.Storage.Model.SQLite.Views;
using DalviDex.AssistedLiving.DigitalKey.Model.Views;

using DalviDex.AssistedLiving.Model;
using DalviDex.AssistedLiving.Model.Reports;

using SharedCore.Storage.BaseSQLite;

namespace DalviDex.AssistedLiving.DigitalKey.Storage
{
    /// <summary>
    /// The storage field used by every method is inherited rather than declared here, and the
    /// constructor passes its IBaseSQLiteStorage argument on to the base class, so all queries go
    /// through whatever object the base keeps.
    /// </summary>
    public class SQLiteStorage : DalviDex.AssistedLiving.Storage.SQLiteStorage
    {
        /// <summary>
        /// First argument to the Logger calls in this class, so their lines can be filtered
        /// together.
        /// </summary>
        private const string DEBUG_TAG = "SQLiteStorage";

        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="baseSQLiteStorage"></param>
        public SQLiteStorage(IBaseSQLiteStorage baseSQLiteStorage) : base(baseSQLiteStorage)
        {
            // The base constructor has already run when this body executes, so the inherited
            // storage field can be read here; the log line records what that object reports for
            // IsEncrypted.
            Logger.Debug(DEBUG_TAG, "Creating DigitalKey storage. UseEncryption=" + storage.IsEncrypted);
        }


        #region Init
        /// <summary>
        /// Updates the stored storage version when it differs from the version of the current code base.
        /// </summary>
        /// <returns></returns>
        internal Task<bool> Initialize()
        {
            // Reads the StorageVersion key from the TellaRenStorage preference group, with an
            // empty string as the fallback value.
            var storedVersion = SharedEssentials.GetPreferences.Get("StorageVersion", string.Empty, "TellaRenStorage");
            if (!string.IsNullOrEmpty(storedVersion) && storedVersion != "1.23.0.1")
            {
                Logger.Info(DEBUG_TAG, "Fetched DB version (" + storedVersion + ") is different from this build's DB version (1.23.0.1)");

                // Overwrites the stored value with the build constant, so the next Initialize call
                // finds the two equal and does not log again.
                SharedEssentials.GetPreferences.Set("StorageVersion", "1.23.0.1", "TellaRenStorage");
            }
            // No awaitable work happens, so the method returns an already completed task that
            // always carries true.
            return Task.FromResult(true);
        }
        #endregion Init

        #region Cleanup
        /// <summary>
        /// Empties the entity and mapping tables first, then the report tables, one ClearTable at a
        /// time. Each call is awaited before the next starts, so if one throws, the tables after it
        /// keep their rows and true is never returned. The two lock access schedule tables are not
        /// in this list, and neither is the Client table read through the base class; the schedules
        /// have their own Remove methods.
        /// </summary>
        internal async Task<bool> ClearDatabase()
        {
            // Access items come first here, whereas ClearCacheData clears them after the firmware
            // tables; the order differs between the two methods but the set of non-report tables
            // is the same.
            await storage.ClearTable<SQLiteAccessItem, AccessItem>();
            await storage.ClearTable<SQLiteRenritoObjectRenritoObjectHolderMapping, RenritoObjectRenritoObjectHolderMapping>();
            await storage.ClearTable<SQLiteGroupRenritoObjectMapping, GroupRenritoObjectMapping>();
            await storage.ClearTable<SQLiteClientLocationMapping, ClientLocationMapping>();
            await storage.ClearTable<SQLiteClientKeySafeMapping, ClientKeySafeMapping>();
            await storage.ClearTable<SQLiteClientMedicineCabinetMapping, ClientMedicineCabinetMapping>();
            await storage.ClearTable<SQLiteGroupLocationMapping, GroupLocationMapping>();
            await storage.ClearTable<SQLiteGroupKeySafeMapping, GroupKeySafeMapping>();
            await storage.ClearTable<SQLiteGroupMedicineCabinetMapping, GroupMedicineCabinetMapping>();
            await storage.ClearTable<SQLiteOfflinePassthru, OfflinePassthru>();
            await storage.ClearTable<SQLiteKeyFile, KeyFile>();
            await storage.ClearTable<SQLiteKeySafe, KeySafe>();
            await storage.ClearTable<SQLiteMedicineCabinet, MedicineCabinet>();
            await storage.ClearTable<SQLiteBluetoothTag, BluetoothTag>();
            await storage.ClearTable<SQLiteLocation, Location>();
            await storage.ClearTable<SQLiteLock, Lock>();
            await storage.ClearTable<SQLiteLockKey, LockKey>();
            await storage.ClearTable<SQLiteLockBlacklist, LockBlacklist>();
            await storage.ClearTable<SQLiteLockRestriction, LockRestriction>();
            await storage.ClearTable<SQLiteParameterFile, ParameterFile>();
            await storage.ClearTable<SQLiteLockParameter, LockParameter>();
            await storage.ClearTable<SQLiteFirmwareFile, FirmwareFile>();
            // The firmware content table is cleared as well as the firmware file table, so a full
            // wipe leaves no content behind for a file whose record is gone.
            await storage.ClearTable<SQLiteFirmwareFileContent, FirmwareFile>();

            // Reports
            await storage.ClearTable<SQLiteLockReportClient, LockReportClient>();
            // LockReportClient rows were cleared on the line before, ahead of the per-type report
            // tables; everything from here down is left alone by ClearCacheData.
            await storage.ClearTable<SQLiteArrivedLockReport, ArrivedLockReport>();
            await storage.ClearTable<SQLiteBatteryChangeLockReport, BatteryChangeLockReport>();
            await storage.ClearTable<SQLiteBatteryStatusLockReport, BatteryStatusLockReport>();
            await storage.ClearTable<SQLiteCommunicationFailedLockReport, CommunicationFailedLockReport>();
            await storage.ClearTable<SQLiteLockBlacklistInstalledVersionLockReport, LockBlacklistInstalledVersionLockReport>();
            await storage.ClearTable<SQLiteKeyFileVersionLockReport, KeyFileVersionLockReport>();
            await storage.ClearTable<SQLiteLockedLockReport, LockedLockReport>();
            await storage.ClearTable<SQLitePassthruUsedLockReport, PassthruUsedLockReport>();
            await storage.ClearTable<SQLiteOfflinePassthruUsedLockReport, OfflinePassthruUsedLockReport>();
            await storage.ClearTable<SQLiteSoftwareVersionLockReport, SoftwareVersionLockReport>();
            await storage.ClearTable<SQLiteUnlockedLockReport, UnlockedLockReport>();
            await storage.ClearTable<SQLiteUploadLogFileLockReport, UploadLogFileLockReport>();
            await storage.ClearTable<SQLiteUploadCountersLockReport, UploadCountersLockReport>();
            await storage.ClearTable<SQLiteUploadLockDataLockReport, UploadLockDataLockReport>();
            await storage.ClearTable<SQLiteUploadParametersLockReport, UploadParametersLockReport>();
            await storage.ClearTable<SQLiteUploadSeedsLockReport, UploadSeedsLockReport>();
            await storage.ClearTable<SQLiteWentLockReport, WentLockReport>();
            await storage.ClearTable<SQLiteIsBatteryPoweredLockReport, IsBatteryPoweredLockReport>();
            await storage.ClearTable<SQLiteTemperatureValueLockReport, TemperatureValueLockReport>();
            // The report tables from here to the end match the later report regions one for one; a
            // new report type needs a ClearTable line here to be wiped with the rest.
            await storage.ClearTable<SQLiteRequiresLiftedDoorHandleBeforeLockingLockReport, RequiresLiftedDoorHandleBeforeLockingLockReport>();
            await storage.ClearTable<SQLiteSluggishDoorLockReport, SluggishDoorLockReport>();
            await storage.ClearTable<SQLiteLatchboltLockReport, LatchboltLockReport>();
            await storage.ClearTable<SQLiteSoftwareUpdateStartedLockReport, SoftwareUpdateStartedLockReport>();
            await storage.ClearTable<SQLiteSoftwareUpdateEndedLockReport, SoftwareUpdateEndedLockReport>();
            await storage.ClearTable<SQLiteSoftwareUpdateAbortedLockReport, SoftwareUpdateAbortedLockReport>();
            await storage.ClearTable<SQLiteB3FotaFirmwareAppliedLockReport, B3FotaFirmwareAppliedLockReport>();
            await storage.ClearTable<SQLiteB3FotaSessionEndedLockReport, B3FotaSessionEndedLockReport>();
            await storage.ClearTable<SQLiteB3FotaSupportedLockReport, B3FotaSupportedLockReport>();
            await storage.ClearTable<SQLiteBootloaderVersionLockReport, BootloaderVersionLockReport>();
            await storage.ClearTable<SQLiteMeasuringEnergyCostSupportedLockReport, MeasuringEnergyCostSupportedLockReport>();
            await storage.ClearTable<SQLiteBatteryResistorSupportedLockReport, BatteryResistorSupportedLockReport>();
            await storage.ClearTable<SQLiteFirmwareTransferLockReport, FirmwareTransferLockReport>();
            await storage.ClearTable<SQLiteHardwareVersionLockReport, HardwareVersionLockReport>();

            // Reached only when every ClearTable above finished without throwing.
            return true;
        }
        #endregion Cleanup

        #region Cache
        /// <summary>
        /// Clears the same entity and mapping tables as the first part of ClearDatabase, in a
        /// different order. It leaves LockReportClient and every report table intact, so stored
        /// reports survive a cache reset. Schedules are not cleared here either. The calls run one
        /// after another, so a failure part way through stops the sequence, with the earlier tables
        /// already empty and the later ones untouched.
        /// </summary>
        internal async Task<bool> ClearCacheData()
        {
            await storage.ClearTable<SQLiteRenritoObjectRenritoObjectHolderMapping, RenritoObjectRenritoObjectHolderMapping>();
            await storage.ClearTable<SQLiteGroupRenritoObjectMapping, GroupRenritoObjectMapping>();
            await storage.ClearTable<SQLiteClientLocationMapping, ClientLocationMapping>();
            await storage.ClearTable<SQLiteClientKeySafeMapping, ClientKeySafeMapping>();
            await storage.ClearTable<SQLiteClientMedicineCabinetMapping, ClientMedicineCabinetMapping>();
            await storage.ClearTable<SQLiteGroupLocationMapping, GroupLocationMapping>();
            await storage.ClearTable<SQLiteGroupKeySafeMapping, GroupKeySafeMapping>();
            await storage.ClearTable<SQLiteGroupMedicineCabinetMapping, GroupMedicineCabinetMapping>();
            // Key safes and medicine cabinets are cleared after their group and client mapping
            // tables, which were emptied on the lines above.
            await storage.ClearTable<SQLiteKeySafe, KeySafe>();
            await storage.ClearTable<SQLiteMedicineCabinet, MedicineCabinet>();
            await storage.ClearTable<SQLiteBluetoothTag, BluetoothTag>();
            await storage.ClearTable<SQLiteLocation, Location>();
            await storage.ClearTable<SQLiteLock, Lock>();
            await storage.ClearTable<SQLiteLockRestriction, LockRestriction>();
            await storage.ClearTable<SQLiteParameterFile, ParameterFile>();
            await storage.ClearTable<SQLiteLockParameter, LockParameter>();
            await storage.ClearTable<SQLiteFirmwareFile, FirmwareFile>();
            await storage.ClearTable<SQLiteFirmwareFileContent, FirmwareFile>();
            await storage.ClearTable<SQLiteAccessItem, AccessItem>();
            await storage.ClearTable<SQLiteLockBlacklist, LockBlacklist>();
            await storage.ClearTable<SQLiteLockKey, LockKey>();
            await storage.ClearTable<SQLiteKeyFile, KeyFile>();
            await storage.ClearTable<SQLiteOfflinePassthru, OfflinePassthru>();

            // True only after all the awaited clears completed.
            return true;
        }
        #endregion Cache

        #region Client

        /// <summary>
        /// Forwards to the base class lookup without adding logging, so callers working with this
        /// type reach the client query through it.
        /// </summary>
        internal Task<DalviDex.AssistedLiving.Model.Client> GetClientByObjectId(string id)
        {
            return base.GetClientByObjectId(id);
        }
        #endregion Client

        #region LockAccessSchedule

        /// <summary>
        /// Adding a full lockAccessSchedule list 
        /// </summary>
        /// <param name="lockAccessSchedules">list</param>
        /// <returns>true when complete</returns>
        internal async Task<bool> StoreLockAccessSchedules(LockAccessScheduleCollection lockAccessSchedules)
        {
            // Count is read before the insert, so a null collection fails here with a
            // NullReferenceException before storage is called.
            Logger.Debug(DEBUG_TAG, $"Storing lockAccessSchedules (count: {lockAccessSchedules.Count})");
            // Inserted in bulk with no ClearTable of its own. Neither ClearDatabase nor
            // ClearCacheData empties this table, so any clearing before a reload has to come from
            // RemoveAllLockAccessSchedules.
            await storage.BulkInsertObjects<SQLiteLockAccessSchedule, LockAccessSchedule>(lockAccessSchedules);
            return true;
        }

        /// <summary>
        /// Returns a list of all LockAccessSchedules  in cache for a fiven organizationId
        /// </summary>
        /// <param name="organizationId">organizationId to find the schedules for</param>
        /// <returns></returns>
        internal Task<LockAccessScheduleCollection> GetLockAccessesSchedulesByOrganizationId(string organizationId)
        {
            // Exact string equality on OrganizationId; the collection type passed as the third
            // argument is what FindAndExtractObjects builds from the matching rows.
            return storage.FindAndExtractObjects<SQLiteLockAccessSchedule, LockAccessSchedule, LockAccessScheduleCollection>(schedule => schedule.OrganizationId == organizationId);
        }

        #endregion

        #region LockAccessScheduleItem

        /// <summary>
        /// Adding a full scheduleItem list 
        /// </summary>
        /// <param name="lockAccessScheduleItems">list</param>
        /// <returns>true when complete</returns>
        internal async Task<bool> StoreLockAccessScheduleItems(LockAccessScheduleItemCollection lockAccessScheduleItems)
        {
            // As with the schedules, a null collection throws on Count before anything is written.
            Logger.Debug(DEBUG_TAG, $"Storing lockAccessScheduleItems (count: {lockAccessScheduleItems.Count})");
            // Items go to their own table, separate from the schedules, so a full reload needs
            // both Store calls, each after its matching Remove method.
            await storage.BulkInsertObjects<SQLiteLockAccessScheduleItem, LockAccessScheduleItem>(lockAccessScheduleItems);
            return true;
        }

        /// <summary>
        /// Returns a list of all LockAccessScheduleItems  in cache for a fiven scheduleId
        /// </summary>
        /// <param name="scheduleId">scheduleId to find schedule items for</param>
        /// <returns></returns>
        internal Task<LockAccessScheduleItemCollection> GetLockAccessScheduleItemsByScheduleId(string scheduleId)
        {
            // Items are linked to their schedule only through ScheduleId, so getting a schedule
            // with its items takes two queries: this one and
            // GetLockAccessesSchedulesByOrganizationId.
            return storage.FindAndExtractObjects<SQLiteLockAccessScheduleItem, LockAccessScheduleItem, LockAccessScheduleItemCollection>(scheduleItem => scheduleItem.ScheduleId == scheduleId);
        }

        /// <summary>
        /// Removes all schedules in cache
        /// </summary>
        /// <returns></returns>
        internal Task RemoveAllLockAccessSchedules()
        {
            // The only method in this class that empties the schedule table.
            return storage.ClearTable<SQLiteLockAccessSchedule, LockAccessSchedule>();
        }

        /// <summary>
        /// Removes all scheduleItems in cache
        /// </summary>
        /// <returns></returns>
        internal Task RemoveAllLockAccessScheduleItems()
        {
            // The only method in this class that empties the schedule item table; clearing the
            // schedules does not cascade to their items.
            return storage.ClearTable<SQLiteLockAccessScheduleItem, LockAccessScheduleItem>();
        }
        #endregion

        #region BluetoothTag
        /// <summary>
        /// Adding a full BluetoothTag list 
        /// </summary>
        /// <param name="bluetoothTags">list of bluetooth tags</param>
        /// <returns>true when complete</returns>
        internal async Task<bool> StoreBluetoothTags(BluetoothTagCollection bluetoothTags)
        {
            // A null collection throws on Count before the insert.
            Logger.Debug(DEBUG_TAG, $"Storing BluetoothTags (count: {bluetoothTags.Count})");
            // Bulk insert with no match predicate; ClearDatabase and ClearCacheData both clear
            // this table, so a cache reset drops the tags.
            await storage.BulkInsertObjects<SQLiteBluetoothTag, BluetoothTag>(bluetoothTags);
            return true;
        }

        /// <summary>
        /// Returns a bluetoothtag with a specific clientid from cache
        /// </summary>
        /// <param name="clientId"> beneficiaryid </param>
        /// <returns>The bluetooth tag of the client</returns>
        internal Task<BluetoothTag> GetBluetoothTagForClient(string clientId)
        {
            // String concatenation renders a null clientId as an empty string, so the log line
            // itself cannot fail.
            Logger.Debug(DEBUG_TAG, "Getting BluetoothTag for Client " + clientId);
            // Returns a single tag. The device count view counts distinct serial numbers per
            // client, so several rows may share a ClientId; if they do, which one comes back is up
            // to FindAndExtractObject.
            return storage.FindAndExtractObject<SQLiteBluetoothTag, BluetoothTag>(map => map.ClientId == clientId);
        }

        internal Task<BluetoothTag> GetBluetoothTagByObjectId(string id)
        {
            Logger.Debug(DEBUG_TAG, "Getting BluetoothTag by objectId " + id);
            // Selects on ObjectId through a predicate, where getters such as GetLockByObjectId
            // pass the id straight to the id overload.
            return storage.FindAndExtractObject<SQLiteBluetoothTag, BluetoothTag>(map => map.ObjectId == id);
        }

        internal Task<BluetoothTag> GetBluetoothTagByDeviceAddress(string deviceAddress)
        {
            Logger.Debug(DEBUG_TAG, "Getting BluetoothTag by Device address " + deviceAddress);
            // Exact equality on DeviceAddress, so the address has to be given in the same form in
            // which it was stored.
            return storage.FindAndExtractObject<SQLiteBluetoothTag, BluetoothTag>(map => map.DeviceAddress == deviceAddress);
        }

        internal Task<BluetoothTag> GetBluetoothTagBySerialnumber(string serialnumber)
        {
            Logger.Debug(DEBUG_TAG, "Getting BluetoothTag by serialnumber " + serialnumber);
            // Exact equality on SerialNumber; the view query counts tags per client by this same
            // column.
            return storage.FindAndExtractObject<SQLiteBluetoothTag, BluetoothTag>(map => map.SerialNumber == serialnumber);
        }

        #endregion BluetoothTag

        #region AccessItem
        /// <summary>
        /// Returns a list of accessItems accociated with a given lockKey from cache
        /// </summary>
        /// <param name="lockKeyId"> lockkey id </param>
        /// <returns>A collection of access items</returns>
        internal Task<AccessItemCollection> GetAccessItemsForLockKeyId(string lockKeyId)
        {
            // Filters on LockKeyId only; AccessItemIndex plays no part in the selection, so any
            // ordering comes from storage.
            return storage.FindAndExtractObjects<SQLiteAccessItem, AccessItem, AccessItemCollection>(u => u.LockKeyId == lockKeyId);
        }

        /// <summary>
        /// Adding an access item to cache
        /// </summary>
        /// <param name="accessItemObject">The access item to add to cache</param>
        /// <returns>True when complete</returns>
        internal async Task<bool> StoreAccessItem(AccessItem accessItemObject)
        {
            // Concatenation turns a null item into an empty string, so this line does not throw,
            // but the predicate below reads accessItemObject's properties.
            Logger.Debug(DEBUG_TAG, "Storing access item " + accessItemObject);

            // Rows are matched on the pair LockKeyId and AccessItemIndex, not on an object id.
            // Storing key K1 with index 3 twice aims at the same row; K1 with index 4 is a
            // different row.
            await storage.InsertOrUpdateObject<SQLiteAccessItem, AccessItem>(accessItemObject, u => u.LockKeyId == accessItemObject.LockKeyId && u.AccessItemIndex == accessItemObject.AccessItemIndex);
            return true;
        }

        /// <summary>
        /// Adding a full list of access items 
        /// </summary>
        /// <param name="accessItemObjects">list of access items to add to cache</param>
        /// <returns>True when complete</returns>
        internal async Task<bool> StoreAccessItems(List<AccessItem> accessItemObjects)
        {
            // Count is read for the log, so a null list throws before the insert.
            Logger.Debug(DEBUG_TAG, "Storing access items (count: " + accessItemObjects.Count + ")");
            // Unlike StoreAccessItem, no key and index predicate is given here, so items are not
            // paired with existing rows by that pair.
            await storage.BulkInsertObjects<SQLiteAccessItem, AccessItem>(accessItemObjects);
            return true;
        }

        /// <summary>
        /// Removes all access items for a key id
        /// </summary>
        /// <param name="lockKeyId">key to remove items for</param>
        /// <returns>Items removed count</returns>
        internal async Task<int> RemoveAllAccessItemsForLockKeyId(string lockKeyId)
        {
            // Concatenation tolerates a null lockKeyId in the log; the predicate then compares
            // LockKeyId against null.
            Logger.Debug(DEBUG_TAG, "Removing all access items for key " + lockKeyId);
            // One call removes every item of the key; reading Count on the returned collection
            // gives, for example, 5 when key K1 had five items.
            var result = await storage.FindAndRemoveObjects<SQLiteAccessItem, AccessItem>(ai => ai.LockKeyId == lockKeyId);
            return result.Count;
        }

        /// <summary>
        /// Removes all access items 
        /// </summary>
        internal Task RemoveAllAccessItems()
        {
            // Clears only the access item table; the lock keys stay, which RemoveAllLockKeys
            // handles separately.
            return storage.ClearTable<SQLiteAccessItem, AccessItem>();
        }
        #endregion AccessItem

        #region LockKey
        /// <summary>
        /// Returns all lock keys from cache
        /// </summary>
        /// <returns>All lock keys</returns>
        internal Task<LockKeyCollection> GetAllLockKeys()
        {
            // No predicate, so every stored key is returned in the collection type given as the
            // third argument.
            return storage.FindAndExtractObjects<SQLiteLockKey, LockKey, LockKeyCollection>();
        }

        /// <summary>
        /// Adding a full list of LockKeyObjects 
        /// </summary>
        /// <param name="lockKeyObjects">list of lock keys to add to cache</param>
        /// <returns>true when complete</returns>
        internal async Task<bool> StoreLockKeys(List<LockKey> lockKeyObjects)
        {
            // A null list throws on Count before the insert.
            Logger.Debug(DEBUG_TAG, $"Storing lock keys (count: {lockKeyObjects.Count})");
            // Inserted in bulk with no predicate and no clear first; RemoveAllLockKeys empties the
            // table when a full replacement is wanted.
            await storage.BulkInsertObjects<SQLiteLockKey, LockKey>(lockKeyObjects);
            return true;
        }

        /// <summary>
        /// Adding a lock key to cache
        /// </summary>
        /// <param name="lockKeyObject">The lock key to add to cache</param>
        /// <returns>true when complete</returns>
        internal async Task<bool> StoreLockKey(LockKey lockKeyObject)
        {
            // Logs the key through its string conversion; a null key gives an empty string instead
            // of throwing.
            Logger.Debug(DEBUG_TAG, "Storing lock key " + lockKeyObject);
            // No match predicate is given, so which existing row gets updated depends on
            // InsertOrUpdateObject's default matching, not on LockId.
            await storage.InsertOrUpdateObject<SQLiteLockKey, LockKey>(lockKeyObject);
            return true;
        }

        internal async Task<bool> RemoveLockKeyByObjectId(string id)
        {
            Logger.Debug(DEBUG_TAG, "Removing lock key for id " + id);
            // Uses the object id overload; the removed key is discarded, and only whether the call
            // returned something becomes the boolean.
            var locks = await storage.FindAndRemoveObject<SQLiteLockKey, LockKey>(id);
            return locks != null;
        }

        /// <summary>
        /// Returns keys for the specified lock
        /// </summary>
        /// <param name="id">lock object id </param>
        /// <returns>The keys for the specified lock</returns>
        internal Task<LockKeyCollection> GetLockKeysForLockId(string id)
        {
            // All keys whose LockId equals the given lock object id; access items for those keys
            // are fetched separately with GetAccessItemsForLockKeyId.
            return storage.FindAndExtractObjects<SQLiteLockKey, LockKey, LockKeyCollection>(u => u.LockId == id);
        }

        /// <summary>
        /// Removes all the objects related to a given type
        /// </summary>
        internal Task RemoveAllLockKeys()
        {
            // Empties only the lock key table; the access items that point at those keys through
            // LockKeyId are left in place.
            return storage.ClearTable<SQLiteLockKey, LockKey>();
        }
        #endregion LockKey

        #region Locations
        /// <summary>
        /// Returns an location with a specific id from cache
        /// </summary>
        /// <param name="id"> lft location object id </param>
        /// <returns>A location with the given id</returns>
        internal Task<Location> GetLocationByObjectId(string id)
        {
            // A null id is logged as empty text; the lookup below still receives null.
            Logger.Debug(DEBUG_TAG, "Getting location for id " + id);
            // Uses the object id overload of FindAndExtractObject.
            return storage.FindAndExtractObject<SQLiteLocation, Location>(id);
        }

        /// <summary>
        /// Returns all Locations
        /// </summary>
        /// <returns>A all Locations </returns>
        internal Task<LocationCollection> GetAllLocations()
        {
            // Unfiltered read of the whole location table.
            return storage.FindAndExtractObjects<SQLiteLocation, Location, LocationCollection>();
        }

        /// <summary>
        /// Returns the Locations whose full name contains the filter
        /// </summary>
        /// <returns>The matching Locations </returns>
        internal Task<LocationCollection> GetLocationsForFilter(string filter)
        {
            // Calling ToLower on a null filter throws a NullReferenceException before any query
            // runs.
            filter = filter.ToLower();
            // Both sides are lowercased, so filter "Ward" becomes "ward" and matches a Fullname of
            // "North Ward A". Under .NET string rules an empty filter is contained in every name.
            // The explicit == true compares the Contains result with true, which is the same as
            // the result itself.
            return storage.FindAndExtractObjects<SQLiteLocation, Location, LocationCollection>(c => c.Fullname.ToLower().Contains(filter) == true);
        }

        /// <summary>
        /// Stores a single location without replacing all content in the cache
        /// </summary>
        /// <param name="locationObject"></param>
        /// <returns></returns>
        internal async Task<bool> StoreLocation(Location locationObject)
        {
            Logger.Debug(DEBUG_TAG, "Storing location " + locationObject);
            // No predicate, so the default matching of InsertOrUpdateObject decides whether this
            // updates an existing location.
            await storage.InsertOrUpdateObject<SQLiteLocation, Location>(locationObject);
            return true;
        }

        /// <summary>
        /// Removes all date in the cach for the given type and adds the new freshined data
        /// </summary>
        /// <param name="locations">locations to store.</param>
        internal async Task<bool> StoreLocations(List<Location> locations)
        {
            // A null list throws on Count here.
            Logger.Debug(DEBUG_TAG, "Storing locations (count: " + locations.Count + ")");
            // This method makes no ClearTable call of its own before the bulk insert, unlike
            // StoreLockRestrictions, which clears first.
            await storage.BulkInsertObjects<SQLiteLocation, Location>(locations);
            return true;
        }

        #endregion Locations

        #region KeyFiles

        /// <summary>
        /// Returns an keyfile with a specific id from cache
        /// </summary>
        /// <param name="id"> lft keyfile object object id </param>
        /// <returns>A keyfile with the given id</returns>
        internal Task<KeyFile> GetKeyFileByObjectId(string id)
        {
            Logger.Debug(DEBUG_TAG, "Getting keyfile for id " + id);
            // Uses the object id overload to find one key file.
            return storage.FindAndExtractObject<SQLiteKeyFile, KeyFile>(id);
        }

        /// <summary>
        /// Stores a single KeyFileObject without replacing all content in the cache
        /// </summary>
        /// <param name="KeyFileObject"></param>
        /// <returns></returns>
        internal async Task<bool> StoreKeyFile(KeyFile KeyFileObject)
        {
            Logger.Debug(DEBUG_TAG, "Storing keyfile " + KeyFileObject);
            // Single upsert through the default matching.
            await storage.InsertOrUpdateObject<SQLiteKeyFile, KeyFile>(KeyFileObject);
            return true;
        }

        /// <summary>
        /// Removes all date in the cach for the given type and adds the new freshined data
        /// </summary>
        /// <param name="Objects">KeyFiles to store.</param>
        internal async Task<bool> StoreKeyFiles(List<KeyFile> Objects)
        {
            Logger.Debug(DEBUG_TAG, "Storing keyfiles (count: " + Objects.Count + ")");
            // Bulk insert only; no ClearTable call in this method.
            await storage.BulkInsertObjects<SQLiteKeyFile, KeyFile>(Objects);
            return true;
        }

        internal async Task<bool> RemoveKeyFileByObjectId(string id)
        {
            Logger.Debug(DEBUG_TAG, "Removing keyfile for id " + id);
            // The removed key file is turned into a boolean: false when FindAndRemoveObject
            // returns null.
            var result = await storage.FindAndRemoveObject<SQLiteKeyFile, KeyFile>(id);
            return result != null;
        }

        #endregion KeyFiles

        #region OfflinePassthru

        /// <summary>
        /// Returns an OfflinePassthru with a specific id from cache
        /// </summary>
        /// <param name="id"> lft OfflinePassthru object object id </param>
        /// <returns>A OfflinePassthru with the given id</returns>
        internal Task<OfflinePassthru> GetOfflinePassthruByObjectId(string id)
        {
            Logger.Debug(DEBUG_TAG, "Getting offline passthru for id " + id);
            // Lookup by object id through the id overload.
            return storage.FindAndExtractObject<SQLiteOfflinePassthru, OfflinePassthru>(id);
        }

        /// <summary>
        /// Removes all date in the cach for the given type and adds the new freshined data
        /// </summary>
        /// <param name="Objects">OfflinePassthrus to store.</param>
        internal async Task<bool> StoreOfflinePassthrus(List<OfflinePassthru> Objects)
        {
            // A null list throws on Count before the insert.
            Logger.Debug(DEBUG_TAG, "Storing offline passthrus (count: " + Objects.Count + ")");
            // Bulk insert with no predicate; this class has no single-item store or remove method
            // for offline passthrus, so only the wipe methods clear them.
            await storage.BulkInsertObjects<SQLiteOfflinePassthru, OfflinePassthru>(Objects);
            return true;
        }

        #endregion OfflinePassthru

        #region KeySafes

        /// <summary>
        /// Returns an keysafe with a specific id from cache
        /// </summary>
        /// <param name="id"> lft keysafe object object id </param>
        /// <returns>A keysafe with the given id</returns>
        internal Task<KeySafe> GetKeySafeByObjectId(string id)
        {
            Logger.Debug(DEBUG_TAG, "Getting keysafe for id " + id);
            // Lookup by object id through the id overload.
            return storage.FindAndExtractObject<SQLiteKeySafe, KeySafe>(id);
        }

        /// <summary>
        /// Removes all date in the cach for the given type and adds the new freshined data
        /// </summary>
        /// <param name="keySafes">KeySafes to store.</param>
        internal async Task<bool> StoreKeySafes(List<KeySafe> keySafes)
        {
            Logger.Debug(DEBUG_TAG, "Storing keySafes (count: " + keySafes.Count + ")");
            // Bulk insert with no clear first; client and group links to key safes live in the
            // separate mapping tables handled further down.
            await storage.BulkInsertObjects<SQLiteKeySafe, KeySafe>(keySafes);
            return true;
        }

        #endregion Keysafes

        #region MedicineCabinets

        /// <summary>
        /// Returns an MedicineCabinet with a specific id from cache
        /// </summary>
        /// <param name="id"> lft MedicineCabinet object object id </param>
        /// <returns>A MedicineCabinet with the given id</returns>
        internal Task<MedicineCabinet> GetMedicineCabinetByObjectId(string id)
        {
            Logger.Debug(DEBUG_TAG, "Getting MedicineCabinet for id " + id);
            // Lookup by object id through the id overload.
            return storage.FindAndExtractObject<SQLiteMedicineCabinet, MedicineCabinet>(id);
        }

        /// <summary>
        /// Removes all date in the cach for the given type and adds the new freshined data
        /// </summary>
        /// <param name="medicineCabinets">MedicineCabinets to store.</param>
        internal async Task<bool> StoreMedicineCabinets(List<MedicineCabinet> medicineCabinets)
        {
            Logger.Debug(DEBUG_TAG, "Storing medicineCabinets (count: " + medicineCabinets.Count + ")");
            // Bulk insert with no clear first; cabinet links to groups and clients are stored in
            // separate mapping tables.
            await storage.BulkInsertObjects<SQLiteMedicineCabinet, MedicineCabinet>(medicineCabinets);
            return true;
        }

        #endregion Medicinecabinets

        #region Locks

        /// <summary>
        /// Returns an lock with a specific id from cache
        /// </summary>
        /// <param name="id"> lft lock object object id </param>
        /// <returns>A lock with the given id</returns>
        internal Task<Lock> GetLockByObjectId(string id)
        {
            Logger.Debug(DEBUG_TAG, "Getting lock for id " + id);
            // Lookup by object id through the id overload.
            return storage.FindAndExtractObject<SQLiteLock, Lock>(id);
        }

        internal Task<Lock> GetLockByDeviceAddress(string deviceAddress)
        {
            Logger.Debug(DEBUG_TAG, "Getting lock for deviceAddress " + deviceAddress);
            // Exact equality on DeviceAddress; if several locks share an address, the one returned
            // is up to FindAndExtractObject.
            return storage.FindAndExtractObject<SQLiteLock, Lock>(u => u.DeviceAddress == deviceAddress);
        }

        internal Task<Lock> GetLockBySerialNumber(string serialNumber)
        {
            Logger.Debug(DEBUG_TAG, "Getting lock for serialNumber " + serialNumber);
            // Exact equality on SerialNumber, with the same single-result behaviour as the device
            // address lookup.
            return storage.FindAndExtractObject<SQLiteLock, Lock>(u => u.SerialNumber == serialNumber);
        }

        /// <summary>
        /// Returns all locks
        /// </summary>
        /// <returns>All locks </returns>
        internal Task<LockCollection> GetAllLocks()
        {
            // Unfiltered read of the whole lock table.
            return storage.FindAndExtractObjects<SQLiteLock, Lock, LockCollection>();
        }

        /// <summary>
        /// Returns all disconnected locks
        /// </summary>
        /// <returns>All disconnected locks </returns>
        internal Task<LockCollection> GetAllDisconnectedLocks()
        {
            // Selects locks whose Disconnected flag is true;
            // RemoveAllRenritoObjectHolderRelationsToDisconnectedLock drops mappings for such
            // locks.
            return storage.FindAndExtractObjects<SQLiteLock, Lock, LockCollection>(u => u.Disconnected == true);
        }

        /// <summary>
        /// Returns the locks with the given BatteryStatus or worse
        /// </summary>
        /// <returns>The matching locks </returns>
        internal Task<LockCollection> GetLocksWithBatteryStatus(BatteryStatus batteryStatus)
        {
            // Uses >= on the enum, which compares the underlying values, so the result depends on
            // how BatteryStatus is numbered; locks whose LastKnownBatteryStatus equals the
            // argument are always included.
            return storage.FindAndExtractObjects<SQLiteLock, Lock, LockCollection>(l => l.LastKnownBatteryStatus >= batteryStatus);
        }

        /// <summary>
        /// Stores a single date without replacing all content in the cache
        /// </summary>
        /// <param name="lockObject"></param>
        /// <returns></returns>
        internal async Task<bool> StoreLock(Lock lockObject)
        {
            Logger.Debug(DEBUG_TAG, "Storing lock " + lockObject);
            // Single upsert through the default matching; unlike StoreAccessItem, no match
            // predicate is given.
            await storage.InsertOrUpdateObject<SQLiteLock, Lock>(lockObject);
            return true;
        }

        /// <summary>
        /// Removes all date in the cach for the given type and adds the new freshined data
        /// </summary>
        /// <param name="lockObjects">locks to store.</param>
        internal async Task<bool> StoreLocks(List<Lock> lockObjects)
        {
            Logger.Debug(DEBUG_TAG, "Storing locks (count: " + lockObjects.Count + ")");
            // Bulk insert only; this method clears nothing first.
            await storage.BulkInsertObjects<SQLiteLock, Lock>(lockObjects);
            return true;
        }

        internal async Task<bool> RemoveLockByObjectId(string id)
        {
            Logger.Debug(DEBUG_TAG, "Removing lock for id " + id);
            // The removed lock becomes a boolean; the keys, blacklists and restrictions linked
            // through LockId are not removed here.
            var result = await storage.FindAndRemoveObject<SQLiteLock, Lock>(id);
            return result != null;
        }
        #endregion Locks

        #region Parameter Files

        internal Task<ParameterFile> GetParameterFileByObjectId(string id)
        {
            Logger.Debug(DEBUG_TAG, "Getting parameter file " + id);
            // Lookup by object id through the id overload.
            return storage.FindAndExtractObject<SQLiteParameterFile, ParameterFile>(id);
        }

        internal async Task<bool> StoreParameterFile(ParameterFile Object)
        {
            Logger.Debug(DEBUG_TAG, "Storing parameter file" + Object);
            // Single upsert through the default matching; the parameters belonging to the file are
            // stored separately by StoreLockParameters.
            await storage.InsertOrUpdateObject<SQLiteParameterFile, ParameterFile>(Object);
            return true;
        }

        internal async Task<bool> RemoveParameterFileById(string id)
        {
            Logger.Debug(DEBUG_TAG, "Removing parameter file" + id);
            // The removed object is not checked, so the method below returns true whether or not a
            // record was found; unlike RemoveKeyFileByObjectId, it cannot signal a miss.
            await storage.FindAndRemoveObject<SQLiteParameterFile, ParameterFile>(id);
            return true;
        }

        #endregion Parameter Files

        #region Parameters

        internal Task<LockParameterCollection> GetLockParameters(string parameterFile)
        {
            // Parameters are grouped by FileName, not by a parameter file object id, so the caller
            // passes the file's name string.
            return storage.FindAndExtractObjects<SQLiteLockParameter, LockParameter, LockParameterCollection>(u => u.FileName == parameterFile);
        }

        internal async Task<bool> StoreLockParameters(List<LockParameter> Objects)
        {
            Logger.Debug(DEBUG_TAG, "Storing lock parameters (count: " + Objects.Count + ")");
            // A null list throws on Count; the insert has no predicate and clears nothing.
            await storage.BulkInsertObjects<SQLiteLockParameter, LockParameter>(Objects);
            return true;
        }

        internal async Task<int> RemoveAllLockParameter(string parameterFile)
        {
            Logger.Debug(DEBUG_TAG, "Removing all lock parameters for " + parameterFile);
            // Removes every parameter of one file name in one call, and the returned collection's
            // Count becomes the result, for example 12 for a file that held twelve parameters.
            var result = await storage.FindAndRemoveObjects<SQLiteLockParameter, LockParameter>(u => u.FileName == parameterFile);
            return result.Count;
        }

        #endregion Parameters

        #region LockBlacklists
        /// <summary>
        /// Returns the list of blacklists for a specific lock
        /// </summary>
        /// <param name="id"> lock object id </param>
        /// <returns>A list of blaclists given for that lock</returns>
        internal Task<LockBlacklistCollection> GetLockBlacklistsForLockId(string id)
        {
            // All blacklist entries whose LockId equals the given id.
            return storage.FindAndExtractObjects<SQLiteLockBlacklist, LockBlacklist, LockBlacklistCollection>(u => u.LockId == id);
        }

        /// <summary>
        /// Stores a single date without replacing all content in the cache
        /// </summary>
        /// <param name="lockBlacklistObject"></param>
        /// <returns></returns>
        internal async Task<bool> StoreLockBlacklist(LockBlacklist lockBlacklistObject)
        {
            Logger.Debug(DEBUG_TAG, "Storing lock blacklist " + lockBlacklistObject);
            // Single upsert through the default matching.
            await storage.InsertOrUpdateObject<SQLiteLockBlacklist, LockBlacklist>(lockBlacklistObject);
            return true;
        }

        /// <summary>
        /// Removes all date in the cach for the given type and adds the new freshined data
        /// </summary>
        /// <param name="lockBlacklistObjects">blacklists to store.</param>
        internal async Task<bool> StoreLockBlacklists(List<LockBlacklist> lockBlacklistObjects)
        {
            Logger.Debug(DEBUG_TAG, "Storing lock blacklists (count: " + lockBlacklistObjects.Count + ")");
            // Bulk insert with no clear first, unlike StoreLockRestrictions below.
            await storage.BulkInsertObjects<SQLiteLockBlacklist, LockBlacklist>(lockBlacklistObjects);
            return true;
        }

        #endregion LockBlacklists

        #region LockRestrictions
        /// <summary>
        /// Returns the list of lock restrictions for a specific lock
        /// </summary>
        /// <param name="lockId"> lock object id </param>
        /// <returns>A list of lock restrictions given for that lock</returns>
        internal Task<LockRestrictionCollection> GetLockRestrictionsByLockId(string lockId)
        {
            // All restrictions whose LockId equals the given id.
            return storage.FindAndExtractObjects<SQLiteLockRestriction, LockRestriction, LockRestrictionCollection>(u => u.LockId == lockId);
        }

        /// <summary>
        /// Stores a list of restrictions
        /// </summary>
        /// <param name="lockRestrictionCollection"></param>
        /// <returns>true when complete</returns>
        internal async Task<bool> StoreLockRestrictions(LockRestrictionCollection lockRestrictionCollection)
        {
            // A null collection throws on Count before the table is cleared.
            Logger.Debug(DEBUG_TAG, $"Storing lock restrictions (count: {lockRestrictionCollection.Count})");

            // Clearing first turns the store into a full replacement, so restrictions missing from
            // the new collection disappear. An empty collection leaves the table empty. If the
            // insert below throws, the table stays empty too.
            await storage.ClearTable<SQLiteLockRestriction, LockRestriction>();
            // Runs only after the clear has completed, so the new rows are not removed by it.
            await storage.BulkInsertObjects<SQLiteLockRestriction, LockRestriction>(lockRestrictionCollection);
            return true;
        }
        #endregion LockRestrictions

        #region FirmwareUpdate

        /// <summary>
        /// Return a list of all the Firmware Files
        /// </summary>
        internal Task<FirmwareFileCollection> GetAllFirmwareFiles()
        {
            Logger.Debug(DEBUG_TAG, "Getting all FirmwareFiles");
            // Reads only the firmware file table; content is kept in a separate table and loaded
            // per file with GetFirmwareFileContentByUUID.
            return storage.FindAndExtractObjects<SQLiteFirmwareFile, FirmwareFile, FirmwareFileCollection>();
        }

        /// <summary>
        /// Returns the firmware file record for a file UUID
        /// </summary>
        internal Task<FirmwareFile> GetFirmwareFileByUUID(string fileUUID)
        {
            Logger.Debug(DEBUG_TAG, $"Getting FirmwareFile with UUID: {fileUUID}");
            // The UUID is passed to the id overload, so the record is found only when it is keyed
            // by that UUID.
            return storage.FindAndExtractObject<SQLiteFirmwareFile, FirmwareFile>(fileUUID);
        }

        /// <summary>
        /// Removes the record of a file UUID
        /// </summary>
        internal async Task RemoveFirmwareFileByUUID(string fileUUID)
        {
            Logger.Debug(DEBUG_TAG, $"Removing FirmareFile with UUID: {fileUUID}");
            // Removes by a predicate on the UUID property rather than through the id overload, and
            // removes only the file record; its content needs RemoveFirmwareFileContentByUUID as
            // well.
            await storage.FindAndRemoveObject<SQLiteFirmwareFile, FirmwareFile>(file => file.UUID == fileUUID);
        }

        /// <summary>
        /// Adds a FirmwareFile to the cache
        /// </summary>
        internal async Task StoreFirmwareFile(FirmwareFile firmwareFile)
        {
            // The interpolation reads firmwareFile.UUID, so a null argument throws here before
            // storage is called.
            Logger.Debug(DEBUG_TAG, $"Storing FirmareFile with UUID: {firmwareFile.UUID} Has content: {firmwareFile.HasDownloadedContent}");
            // Single upsert through the default matching; the content is written separately by
            // StoreFirmwareFileContent.
            await storage.InsertOrUpdateObject<SQLiteFirmwareFile, FirmwareFile>(firmwareFile);
        }

        /// <summary>
        /// Adds a FirmwareFileContent to the cache
        /// </summary>
        internal async Task StoreFirmwareFileContent(FirmwareFileContent firmwareFileContent)
        {
            // The log labels the content's ObjectId as the UUID, which is the value the content
            // getter and remover below pass as the id.
            Logger.Debug(DEBUG_TAG, $"Storing FirmareFile Content with UUID: {firmwareFileContent.ObjectId}");
            // Uses the content row type, so metadata and content writes go to different tables.
            await storage.InsertOrUpdateObject<SQLiteFirmwareFileContent, FirmwareFileContent>(firmwareFileContent);
        }

        /// <summary>
        /// Returns the firmware file content for a file UUID
        /// </summary>
        internal Task<FirmwareFileContent> GetFirmwareFileContentByUUID(string fileUUID)
        {
            Logger.Debug(DEBUG_TAG, $"Getting FirmwareFile Content with UUID: {fileUUID}");
            // The file UUID is passed to the id overload, so content is found only when its
            // ObjectId holds that UUID.
            return storage.FindAndExtractObject<SQLiteFirmwareFileContent, FirmwareFileContent>(fileUUID);
        }

        /// <summary>
        /// Removes the record of a file UUID
        /// </summary>
        internal Task RemoveFirmwareFileContentByUUID(string fileUUID)
        {
            Logger.Debug(DEBUG_TAG, $"Removing FirmwareFile Content with UUID: {fileUUID}");
            // Not awaited here: the storage task is handed straight back, so any failure surfaces
            // when the caller awaits it.
            return storage.FindAndRemoveObject<SQLiteFirmwareFileContent, FirmwareFileContent>(fileUUID);
        }
        #endregion FirmwareUpdate

        #region Reports
        internal Task<LockReportClientCollection> GetLockReportClientsForReport(string reportId)
        {
            // All client links recorded for one report, selected by LockReportId.
            return storage.FindAndExtractObjects<SQLiteLockReportClient, LockReportClient, LockReportClientCollection>(u => u.LockReportId == reportId);
        }

        internal async Task<bool> StoreLockReportClient(LockReportClient lockReportClient)
        {
            // No logging and no predicate; always returns true once the upsert completes.
            await storage.InsertOrUpdateObject<SQLiteLockReportClient, LockReportClient>(lockReportClient);
            return true;
        }

        internal async Task<int> RemoveAllLockReportClientsForReportId(string reportId)
        {
            // Removes all client links of a report at once and returns how many the removal call
            // returned.
            var result = await storage.FindAndRemoveObjects<SQLiteLockReportClient, LockReportClient>(u => u.LockReportId == reportId);
            return result.Count;
        }

        #region ArrivedLockReport

        internal Task<ArrivedLockReport> GetArrivedLockReportByObjectId(string id)
        {
            // Lookup by object id; this table is emptied by ClearDatabase but not by
            // ClearCacheData.
            Logger.Debug(DEBUG_TAG, "Fetching arrived lock report " + id);
            return storage.FindAndExtractObject<SQLiteArrivedLockReport, ArrivedLockReport>(id);
        }

        internal async Task<bool> StoreArrivedLockReport(ArrivedLockReport reportObject)
        {
            Logger.Debug(DEBUG_TAG, "Storing arrived lock report " + reportObject);
            // Concatenation renders a null report as empty text in the log; the upsert itself uses
            // default matching.
            await storage.InsertOrUpdateObject<SQLiteArrivedLockReport, ArrivedLockReport>(reportObject);
            return true;
        }

        internal async Task<bool> RemoveArrivedLockReportByObjectId(string id)
        {
            Logger.Debug(DEBUG_TAG, "Removing arrived lock report for id " + id);
            // False whenever FindAndRemoveObject returns null for this id.
            var result = await storage.FindAndRemoveObject<SQLiteArrivedLockReport, ArrivedLockReport>(id);
            return result != null;
        }
        #endregion ArrivedLockReport

        #region BatteryChangeLockReport

        internal Task<BatteryChangeLockReport> GetBatteryChangeLockReportByObjectId(string id)
        {
            Logger.Debug(DEBUG_TAG, "Fetching battery changed lock report " + id);
            // Lookup by object id through the id overload.
            return storage.FindAndExtractObject<SQLiteBatteryChangeLockReport, BatteryChangeLockReport>(id);
        }

        internal async Task<bool> StoreBatteryChangeLockReport(BatteryChangeLockReport reportObject)
        {
            Logger.Debug(DEBUG_TAG, "Storing battery change lock report " + reportObject);
            // Stored reports stay until removed by id here or wiped by ClearDatabase.
            await storage.InsertOrUpdateObject<SQLiteBatteryChangeLockReport, BatteryChangeLockReport>(reportObject);
            return true;
        }

        internal async Task<bool> RemoveBatteryChangeLockReportByObjectId(string id)
        {
            Logger.Debug(DEBUG_TAG, "Removing battery change lock report for id " + id);
            // The removed report becomes a boolean: true when an object came back.
            var result = await storage.FindAndRemoveObject<SQLiteBatteryChangeLockReport, BatteryChangeLockReport>(id);
            return result != null;
        }
        #endregion BatteryChangeLockReport

        #region BatteryStatusLockReport

        internal Task<BatteryStatusLockReport> GetBatteryStatusLockReportByObjectId(string id)
        {
            Logger.Debug(DEBUG_TAG, "Fetching batter status lock report " + id);
            // Lookup by object id through the id overload.
            return storage.FindAndExtractObject<SQLiteBatteryStatusLockReport, BatteryStatusLockReport>(id);
        }

        internal async Task<bool> StoreBatteryStatusLockReport(BatteryStatusLockReport reportObject)
        {
            Logger.Debug(DEBUG_TAG, "Storing battery status lock report " + reportObject);
            // Single upsert with no predicate; GetAllUnsynchronizedBatteryStatusLockReports reads
            // the same table.
            await storage.InsertOrUpdateObject<SQLiteBatteryStatusLockReport, BatteryStatusLockReport>(reportObject);
            return true;
        }

        internal async Task<bool> RemoveBatteryStatusLockReportByObjectId(string id)
        {
            Logger.Debug(DEBUG_TAG, "Removing battery status for id " + id);
            // False whenever the removal call returns null.
            var result = await storage.FindAndRemoveObject<SQLiteBatteryStatusLockReport, BatteryStatusLockReport>(id);
            return result != null;
        }
        #endregion BatteryStatusLockReport

        #region IsBatteryPoweredLockReport

        internal Task<IsBatteryPoweredLockReport> GetIsBatteryPoweredLockReportByObjectId(string id)
        {
            Logger.Debug(DEBUG_TAG, "Fetching Is battery powered lock report " + id);
            // Lookup by object id through the id overload.
            return storage.FindAndExtractObject<SQLiteIsBatteryPoweredLockReport, IsBatteryPoweredLockReport>(id);
        }

        internal async Task<bool> StoreIsBatteryPoweredLockReport(IsBatteryPoweredLockReport reportObject)
        {
            Logger.Debug(DEBUG_TAG, "Storing Is Battery Powered LockReport " + reportObject);
            // Concatenation keeps a null report from throwing in the log line.
            await storage.InsertOrUpdateObject<SQLiteIsBatteryPoweredLockReport, IsBatteryPoweredLockReport>(reportObject);
            return true;
        }

        internal async Task<bool> RemoveIsBatteryPoweredLockReportByObjectId(string id)
        {
            Logger.Debug(DEBUG_TAG, "Removing Is Battery Powered LockReport for id " + id);
            // The removed report becomes a boolean.
            var result = await storage.FindAndRemoveObject<SQLiteIsBatteryPoweredLockReport, IsBatteryPoweredLockReport>(id);
            return result != null;
        }
        #endregion IsBatteryPoweredLockReport

        #region TemperatureValueLockReport

        internal Task<TemperatureValueLockReport> GetTemperatureValueLockReportByObjectId(string id)
        {
            Logger.Debug(DEBUG_TAG, "Fetching Temperature Value LockReport " + id);
            // Lookup by object id through the id overload.
            return storage.FindAndExtractObject<SQLiteTemperatureValueLockReport, TemperatureValueLockReport>(id);
        }

        internal async Task<bool> StoreTemperatureValueLockReport(TemperatureValueLockReport reportObject)
        {
            Logger.Debug(DEBUG_TAG, "Storing Temperature Value LockReport " + reportObject);
            // Single upsert with default matching; the table survives ClearCacheData.
            await storage.InsertOrUpdateObject<SQLiteTemperatureValueLockReport, TemperatureValueLockReport>(reportObject);
            return true;
        }

        internal async Task<bool> RemoveTemperatureValueLockReportByObjectId(string id)
        {
            Logger.Debug(DEBUG_TAG, "Removing Temperature Value LockReport for id " + id);
            // False whenever FindAndRemoveObject returns null.
            var result = await storage.FindAndRemoveObject<SQLiteTemperatureValueLockReport, TemperatureValueLockReport>(id);
            return result != null;
        }
        #endregion TemperatureValueLockReport

        #region CommunicationFailedLockReport

        internal Task<CommunicationFailedLockReport> GetCommunicationFailedLockReportByObjectId(string id)
        {
            Logger.Debug(DEBUG_TAG, "Fetching comm failed lock report " + id);
            // Lookup by object id through the id overload.
            return storage.FindAndExtractObject<SQLiteCommunicationFailedLockReport, CommunicationFailedLockReport>(id);
        }

        internal async Task<bool> StoreCommunicationFailedLockReport(CommunicationFailedLockReport reportObject)
        {
            Logger.Debug(DEBUG_TAG, "Storing comm failed lock report " + reportObject);
            // Single upsert with no predicate, read back in bulk by
            // GetAllUnsynchronizedCommunicationFailedLockReports.
            await storage.InsertOrUpdateObject<SQLiteCommunicationFailedLockReport, CommunicationFailedLockReport>(reportObject);
            return true;
        }

        internal async Task<bool> RemoveCommunicationFailedLockReportByObjectId(string id)
        {
            Logger.Debug(DEBUG_TAG, "Removing communication failed report for id " + id);
            // The removed report becomes a boolean.
            var result = await storage.FindAndRemoveObject<SQLiteCommunicationFailedLockReport, CommunicationFailedLockReport>(id);
            return result != null;
        }
        #endregion CommunicationFailedLockReport

        #region LockBlacklistInstalledVersionLockReport

        internal Task<LockBlacklistInstalledVersionLockReport> GetLockBlacklistInstalledVersionLockReportByObjectId(string id)
        {
            Logger.Debug(DEBUG_TAG, "Fetching blacklist installed version lock report " + id);
            // Lookup by object id through the id overload.
            return storage.FindAndExtractObject<SQLiteLockBlacklistInstalledVersionLockReport, LockBlacklistInstalledVersionLockReport>(id);
        }

        internal async Task<bool> StoreLockBlacklistInstalledVersionLockReport(LockBlacklistInstalledVersionLockReport reportObject)
        {
            Logger.Debug(DEBUG_TAG, "Storing blacklist installed version lock report " + reportObject);
            // Single upsert with default matching.
            await storage.InsertOrUpdateObject<SQLiteLockBlacklistInstalledVersionLockReport, LockBlacklistInstalledVersionLockReport>(reportObject);
            return true;
        }

        internal async Task<bool> RemoveLockBlacklistInstalledVersionLockReportByObjectId(string id)
        {
            Logger.Debug(DEBUG_TAG, "Removing blacklist installed version for id " + id);
            // False whenever the removal call returns null.
            var result = await storage.FindAndRemoveObject<SQLiteLockBlacklistInstalledVersionLockReport, LockBlacklistInstalledVersionLockReport>(id);
            return result != null;
        }
        #endregion LockBlacklistInstalledVersionLockReport

        #region KeyFileVersionLockReport

        internal Task<KeyFileVersionLockReport> GetKeyFileVersionLockReportByObjectId(string id)
        {
            Logger.Debug(DEBUG_TAG, "Fetching keyfile version lock report " + id);
            // Lookup by object id through the id overload.
            return storage.FindAndExtractObject<SQLiteKeyFileVersionLockReport, KeyFileVersionLockReport>(id);
        }

        internal async Task<bool> StoreKeyFileVersionLockReport(KeyFileVersionLockReport reportObject)
        {
            Logger.Debug(DEBUG_TAG, "Storing keyfile version lock report " + reportObject);
            // Single upsert with default matching; only ClearDatabase wipes this table.
            await storage.InsertOrUpdateObject<SQLiteKeyFileVersionLockReport, KeyFileVersionLockReport>(reportObject);
            return true;
        }

        internal async Task<bool> RemoveKeyFileVersionLockReportByObjectId(string id)
        {
            Logger.Debug(DEBUG_TAG, "Removing keyfile version for id " + id);
            // The removed report becomes a boolean.
            var result = await storage.FindAndRemoveObject<SQLiteKeyFileVersionLockReport, KeyFileVersionLockReport>(id);
            return result != null;
        }
        #endregion KeyFileVersionLockReport

        #region LockedLockReport

        internal Task<LockedLockReport> GetLockedLockReportByObjectId(string id)
        {
            Logger.Debug(DEBUG_TAG, "Fetching locked lock report " + id);
            // Lookup by object id through the id overload.
            return storage.FindAndExtractObject<SQLiteLockedLockReport, LockedLockReport>(id);
        }

        internal async Task<bool> StoreLockedLockReport(LockedLockReport reportObject)
        {
            Logger.Debug(DEBUG_TAG, "Storing locked lock report " + reportObject);
            // Single upsert with default matching.
            await storage.InsertOrUpdateObject<SQLiteLockedLockReport, LockedLockReport>(reportObject);
            return true;
        }

        internal async Task<bool> RemoveLockedLockReportByObjectId(string id)
        {
            Logger.Debug(DEBUG_TAG, "Removing locked lock report for id " + id);
            // False whenever FindAndRemoveObject returns null.
            var result = await storage.FindAndRemoveObject<SQLiteLockedLockReport, LockedLockReport>(id);
            return result != null;
        }
        #endregion LockedLockReport

        #region PassthruUsedLockReport

        internal Task<PassthruUsedLockReport> GetPassthruUsedLockReportByObjectId(string id)
        {
            Logger.Debug(DEBUG_TAG, "Fetching passthru used lock report " + id);
            // Lookup by object id through the id overload.
            return storage.FindAndExtractObject<SQLitePassthruUsedLockReport, PassthruUsedLockReport>(id);
        }

        internal async Task<bool> StorePassthruUsedLockReport(PassthruUsedLockReport reportObject)
        {
            Logger.Debug(DEBUG_TAG, "Storing passthru used lock report " + reportObject);
            // Single upsert with default matching, kept apart from the offline passthru used
            // reports below.
            await storage.InsertOrUpdateObject<SQLitePassthruUsedLockReport, PassthruUsedLockReport>(reportObject);
            return true;
        }

        internal async Task<bool> RemovePassthruUsedLockReportByObjectId(string id)
        {
            Logger.Debug(DEBUG_TAG, "Removing passthru used lock report for id " + id);
            // The removed report becomes a boolean.
            var result = await storage.FindAndRemoveObject<SQLitePassthruUsedLockReport, PassthruUsedLockReport>(id);
            return result != null;
        }
        #endregion PassthruUsedLockReport

        #region OfflinePassthruUsedLockReport

        internal Task<OfflinePassthruUsedLockReport> GetOfflinePassthruUsedLockReportByObjectId(string id)
        {
            Logger.Debug(DEBUG_TAG, "Fetching offlinepassthru used lock report " + id);
            // Lookup by object id through the id overload.
            return storage.FindAndExtractObject<SQLiteOfflinePassthruUsedLockReport, OfflinePassthruUsedLockReport>(id);
        }

        internal async Task<bool> StoreOfflinePassthruUsedLockReport(OfflinePassthruUsedLockReport reportObject)
        {
            Logger.Debug(DEBUG_TAG, "Storing offline passthru used lock report " + reportObject);
            // Single upsert with default matching.
            await storage.InsertOrUpdateObject<SQLiteOfflinePassthruUsedLockReport, OfflinePassthruUsedLockReport>(reportObject);
            return true;
        }

        internal async Task<bool> RemoveOfflinePassthruUsedLockReportByObjectId(string id)
        {
            Logger.Debug(DEBUG_TAG, "Removing offline passthru used lock report for id " + id);
            // False whenever the removal call returns null.
            var result = await storage.FindAndRemoveObject<SQLiteOfflinePassthruUsedLockReport, OfflinePassthruUsedLockReport>(id);
            return result != null;
        }
        #endregion OfflinePassthruUsedLockReport

        #region SoftwareVersionLockReport

        internal Task<SoftwareVersionLockReport> GetSoftwareVersionLockReportByObjectId(string id)
        {
            Logger.Debug(DEBUG_TAG, "Fetching SW version lock report " + id);
            // Lookup by object id through the id overload.
            return storage.FindAndExtractObject<SQLiteSoftwareVersionLockReport, SoftwareVersionLockReport>(id);
        }

        internal async Task<bool> StoreSoftwareVersionLockReport(SoftwareVersionLockReport reportObject)
        {
            Logger.Debug(DEBUG_TAG, "Storing SW version lock report " + reportObject);
            // Single upsert with default matching; a null report is logged as empty text.
            await storage.InsertOrUpdateObject<SQLiteSoftwareVersionLockReport, SoftwareVersionLockReport>(reportObject);
            return true;
        }

        internal async Task<bool> RemoveSoftwareVersionLockReportByObjectId(string id)
        {
            Logger.Debug(DEBUG_TAG, "Removing SW version lock report for id " + id);
            // The removed report becomes a boolean.
            var result = await storage.FindAndRemoveObject<SQLiteSoftwareVersionLockReport, SoftwareVersionLockReport>(id);
            return result != null;
        }
        #endregion SoftwareVersionLockReport

        #region UnlockedLockReport

        internal Task<UnlockedLockReport> GetUnlockedLockReportByObjectId(string id)
        {
            Logger.Debug(DEBUG_TAG, "Fetching unlocked lock report " + id);
            // Lookup by object id through the id overload.
            return storage.FindAndExtractObject<SQLiteUnlockedLockReport, UnlockedLockReport>(id);
        }

        internal async Task<bool> StoreUnlockedLockReport(UnlockedLockReport reportObject)
        {
            Logger.Debug(DEBUG_TAG, "Storing unlocked lock report " + reportObject);
            // Single upsert with default matching.
            await storage.InsertOrUpdateObject<SQLiteUnlockedLockReport, UnlockedLockReport>(reportObject);
            return true;
        }

        internal async Task<bool> RemoveUnlockedLockReportByObjectId(string id)
        {
            Logger.Debug(DEBUG_TAG, "Removing unlocked lock report for id " + id);
            // False whenever FindAndRemoveObject returns null.
            var result = await storage.FindAndRemoveObject<SQLiteUnlockedLockReport, UnlockedLockReport>(id);
            return result != null;
        }
        #endregion UnlockedLockReport

        #region UploadLogFileLockReport

        internal Task<UploadLogFileLockReport> GetUploadLogFileLockReportByObjectId(string id)
        {
            Logger.Debug(DEBUG_TAG, "Fetching upload log file lock report " + id);
            // Lookup by object id through the id overload.
            return storage.FindAndExtractObject<SQLiteUploadLogFileLockReport, UploadLogFileLockReport>(id);
        }

        internal async Task<bool> StoreUploadLogFileLockReport(UploadLogFileLockReport reportObject)
        {
            Logger.Debug(DEBUG_TAG, "Storing upload log file lock report " + reportObject);
            // Single upsert with default matching.
            await storage.InsertOrUpdateObject<SQLiteUploadLogFileLockReport, UploadLogFileLockReport>(reportObject);
            return true;
        }

        internal async Task<bool> RemoveUploadLogFileLockReportByObjectId(string id)
        {
            Logger.Debug(DEBUG_TAG, "Removing upload log file lock report for id " + id);
            // The removed report becomes a boolean.
            var result = await storage.FindAndRemoveObject<SQLiteUploadLogFileLockReport, UploadLogFileLockReport>(id);
            return result != null;
        }
        #endregion UploadLogFileLockReport

        #region UploadCountersLockReport

        internal Task<UploadCountersLockReport> GetUploadCountersLockReportByObjectId(string id)
        {
            Logger.Debug(DEBUG_TAG, "Fetching upload counters lock report " + id);
            // Lookup by object id through the id overload.
            return storage.FindAndExtractObject<SQLiteUploadCountersLockReport, UploadCountersLockReport>(id);
        }

        internal async Task<bool> StoreUploadCountersLockReport(UploadCountersLockReport reportObject)
        {
            Logger.Debug(DEBUG_TAG, "Storing upload counters lock report " + reportObject);
            // Single upsert with default matching.
            await storage.InsertOrUpdateObject<SQLiteUploadCountersLockReport, UploadCountersLockReport>(reportObject);
            return true;
        }

        internal async Task<bool> RemoveUploadCountersLockReportByObjectId(string id)
        {
            Logger.Debug(DEBUG_TAG, "Removing upload coounters lock report for id " + id);
            // False whenever the removal call returns null.
            var result = await storage.FindAndRemoveObject<SQLiteUploadCountersLockReport, UploadCountersLockReport>(id);
            return result != null;
        }
        #endregion UploadCountersLockReport

        #region UploadLockDataLockReport

        internal Task<UploadLockDataLockReport> GetUploadLockDataLockReportByObjectId(string id)
        {
            Logger.Debug(DEBUG_TAG, "Fetching upload lock data lock report " + id);
            // Lookup by object id through the id overload.
            return storage.FindAndExtractObject<SQLiteUploadLockDataLockReport, UploadLockDataLockReport>(id);
        }

        internal async Task<bool> StoreUploadLockDataLockReport(UploadLockDataLockReport reportObject)
        {
            Logger.Debug(DEBUG_TAG, "Storing upload lock data lock report " + reportObject);
            // Single upsert with default matching.
            await storage.InsertOrUpdateObject<SQLiteUploadLockDataLockReport, UploadLockDataLockReport>(reportObject);
            return true;
        }

        internal async Task<bool> RemoveUploadLockDataLockReportByObjectId(string id)
        {
            Logger.Debug(DEBUG_TAG, "Removing upload lock data lock report for id " + id);
            // The removed report becomes a boolean.
            var result = await storage.FindAndRemoveObject<SQLiteUploadLockDataLockReport, UploadLockDataLockReport>(id);
            return result != null;
        }
        #endregion UploadLockDataLockReport

        #region UploadParametersLockReport

        internal Task<UploadParametersLockReport> GetUploadParametersLockReportByObjectId(string id)
        {
            Logger.Debug(DEBUG_TAG, "Fetching upload parameters lock report " + id);
            // Lookup by object id through the id overload.
            return storage.FindAndExtractObject<SQLiteUploadParametersLockReport, UploadParametersLockReport>(id);
        }

        internal async Task<bool> StoreUploadParametersLockReport(UploadParametersLockReport reportObject)
        {
            Logger.Debug(DEBUG_TAG, "Storing upload parameters lock report " + reportObject);
            // Single upsert with default matching.
            await storage.InsertOrUpdateObject<SQLiteUploadParametersLockReport, UploadParametersLockReport>(reportObject);
            return true;
        }

        internal async Task<bool> RemoveUploadParametersLockReportByObjectId(string id)
        {
            Logger.Debug(DEBUG_TAG, "Removing upload parameters lock report for id " + id);
            // False whenever FindAndRemoveObject returns null.
            var result = await storage.FindAndRemoveObject<SQLiteUploadParametersLockReport, UploadParametersLockReport>(id);
            return result != null;
        }
        #endregion UploadParametersLockReport

        #region UploadSeedsLockReport

        internal Task<UploadSeedsLockReport> GetUploadSeedsLockReportByObjectId(string id)
        {
            Logger.Debug(DEBUG_TAG, "Fetching upload seeds lock report " + id);
            // Lookup by object id through the id overload.
            return storage.FindAndExtractObject<SQLiteUploadSeedsLockReport, UploadSeedsLockReport>(id);
        }

        internal async Task<bool> StoreUploadSeedsLockReport(UploadSeedsLockReport reportObject)
        {
            Logger.Debug(DEBUG_TAG, "Storing upload seeds lock report " + reportObject);
            // Single upsert with default matching.
            await storage.InsertOrUpdateObject<SQLiteUploadSeedsLockReport, UploadSeedsLockReport>(reportObject);
            return true;
        }

        internal async Task<bool> RemoveUploadSeedsLockReportByObjectId(string id)
        {
            // This log line passes its own literal tag instead of DEBUG_TAG, so filtering on
            // DEBUG_TAG does not show it.
            Logger.Debug("EncryptedSQLiteStorage", "Removing upload seeds lock report for id " + id);
            // The removed report becomes a boolean.
            var result = await storage.FindAndRemoveObject<SQLiteUploadSeedsLockReport, UploadSeedsLockReport>(id);
            return result != null;
        }
        #endregion UploadSeedsLockReport

        #region WentLockReport

        internal Task<WentLockReport> GetWentLockReportByObjectId(string id)
        {
            Logger.Debug(DEBUG_TAG, "Fetching arrived lock report " + id);
            // Lookup by object id in the went report table.
            return storage.FindAndExtractObject<SQLiteWentLockReport, WentLockReport>(id);
        }

        internal async Task<bool> StoreWentLockReport(WentLockReport reportObject)
        {
            Logger.Debug(DEBUG_TAG, "Storing went lock report " + reportObject);
            // Single upsert with default matching.
            await storage.InsertOrUpdateObject<SQLiteWentLockReport, WentLockReport>(reportObject);
            return true;
        }

        internal async Task<bool> RemoveWentLockReportByObjectId(string id)
        {
            Logger.Debug(DEBUG_TAG, "Removing went lock report for id " + id);
            // False whenever the removal call returns null.
            var result = await storage.FindAndRemoveObject<SQLiteWentLockReport, WentLockReport>(id);
            return result != null;
        }
        #endregion WentLockReport

        #region RequiresLiftedDoorHandleBeforeLockingLockReport

        internal Task<RequiresLiftedDoorHandleBeforeLockingLockReport> GetRequiresLiftedDoorHandleBeforeLockingLockReportByObjectId(string id)
        {
            Logger.Debug(DEBUG_TAG, $"Fetching RequiresLiftedDoorHandleBeforeLockingLockReport report: {id}");
            // Lookup by object id through the id overload.
            return storage.FindAndExtractObject<SQLiteRequiresLiftedDoorHandleBeforeLockingLockReport, RequiresLiftedDoorHandleBeforeLockingLockReport>(id);
        }

        internal async Task<bool> StoreRequiresLiftedDoorHandleBeforeLockingLockReport(RequiresLiftedDoorHandleBeforeLockingLockReport reportObject)
        {
            // From here on, the store logs interpolate reportObject.ObjectId, so a null report
            // throws a NullReferenceException before storage is called, unlike the concatenating
            // logs above.
            Logger.Debug(DEBUG_TAG, $"Storing RequiresLiftedDoorHandleBeforeLockingLockReport report: {reportObject.ObjectId}");
            // Single upsert with default matching.
            await storage.InsertOrUpdateObject<SQLiteRequiresLiftedDoorHandleBeforeLockingLockReport, RequiresLiftedDoorHandleBeforeLockingLockReport>(reportObject);
            return true;
        }

        internal async Task<bool> RemoveRequiresLiftedDoorHandleBeforeLockingLockReportByObjectId(string id)
        {
            Logger.Debug(DEBUG_TAG, $"Removing RequiresLiftedDoorHandleBeforeLockingLockReport report for id: {id}");
            // The removed report becomes a boolean.
            var result = await storage.FindAndRemoveObject<SQLiteRequiresLiftedDoorHandleBeforeLockingLockReport, RequiresLiftedDoorHandleBeforeLockingLockReport>(id);
            return result != null;
        }
        #endregion RequiresLiftedDoorHandleBeforeLockingLockReport

        #region SluggishDoorLockReport

        internal Task<SluggishDoorLockReport> GetSluggishDoorLockReportByObjectId(string id)
        {
            Logger.Debug(DEBUG_TAG, $"Fetching SluggishDoorLockReport report: {id}");
            // Lookup by object id through the id overload.
            return storage.FindAndExtractObject<SQLiteSluggishDoorLockReport, SluggishDoorLockReport>(id);
        }

        internal async Task<bool> StoreSluggishDoorLockReport(SluggishDoorLockReport reportObject)
        {
            // Reading ObjectId makes a null report fail on this line.
            Logger.Debug(DEBUG_TAG, $"Storing SluggishDoorLockReport report: {reportObject.ObjectId}");
            // Single upsert with default matching.
            await storage.InsertOrUpdateObject<SQLiteSluggishDoorLockReport, SluggishDoorLockReport>(reportObject);
            return true;
        }

        internal async Task<bool> RemoveSluggishDoorLockReportByObjectId(string id)
        {
            Logger.Debug(DEBUG_TAG, $"Removing SluggishDoorLockReport report for id: {id}");
            // False whenever FindAndRemoveObject returns null.
            var result = await storage.FindAndRemoveObject<SQLiteSluggishDoorLockReport, SluggishDoorLockReport>(id);
            return result != null;
        }
        #endregion SluggishDoorLockReport

        #region LatchboltLockReport

        internal Task<LatchboltLockReport> GetLatchboltLockReportByObjectId(string id)
        {
            Logger.Debug(DEBUG_TAG, $"Fetching LatchboltLockReport report: {id}");
            // Lookup by object id through the id overload.
            return storage.FindAndExtractObject<SQLiteLatchboltLockReport, LatchboltLockReport>(id);
        }

        internal async Task<bool> StoreLatchboltLockReport(LatchboltLockReport reportObject)
        {
            // A null report throws here because ObjectId is read for the log.
            Logger.Debug(DEBUG_TAG, $"Storing LatchboltLockReport report: {reportObject.ObjectId}");
            // Single upsert with default matching.
            await storage.InsertOrUpdateObject<SQLiteLatchboltLockReport, LatchboltLockReport>(reportObject);
            return true;
        }

        internal async Task<bool> RemoveLatchboltLockReportByObjectId(string id)
        {
            Logger.Debug(DEBUG_TAG, $"Removing LatchboltLockReport report for id: {id}");
            // The removed report becomes a boolean.
            var result = await storage.FindAndRemoveObject<SQLiteLatchboltLockReport, LatchboltLockReport>(id);
            return result != null;
        }
        #endregion LatchboltLockReport

        #region SoftwareUpdateStartedLockReport

        internal Task<SoftwareUpdateStartedLockReport> GetSoftwareUpdateStartedLockReportByObjectId(string id)
        {
            Logger.Debug(DEBUG_TAG, $"Fetching SoftwareUpdateStartedLockReport report: {id}");
            // Lookup by object id through the id overload.
            return storage.FindAndExtractObject<SQLiteSoftwareUpdateStartedLockReport, SoftwareUpdateStartedLockReport>(id);
        }

        internal async Task<bool> StoreSoftwareUpdateStartedLockReport(SoftwareUpdateStartedLockReport reportObject)
        {
            // ObjectId is read for the log, so the argument must not be null.
            Logger.Debug(DEBUG_TAG, $"Storing SoftwareUpdateStartedLockReport report: {reportObject.ObjectId}");
            // Single upsert; the started, ended and aborted update reports each have their own
            // table.
            await storage.InsertOrUpdateObject<SQLiteSoftwareUpdateStartedLockReport, SoftwareUpdateStartedLockReport>(reportObject);
            return true;
        }

        internal async Task<bool> RemoveSoftwareUpdateStartedLockReportByObjectId(string id)
        {
            Logger.Debug(DEBUG_TAG, $"Removing SoftwareUpdateStartedLockReport report for id: {id}");
            // False whenever the removal call returns null.
            var result = await storage.FindAndRemoveObject<SQLiteSoftwareUpdateStartedLockReport, SoftwareUpdateStartedLockReport>(id);
            return result != null;
        }
        #endregion SoftwareUpdateStartedLockReport

        #region SoftwareUpdateEndedLockReport

        internal Task<SoftwareUpdateEndedLockReport> GetSoftwareUpdateEndedLockReportByObjectId(string id)
        {
            Logger.Debug(DEBUG_TAG, $"Fetching SoftwareUpdateEndedLockReport report: {id}");
            // Lookup by object id through the id overload.
            return storage.FindAndExtractObject<SQLiteSoftwareUpdateEndedLockReport, SoftwareUpdateEndedLockReport>(id);
        }

        internal async Task<bool> StoreSoftwareUpdateEndedLockReport(SoftwareUpdateEndedLockReport reportObject)
        {
            // A null report throws on the ObjectId access.
            Logger.Debug(DEBUG_TAG, $"Storing SoftwareUpdateEndedLockReport report: {reportObject.ObjectId}");
            // Single upsert with default matching.
            await storage.InsertOrUpdateObject<SQLiteSoftwareUpdateEndedLockReport, SoftwareUpdateEndedLockReport>(reportObject);
            return true;
        }

        internal async Task<bool> RemoveSoftwareUpdateEndedLockReportByObjectId(string id)
        {
            Logger.Debug(DEBUG_TAG, $"Removing SoftwareUpdateEndedLockReport report for id: {id}");
            // The removed report becomes a boolean.
            var result = await storage.FindAndRemoveObject<SQLiteSoftwareUpdateEndedLockReport, SoftwareUpdateEndedLockReport>(id);
            return result != null;
        }
        #endregion SoftwareUpdateEndedLockReport

        #region SoftwareUpdateAbortedLockReport

        internal Task<SoftwareUpdateAbortedLockReport> GetSoftwareUpdateAbortedLockReportByObjectId(string id)
        {
            Logger.Debug(DEBUG_TAG, $"Fetching SoftwareUpdateAbortedLockReport report: {id}");
            // Lookup by object id through the id overload.
            return storage.FindAndExtractObject<SQLiteSoftwareUpdateAbortedLockReport, SoftwareUpdateAbortedLockReport>(id);
        }

        internal async Task<bool> StoreSoftwareUpdateAbortedLockReport(SoftwareUpdateAbortedLockReport reportObject)
        {
            // A null report throws on the ObjectId access.
            Logger.Debug(DEBUG_TAG, $"Storing SoftwareUpdateAbortedLockReport report: {reportObject.ObjectId}");
            // Single upsert with default matching.
            await storage.InsertOrUpdateObject<SQLiteSoftwareUpdateAbortedLockReport, SoftwareUpdateAbortedLockReport>(reportObject);
            return true;
        }

        internal async Task<bool> RemoveSoftwareUpdateAbortedLockReportByObjectId(string id)
        {
            Logger.Debug(DEBUG_TAG, $"Removing SoftwareUpdateAbortedLockReport report for id: {id}");
            // False whenever FindAndRemoveObject returns null.
            var result = await storage.FindAndRemoveObject<SQLiteSoftwareUpdateAbortedLockReport, SoftwareUpdateAbortedLockReport>(id);
            return result != null;
        }
        #endregion SoftwareUpdateAbortedLockReport

        #region B3FotaFirmwareAppliedLockReport

        internal Task<B3FotaFirmwareAppliedLockReport> GetB3FotaFirmwareAppliedLockReportByObjectId(string id)
        {
            Logger.Debug(DEBUG_TAG, $"Fetching B3FotaFirmwareAppliedLockReport report: {id}");
            // Lookup by object id through the id overload.
            return storage.FindAndExtractObject<SQLiteB3FotaFirmwareAppliedLockReport, B3FotaFirmwareAppliedLockReport>(id);
        }

        internal async Task<bool> StoreB3FotaFirmwareAppliedLockReport(B3FotaFirmwareAppliedLockReport reportObject)
        {
            // A null report throws on the ObjectId access.
            Logger.Debug(DEBUG_TAG, $"Storing B3FotaFirmwareAppliedLockReport report: {reportObject.ObjectId}");
            // Single upsert with default matching.
            await storage.InsertOrUpdateObject<SQLiteB3FotaFirmwareAppliedLockReport, B3FotaFirmwareAppliedLockReport>(reportObject);
            return true;
        }

        internal async Task<bool> RemoveB3FotaFirmwareAppliedLockReportByObjectId(string id)
        {
            Logger.Debug(DEBUG_TAG, $"Removing B3FotaFirmwareAppliedLockReport report for id: {id}");
            // The removed report becomes a boolean.
            var result = await storage.FindAndRemoveObject<SQLiteB3FotaFirmwareAppliedLockReport, B3FotaFirmwareAppliedLockReport>(id);
            return result != null;
        }
        #endregion B3FotaFirmwareAppliedLockReport

        #region B3FotaSessionEndedLockReport

        internal Task<B3FotaSessionEndedLockReport> GetB3FotaSessionEndedLockReportByObjectId(string id)
        {
            Logger.Debug(DEBUG_TAG, $"Fetching B3FotaSessionEndedLockReport report: {id}");
            // Lookup by object id through the id overload.
            return storage.FindAndExtractObject<SQLiteB3FotaSessionEndedLockReport, B3FotaSessionEndedLockReport>(id);
        }

        internal async Task<bool> StoreB3FotaSessionEndedLockReport(B3FotaSessionEndedLockReport reportObject)
        {
            // A null report throws on the ObjectId access.
            Logger.Debug(DEBUG_TAG, $"Storing B3FotaSessionEndedLockReport report: {reportObject.ObjectId}");
            // Single upsert with default matching.
            await storage.InsertOrUpdateObject<SQLiteB3FotaSessionEndedLockReport, B3FotaSessionEndedLockReport>(reportObject);
            return true;
        }

        internal async Task<bool> RemoveB3FotaSessionEndedLockReportByObjectId(string id)
        {
            Logger.Debug(DEBUG_TAG, $"Removing B3FotaSessionEndedLockReport report for id: {id}");
            // False whenever the removal call returns null.
            var result = await storage.FindAndRemoveObject<SQLiteB3FotaSessionEndedLockReport, B3FotaSessionEndedLockReport>(id);
            return result != null;
        }
        #endregion B3FotaSessionEndedLockReport

        #region B3FotaSupportedLockReport

        internal Task<B3FotaSupportedLockReport> GetB3FotaSupportedLockReportByObjectId(string id)
        {
            Logger.Debug(DEBUG_TAG, $"Fetching B3FotaSupportedLockReport report: {id}");
            // Lookup by object id through the id overload.
            return storage.FindAndExtractObject<SQLiteB3FotaSupportedLockReport, B3FotaSupportedLockReport>(id);
        }

        internal async Task<bool> StoreB3FotaSupportedLockReport(B3FotaSupportedLockReport reportObject)
        {
            // A null report throws on the ObjectId access.
            Logger.Debug(DEBUG_TAG, $"Storing B3FotaSupportedLockReport report: {reportObject.ObjectId}");
            // Single upsert with default matching.
            await storage.InsertOrUpdateObject<SQLiteB3FotaSupportedLockReport, B3FotaSupportedLockReport>(reportObject);
            return true;
        }

        internal async Task<bool> RemoveB3FotaSupportedLockReportByObjectId(string id)
        {
            Logger.Debug(DEBUG_TAG, $"Removing B3FotaSupportedLockReport report for id: {id}");
            // The removed report becomes a boolean.
            var result = await storage.FindAndRemoveObject<SQLiteB3FotaSupportedLockReport, B3FotaSupportedLockReport>(id);
            return result != null;
        }
        #endregion B3FotaSupportedLockReport

        #region BootloaderVersionLockReport

        internal Task<BootloaderVersionLockReport> GetBootloaderVersionLockReportByObjectId(string id)
        {
            Logger.Debug(DEBUG_TAG, $"Fetching BootloaderVersionLockReport report: {id}");
            // Lookup by object id through the id overload.
            return storage.FindAndExtractObject<SQLiteBootloaderVersionLockReport, BootloaderVersionLockReport>(id);
        }

        internal async Task<bool> StoreBootloaderVersionLockReport(BootloaderVersionLockReport reportObject)
        {
            // A null report throws on the ObjectId access.
            Logger.Debug(DEBUG_TAG, $"Storing BootloaderVersionLockReport report: {reportObject.ObjectId}");
            // Single upsert with default matching.
            await storage.InsertOrUpdateObject<SQLiteBootloaderVersionLockReport, BootloaderVersionLockReport>(reportObject);
            return true;
        }

        internal async Task<bool> RemoveBootloaderVersionLockReportByObjectId(string id)
        {
            Logger.Debug(DEBUG_TAG, $"Removing BootloaderVersionLockReport report for id: {id}");
            // False whenever FindAndRemoveObject returns null.
            var result = await storage.FindAndRemoveObject<SQLiteBootloaderVersionLockReport, BootloaderVersionLockReport>(id);
            return result != null;
        }
        #endregion BootloaderVersionLockReport

        #region MeasuringEnergyCostSupportedLockReport

        internal Task<MeasuringEnergyCostSupportedLockReport> GetMeasuringEnergyCostSupportedLockReportByObjectId(string id)
        {
            Logger.Debug(DEBUG_TAG, $"Fetching MeasuringEnergyCostSupportedLockReport report: {id}");
            // Lookup by object id through the id overload.
            return storage.FindAndExtractObject<SQLiteMeasuringEnergyCostSupportedLockReport, MeasuringEnergyCostSupportedLockReport>(id);
        }

        internal async Task<bool> StoreMeasuringEnergyCostSupportedLockReport(MeasuringEnergyCostSupportedLockReport reportObject)
        {
            // A null report throws on the ObjectId access.
            Logger.Debug(DEBUG_TAG, $"Storing MeasuringEnergyCostSupportedLockReport report: {reportObject.ObjectId}");
            // Single upsert with default matching.
            await storage.InsertOrUpdateObject<SQLiteMeasuringEnergyCostSupportedLockReport, MeasuringEnergyCostSupportedLockReport>(reportObject);
            return true;
        }

        internal async Task<bool> RemoveMeasuringEnergyCostSupportedLockReportByObjectId(string id)
        {
            Logger.Debug(DEBUG_TAG, $"Removing MeasuringEnergyCostSupportedLockReport report for id: {id}");
            // The removed report becomes a boolean.
            var result = await storage.FindAndRemoveObject<SQLiteMeasuringEnergyCostSupportedLockReport, MeasuringEnergyCostSupportedLockReport>(id);
            return result != null;
        }
        #endregion MeasuringEnergyCostSupportedLockReport

        #region BatteryResistorSupportedLockReport

        internal Task<BatteryResistorSupportedLockReport> GetBatteryResistorSupportedLockReportByObjectId(string id)
        {
            Logger.Debug(DEBUG_TAG, $"Fetching BatteryResistorSupportedLockReport report: {id}");
            // Lookup by object id through the id overload.
            return storage.FindAndExtractObject<SQLiteBatteryResistorSupportedLockReport, BatteryResistorSupportedLockReport>(id);
        }

        internal async Task<bool> StoreBatteryResistorSupportedLockReport(BatteryResistorSupportedLockReport reportObject)
        {
            // A null report throws on the ObjectId access.
            Logger.Debug(DEBUG_TAG, $"Storing BatteryResistorSupportedLockReport report: {reportObject.ObjectId}");
            // Single upsert with default matching.
            await storage.InsertOrUpdateObject<SQLiteBatteryResistorSupportedLockReport, BatteryResistorSupportedLockReport>(reportObject);
            return true;
        }

        internal async Task<bool> RemoveBatteryResistorSupportedLockReportByObjectId(string id)
        {
            Logger.Debug(DEBUG_TAG, $"Removing BatteryResistorSupportedLockReport report for id: {id}");
            // False whenever the removal call returns null.
            var result = await storage.FindAndRemoveObject<SQLiteBatteryResistorSupportedLockReport, BatteryResistorSupportedLockReport>(id);
            return result != null;
        }
        #endregion BatteryResistorSupportedLockReport

        #region FirmwareTransferLockReport

        internal Task<FirmwareTransferLockReport> GetFirmwareTransferLockReportByObjectId(string id)
        {
            Logger.Debug(DEBUG_TAG, $"Fetching FirmwareTransferLockReport report: {id}");
            // Lookup by object id through the id overload.
            return storage.FindAndExtractObject<SQLiteFirmwareTransferLockReport, FirmwareTransferLockReport>(id);
        }

        internal async Task<bool> StoreFirmwareTransferLockReport(FirmwareTransferLockReport reportObject)
        {
            // A null report throws on the ObjectId access.
            Logger.Debug(DEBUG_TAG, $"Storing FirmwareTransferLockReport report: {reportObject.ObjectId}");
            // Single upsert with default matching.
            await storage.InsertOrUpdateObject<SQLiteFirmwareTransferLockReport, FirmwareTransferLockReport>(reportObject);
            return true;
        }

        internal async Task<bool> RemoveFirmwareTransferLockReportByObjectId(string id)
        {
            Logger.Debug(DEBUG_TAG, $"Removing FirmwareTransferLockReport report for id: {id}");
            // The removed report becomes a boolean.
            var result = await storage.FindAndRemoveObject<SQLiteFirmwareTransferLockReport, FirmwareTransferLockReport>(id);
            return result != null;
        }
        #endregion FirmwareTransferLockReport

        #region HardwareVersionLockReport

        internal Task<HardwareVersionLockReport> GetHardwareVersionLockReportByObjectId(string id)
        {
            Logger.Debug(DEBUG_TAG, "Fetching hardware version lock report " + id);
            // Lookup by object id through the id overload.
            return storage.FindAndExtractObject<SQLiteHardwareVersionLockReport, HardwareVersionLockReport>(id);
        }

        internal async Task<bool> StoreHardwareVersionLockReport(HardwareVersionLockReport reportObject)
        {
            // Back to concatenation in the log, so a null report does not fail on this line.
            Logger.Debug(DEBUG_TAG, "Storing hardware version lock report " + reportObject);
            // Single upsert with default matching.
            await storage.InsertOrUpdateObject<SQLiteHardwareVersionLockReport, HardwareVersionLockReport>(reportObject);
            return true;
        }

        internal async Task<bool> RemoveHardwareVersionLockReportByObjectId(string id)
        {
            Logger.Debug(DEBUG_TAG, "Removing hardware version lock report for id " + id);
            // False whenever FindAndRemoveObject returns null.
            var result = await storage.FindAndRemoveObject<SQLiteHardwareVersionLockReport, HardwareVersionLockReport>(id);
            return result != null;
        }
        #endregion HardwareVersionLockReport
        #endregion Reports

        #region GroupRenritoObjectMapping

        /// <summary>
        /// Returns the list of RenritoObjectMappings for a specific group
        /// </summary>
        /// <param name="groupId"> group id </param>
        /// <returns>A list of RenritoObjectMappings given for that group</returns>
        public Task<GroupRenritoObjectMappingCollection> GetGroupRenritoObjectMappingsByGroup(string groupId)
        {
            // Public, unlike most members here; returns every mapping whose GroupId equals the
            // argument.
            return storage.FindAndExtractObjects<SQLiteGroupRenritoObjectMapping, GroupRenritoObjectMapping, GroupRenritoObjectMappingCollection>(u => u.GroupId == groupId);
        }

        /// <summary>
        /// Stores a single GroupRenritoObjectMapping
        /// </summary>
        /// <param name="mapping"></param>
        /// <returns></returns>
        public async Task<bool> StoreGroupRenritoObjectMapping(GroupRenritoObjectMapping mapping)
        {
            // Rows are matched on three fields, RenritoObjectId, RenritoObjectType and GroupId, so
            // the same object id under two different types counts as two mappings.
            await storage.InsertOrUpdateObject<SQLiteGroupRenritoObjectMapping, GroupRenritoObjectMapping>(mapping, u => u.RenritoObjectId == mapping.RenritoObjectId && u.RenritoObjectType == mapping.RenritoObjectType && u.GroupId == mapping.GroupId);
            return true;
        }

        /// <summary>
        /// Bulk store list of mappings. Will NOT replace any items in cache
        /// </summary>
        /// <param name="mappings"></param>
        /// <returns></returns>
        public async Task<bool> StoreGroupRenritoObjectMappings(List<GroupRenritoObjectMapping> mappings)
        {
            // Bulk insert without the triple predicate used by the single store, so duplicates of
            // an existing triple are not merged here.
            await storage.BulkInsertObjects<SQLiteGroupRenritoObjectMapping, GroupRenritoObjectMapping>(mappings);
            return true;
        }

        public async Task<bool> RemoveGroupRenritoObjectMapping(GroupRenritoObjectMapping mapping)
        {
            // Matches on the same triple used in StoreGroupRenritoObjectMapping, so it removes
            // the row that store call would have written.
            var result = await storage.FindAndRemoveObject<SQLiteGroupRenritoObjectMapping, GroupRenritoObjectMapping>(u => u.RenritoObjectId == mapping.RenritoObjectId && u.RenritoObjectType == mapping.RenritoObjectType && u.GroupId == mapping.GroupId);
            // False whenever no object came back from the removal for that triple.
            return (result != null);
        }

        public async Task<bool> RemoveGroupRenritoObjectMappings(List<GroupRenritoObjectMapping> mappings)
        {
            // Each removal is awaited in turn and its boolean is not checked, so the method
            // returns true even when some mappings were not found; an empty list makes no calls.
            foreach (var mapping in mappings)
            {
                await RemoveGroupRenritoObjectMapping(mapping);
            }
            return true;
        }
        #endregion GroupRenritoObjectMapping

        #region RenritoObjectRenritoObjectHolderMapping

        public Task<RenritoObjectRenritoObjectHolderMappingCollection> GetRenritoObjectRenritoObjectHolderMappingsByRenritoObject(string renritoObjectId, RenritoObjectType renritoObjectType)
        {
            // Matches on both object id and object type, so a lock and a key safe that share an id
            // string stay apart.
            return storage.FindAndExtractObjects<SQLiteRenritoObjectRenritoObjectHolderMapping, RenritoObjectRenritoObjectHolderMapping, RenritoObjectRenritoObjectHolderMappingCollection>(u => u.RenritoObjectId == renritoObjectId && u.RenritoObjectType == renritoObjectType);
        }

        public Task<RenritoObjectRenritoObjectHolderMappingCollection> GetRenritoObjectRenritoObjectHolderMappingsByRenritoObjectHolder(string renritoObjectHolderId, RenritoObjectHolderType renritoObjectHolderType)
        {
            // Both enum sides are cast to int, so the comparison is on their underlying numeric
            // values.
            return storage.FindAndExtractObjects<SQLiteRenritoObjectRenritoObjectHolderMapping, RenritoObjectRenritoObjectHolderMapping, RenritoObjectRenritoObjectHolderMappingCollection>(u => u.RenritoObjectHolderId == renritoObjectHolderId && (int)u.RenritoObjectHolderType == (int)renritoObjectHolderType);
        }

        public async Task<bool> RemoveRenritoObjectRenritoObjectHolderMapping(RenritoObjectRenritoObjectHolderMapping mapping)
        {
            // Concatenation renders a null mapping as empty text, but the predicate below reads
            // its fields.
            Logger.Debug(DEBUG_TAG, "Removing mapping " + mapping);
            // All four fields must match: holder id, holder type (compared as int), object id and
            // object type; removing a client's link to one lock leaves that lock's links to other
            // holders in place.
            var realMapping = await storage.FindAndRemoveObject<SQLiteRenritoObjectRenritoObjectHolderMapping, RenritoObjectRenritoObjectHolderMapping>(u => u.RenritoObjectHolderId == mapping.RenritoObjectHolderId && (int)u.RenritoObjectHolderType == (int)mapping.RenritoObjectHolderType && u.RenritoObjectId == mapping.RenritoObjectId && u.RenritoObjectType == mapping.RenritoObjectType);
            return (realMapping != null);
        }

        public async Task<bool> RemoveAllRenritoObjectHolderRelationsToDisconnectedLock(string lockId)
        {
            // Concatenation tolerates a null lockId in the log.
            Logger.Debug(DEBUG_TAG, "Removing mapping for disconnected lock with lockId: " + lockId);
            // Removes every mapping of this lock to any holder, whatever the holder type, in one
            // call.
            var realMapping = await storage.FindAndRemoveObjects<SQLiteRenritoObjectRenritoObjectHolderMapping, RenritoObjectRenritoObjectHolderMapping>(u => u.RenritoObjectId == lockId && u.RenritoObjectType == RenritoObjectType.Lock);
            // Returns a null check on the returned collection, not its Count, unlike
            // RemoveAllAccessItemsForLockKeyId.
            return (realMapping != null);
        }

        /// <summary>
        /// Bulk store list of mappings. Will NOT replace any items in cache
        /// </summary>
        /// <param name="mappings"></param>
        /// <returns></returns>
        public async Task<bool> StoreRenritoObjectRenritoObjectHolderMappings(List<RenritoObjectRenritoObjectHolderMapping> mappings)
        {
            // Bulk insert with no match predicate and no clear first.
            await storage.BulkInsertObjects<SQLiteRenritoObjectRenritoObjectHolderMapping, RenritoObjectRenritoObjectHolderMapping>(mappings);
            return true;
        }
        #endregion RenritoObjectRenritoObjectHolderMapping

        #region GroupLocationMapping

        /// <summary>
        /// Returns the list of LocationMappings for a specific group
        /// </summary>
        /// <param name="groupId"> group id </param>
        /// <returns>A list of LocationMappings given for that group</returns>
        internal Task<GroupLocationMappingCollection> GetGroupLocationMappingsByGroup(string groupId)
        {
            // Concatenation keeps a null groupId from failing the log.
            Logger.Debug(DEBUG_TAG, "Fetching location mappings for Group " + groupId);
            // All location mappings of the group, selected by GroupId equality.
            return storage.FindAndExtractObjects<SQLiteGroupLocationMapping, GroupLocationMapping, GroupLocationMappingCollection>(u => u.GroupId == groupId);
        }

        /// <summary>
        /// Bulk store list of mappings. Will NOT replace any items in cache
        /// </summary>
        /// <param name="mappings"></param>
        /// <returns></returns>
        internal async Task<bool> StoreGroupLocationMappings(List<GroupLocationMapping> mappings)
        {
            // Bulk insert with no predicate.
            await storage.BulkInsertObjects<SQLiteGroupLocationMapping, GroupLocationMapping>(mappings);
            return true;
        }

        internal async Task<bool> RemoveGroupLocationMapping(GroupLocationMapping mapping)
        {
            // Matches on the pair LocationId and GroupId, so only that one link is removed.
            var result = await storage.FindAndRemoveObject<SQLiteGroupLocationMapping, GroupLocationMapping>(u => u.LocationId == mapping.LocationId && u.GroupId == mapping.GroupId);
            return (result != null);
        }

        internal async Task<bool> RemoveGroupLocationMappings(List<GroupLocationMapping> mappings)
        {
            foreach (var mapping in mappings)
            {
                // Awaited one by one with each result ignored; the method returns true regardless,
                // and an empty list does nothing.
                await RemoveGroupLocationMapping(mapping);
            }
            return true;
        }
        #endregion GroupLocationMapping

        #region GroupKeySafeMapping

        /// <summary>
        /// Returns the list of KeySafeMappings for a specific Group
        /// </summary>
        /// <param name="groupId"> group id </param>
        /// <returns>A list of KeySafeMappings given for that Group</returns>
        internal Task<GroupKeySafeMappingCollection> GetGroupKeySafeMappingsByGroup(string groupId)
        {
            Logger.Debug(DEBUG_TAG, "Fetching keysafe mappings for Group " + groupId);
            // All key safe mappings of the group, selected by GroupId equality.
            return storage.FindAndExtractObjects<SQLiteGroupKeySafeMapping, GroupKeySafeMapping, GroupKeySafeMappingCollection>(u => u.GroupId == groupId);
        }

        /// <summary>
        /// Bulk store list of mappings. Will NOT replace any items in cache
        /// </summary>
        /// <param name="mappings"></param>
        /// <returns></returns>
        internal async Task<bool> StoreGroupKeySafeMappings(List<GroupKeySafeMapping> mappings)
        {
            // Bulk insert with no predicate.
            await storage.BulkInsertObjects<SQLiteGroupKeySafeMapping, GroupKeySafeMapping>(mappings);
            return true;
        }

        internal async Task<bool> RemoveGroupKeySafeMapping(GroupKeySafeMapping mapping)
        {
            // Matches on the pair KeySafeId and GroupId.
            var result = await storage.FindAndRemoveObject<SQLiteGroupKeySafeMapping, GroupKeySafeMapping>(u => u.KeySafeId == mapping.KeySafeId && u.GroupId == mapping.GroupId);
            return (result != null);
        }

        internal async Task<bool> RemoveGroupKeySafeMappings(List<GroupKeySafeMapping> mappings)
        {
            foreach (var mapping in mappings)
            {
                // Sequential removals whose results are not checked; always returns true.
                await RemoveGroupKeySafeMapping(mapping);
            }
            return true;
        }
        #endregion GroupKeySafeMapping

        #region GroupMedicineCabinetMapping

        /// <summary>
        /// Returns the list of GroupMedicineCabinetMappings for a specific Group
        /// </summary>
        /// <param name="groupId"> group id </param>
        /// <returns>A list of GroupMedicineCabinetMappings given for that group</returns>
        internal Task<GroupMedicineCabinetMappingCollection> GetGroupMedicineCabinetMappingsByGroup(string groupId)
        {
            Logger.Debug(DEBUG_TAG, "Fetching medicine cabinet mappings for Group " + groupId);
            // All medicine cabinet mappings of the group, selected by GroupId equality.
            return storage.FindAndExtractObjects<SQLiteGroupMedicineCabinetMapping, GroupMedicineCabinetMapping, GroupMedicineCabinetMappingCollection>(u => u.GroupId == groupId);
        }

        /// <summary>
        /// Bulk store list of mappings. Will NOT replace any items in cache
        /// </summary>
        /// <param name="mappings"></param>
        /// <returns></returns>
        internal async Task<bool> StoreGroupMedicineCabinetMappings(List<GroupMedicineCabinetMapping> mappings)
        {
            // Bulk insert with no predicate.
            await storage.BulkInsertObjects<SQLiteGroupMedicineCabinetMapping, GroupMedicineCabinetMapping>(mappings);
            return true;
        }

        internal async Task<bool> RemoveGroupMedicineCabinetMapping(GroupMedicineCabinetMapping mapping)
        {
            // Matches on the pair MedicineCabinetId and GroupId.
            var result = await storage.FindAndRemoveObject<SQLiteGroupMedicineCabinetMapping, GroupMedicineCabinetMapping>(u => u.MedicineCabinetId == mapping.MedicineCabinetId && u.GroupId == mapping.GroupId);
            return (result != null);
        }

        internal async Task<bool> RemoveGroupMedicineCabinetMappings(List<GroupMedicineCabinetMapping> mappings)
        {
            foreach (var mapping in mappings)
            {
                // Sequential removals whose results are not checked; always returns true.
                await RemoveGroupMedicineCabinetMapping(mapping);
            }
            return true;
        }

        internal async Task<bool> HasGroupMedicineCabinetMapping(string groupId, string medicineCabinetId)
        {
            Logger.Debug(DEBUG_TAG, $"Checking mappings for Group {groupId} and MedicingCabinet {medicineCabinetId}");
            // Looks for one row with both ids equal; only whether a row exists matters, not its
            // contents.
            var result = await storage.FindAndExtractObject<SQLiteGroupMedicineCabinetMapping, GroupMedicineCabinetMapping>(u => u.GroupId == groupId && u.MedicineCabinetId == medicineCabinetId);
            // A null result means no mapping for this group and cabinet pair, so false; any
            // returned row gives true.
            if (result == null)
            {
                return false;
            }
            return true;
        }
        #endregion GroupMedicineCabinetMapping

        #region ClientLocationMapping

        /// <summary>
        /// Returns the list of ClientLocationMappings for a specific client
        /// </summary>
        /// <param name="clientId"> client id </param>
        /// <returns>A list of ClientLocationMappings given for that client</returns>
        internal Task<ClientLocationMappingCollection> GetClientLocationMappingsByClientId(string clientId)
        {
            Logger.Debug(DEBUG_TAG, "Fetching client locations mappings for client " + clientId);
            // All location mappings of one client.
            return storage.FindAndExtractObjects<SQLiteClientLocationMapping, ClientLocationMapping, ClientLocationMappingCollection>(u => u.ClientId == clientId);
        }

        /// <summary>
        /// Returns the list of ClientLocationMappings for a specific location
        /// </summary>
        /// <param name="locationId"> location id </param>
        /// <returns>A list of ClientLocationMappings given for that location</returns>
        internal Task<ClientLocationMappingCollection> GetClientLocationMappingsByLocationId(string locationId)
        {
            Logger.Debug(DEBUG_TAG, "Fetching location client mappings for location " + locationId);
            // The reverse direction: all client mappings of one location.
            return storage.FindAndExtractObjects<SQLiteClientLocationMapping, ClientLocationMapping, ClientLocationMappingCollection>(u => u.LocationId == locationId);
        }

        /// <summary>
        /// Bulk store list of mappings. Will NOT replace any items in cache
        /// </summary>
        /// <param name="mappings"></param>
        /// <returns></returns>
        internal async Task<bool> StoreClientLocationMappings(List<ClientLocationMapping> mappings)
        {
            // Bulk insert with no predicate; the device count view counts distinct LocationId
            // values per client from this table.
            await storage.BulkInsertObjects<SQLiteClientLocationMapping, ClientLocationMapping>(mappings);
            return true;
        }

        internal async Task<bool> RemoveClientLocationMapping(ClientLocationMapping mapping)
        {
            Logger.Debug(DEBUG_TAG, "Removing mapping " + mapping);
            // Matches on the pair ClientId and LocationId.
            var result = await storage.FindAndRemoveObject<SQLiteClientLocationMapping, ClientLocationMapping>(u => u.ClientId == mapping.ClientId && u.LocationId == mapping.LocationId);
            return (result != null);
        }
        #endregion ClientLocationMapping

        #region ClientKeySafeMapping

        /// <summary>
        /// Returns the list of ClientKeySafeMappings for a specific client
        /// </summary>
        /// <param name="clientId"> client id </param>
        /// <returns>A list of ClientKeySafeMappings given for that client</returns>
        internal Task<ClientKeySafeMappingCollection> GetClientKeySafeMappingsByClientId(string clientId)
        {
            Logger.Debug(DEBUG_TAG, "Fetching client keysafes mappings for client " + clientId);
            // All key safe mappings of one client.
            return storage.FindAndExtractObjects<SQLiteClientKeySafeMapping, ClientKeySafeMapping, ClientKeySafeMappingCollection>(u => u.ClientId == clientId);
        }

        /// <summary>
        /// Returns the list of ClientKeySafeMappings for a specific KeySafe
        /// </summary>
        /// <param name="KeySafeId"> KeySafe id </param>
        /// <returns>A list of ClientKeySafeMappings given for that KeySafe</returns>
        internal Task<ClientKeySafeMappingCollection> GetClientKeySafeMappingsByKeySafeId(string KeySafeId)
        {
            Logger.Debug(DEBUG_TAG, "Fetching keysafe client mappings for keysafe " + KeySafeId);
            // The reverse direction: all client mappings of one key safe.
            return storage.FindAndExtractObjects<SQLiteClientKeySafeMapping, ClientKeySafeMapping, ClientKeySafeMappingCollection>(u => u.KeySafeId == KeySafeId);
        }

        /// <summary>
        /// Bulk store list of mappings. Will NOT replace any items in cache
        /// </summary>
        /// <param name="mappings"></param>
        /// <returns></returns>
        internal async Task<bool> StoreClientKeySafeMappings(List<ClientKeySafeMapping> mappings)
        {
            // Bulk insert with no predicate; the device count view reads this table when counting
            // key safes.
            await storage.BulkInsertObjects<SQLiteClientKeySafeMapping, ClientKeySafeMapping>(mappings);
            return true;
        }

        internal async Task<bool> RemoveClientKeySafeMapping(ClientKeySafeMapping mapping)
        {
            Logger.Debug(DEBUG_TAG, "Removing mapping " + mapping);
            // Matches on the pair ClientId and KeySafeId.
            var result = await storage.FindAndRemoveObject<SQLiteClientKeySafeMapping, ClientKeySafeMapping>(u => u.ClientId == mapping.ClientId && u.KeySafeId == mapping.KeySafeId);
            return (result != null);
        }
        #endregion ClientKeySafeMapping

        #region ClientMedicineCabinetMapping

        /// <summary>
        /// Returns the list of ClientMedicineCabinetMappings for a specific client
        /// </summary>
        /// <param name="clientId"> client id </param>
        /// <returns>A list of ClientMedicineCabinetMappings given for that client</returns>
        internal Task<ClientMedicineCabinetMappingCollection> GetClientMedicineCabinetMappingsByClientId(string clientId)
        {
            Logger.Debug(DEBUG_TAG, "Fetching client medicine cabinet mappings for client " + clientId);
            // All medicine cabinet mappings of one client.
            return storage.FindAndExtractObjects<SQLiteClientMedicineCabinetMapping, ClientMedicineCabinetMapping, ClientMedicineCabinetMappingCollection>(u => u.ClientId == clientId);
        }

        /// <summary>
        /// Returns the list of ClientMedicineCabinetMappings for a specific medicine cabinet
        /// </summary>
        /// <param name="medicineCabinetId"> medicine cabinet id </param>
        /// <returns>A list of ClientMedicineCabinetMappings given for that medicine cabinet</returns>
        internal Task<ClientMedicineCabinetMappingCollection> GetClientMedicineCabinetMappingsByMedicineCabinetId(string medicineCabinetId)
        {
            Logger.Debug(DEBUG_TAG, "Fetching medicine cabinet client mappings for medicine cabinet " + medicineCabinetId);
            // The reverse direction: all client mappings of one cabinet.
            return storage.FindAndExtractObjects<SQLiteClientMedicineCabinetMapping, ClientMedicineCabinetMapping, ClientMedicineCabinetMappingCollection>(u => u.MedicineCabinetId == medicineCabinetId);
        }

        /// <summary>
        /// Bulk store list of mappings. Will NOT replace any items in cache
        /// </summary>
        /// <param name="mappings"></param>
        /// <returns></returns>
        internal async Task<bool> StoreClientMedicineCabinetMappings(List<ClientMedicineCabinetMapping> mappings)
        {
            // Bulk insert with no predicate; the device count view counts distinct cabinets from
            // this table.
            await storage.BulkInsertObjects<SQLiteClientMedicineCabinetMapping, ClientMedicineCabinetMapping>(mappings);
            return true;
        }

        internal async Task<bool> RemoveClientMedicineCabinetMapping(ClientMedicineCabinetMapping mapping)
        {
            Logger.Debug(DEBUG_TAG, "Removing mapping " + mapping);
            // Matches on the pair ClientId and MedicineCabinetId.
            var result = await storage.FindAndRemoveObject<SQLiteClientMedicineCabinetMapping, ClientMedicineCabinetMapping>(u => u.ClientId == mapping.ClientId && u.MedicineCabinetId == mapping.MedicineCabinetId);
            return (result != null);
        }
        #endregion ClientMedicineCabinetMapping

        #region Views

        /// <summary>
        /// Builds one row per client with five counts, using hand-written SQL run through
        /// ExecuteRaw instead of the typed finders.
        /// </summary>
        internal Task<List<ClientsAmountOfDevicesView>> GetClientsAmountOfDevicesView()
        {
            // Each count comes from a subquery grouped by client and joined with LEFT OUTER JOIN,
            // so clients with no rows still appear, and ifnull turns their missing count into 0.
            // COUNT(DISTINCT ...) ignores duplicates: two mapping rows to the same location give
            // LocationCount 1. The lock count only takes mapping rows whose holder type and object
            // type both equal 1, and Bluetooth tags are counted by distinct SerialNumber. Table
            // and column names are plain text, so renaming a row class or property is not caught
            // by the compiler.
            var sql = $@"SELECT SQLiteClient.ObjectId AS ClientId, SQLiteClient.ExternalId AS ClientExternalId, ifnull(LockCountTable.LockCount, 0) AS LockCount, ifnull(LocationCountTable.LocationCount, 0) AS LocationCount, ifnull(KeysafeCountTable.KeysafeCount, 0) AS KeysafeCount, ifnull(MedicCountTable.MedicCount, 0) AS MedicCount, ifnull(BluetoothTagCountTable.BluetoothTagCount, 0) AS BluetoothTagCount
                                FROM SQLiteClient
                                LEFT OUTER JOIN(SELECT SQLiteRenritoObjectRenritoObjectHolderMapping.RenritoObjectHolderId, COUNT(DISTINCT SQLiteRenritoObjectRenritoObjectHolderMapping.RenritoObjectId) as LockCount
				                                FROM SQLiteRenritoObjectRenritoObjectHolderMapping
				                                WHERE SQLiteRenritoObjectRenritoObjectHolderMapping.RenritoObjectHolderType = 1 
				                                AND SQLiteRenritoObjectRenritoObjectHolderMapping.RenritoObjectType = 1
				                                GROUP BY SQLiteRenritoObjectRenritoObjectHolderMapping.RenritoObjectHolderId) LockCountTable
                                ON SQLiteClient.ObjectId = LockCountTable.RenritoObjectHolderId
                                LEFT OUTER JOIN(SELECT SQLiteClientLocationMapping.ClientId, COUNT(DISTINCT SQLiteClientLocationMapping.LocationId) as LocationCount
				                                FROM SQLiteClientLocationMapping
				                                GROUP BY SQLiteClientLocationMapping.ClientId) LocationCountTable
                                ON SQLiteClient.ObjectId = LocationCountTable.ClientId
                                LEFT OUTER JOIN(SELECT SQLiteClientKeysafeMapping.ClientId, COUNT(DISTINCT SQLiteClientKeysafeMapping.KeysafeId) as KeysafeCount
				                                FROM SQLiteClientKeysafeMapping
				                                GROUP BY SQLiteClientKeysafeMapping.ClientId) KeysafeCountTable
                                ON SQLiteClient.ObjectId = KeysafeCountTable.ClientId
                                LEFT OUTER JOIN(SELECT SQLiteClientMedicineCabinetMapping.ClientId, COUNT(DISTINCT SQLiteClientMedicineCabinetMapping.MedicineCabinetId) as MedicCount
				                                FROM SQLiteClientMedicineCabinetMapping
				                                GROUP BY SQLiteClientMedicineCabinetMapping.ClientId) MedicCountTable
                                ON SQLiteClient.ObjectId = MedicCountTable.ClientId
                                LEFT OUTER JOIN(SELECT SQLiteBluetoothTag.ClientId, COUNT(DISTINCT SQLiteBluetoothTag.SerialNumber) as BluetoothTagCount
                                                FROM SQLiteBluetoothTag
                                                GROUP BY SQLiteBluetoothTag.ClientId) BluetoothTagCountTable
                                ON SQLiteClient.ObjectId = BluetoothTagCountTable.ClientId";

            // The SQLite view row type receives the aliased columns, and the model view type is
            // what callers get; keep the aliases in step with those types.
            return storage.ExecuteRaw<SQLiteClientsAmountOfDevicesView, ClientsAmountOfDevicesView>(sql);
        }

        #endregion Views

        #region Reports
        internal Task<ReportCollection<ArrivedLockReport>> GetAllUnsynchronizedArrivedLockReports()
        {
            // Goes through the base class helper, not storage directly; the row type picks the
            // table, and the rule for what counts as unsubmitted lives in that helper.
            return base.FindAndExtractUnsubmittedReports<SQLiteArrivedLockReport, ArrivedLockReport, ReportCollection<ArrivedLockReport>>();
        }

        internal Task<ReportCollection<BatteryChangeLockReport>> GetAllUnsynchronizedBatteryChangeLockReports()
        {
            // Same helper; the battery change report table is scanned.
            return base.FindAndExtractUnsubmittedReports<SQLiteBatteryChangeLockReport, BatteryChangeLockReport, ReportCollection<BatteryChangeLockReport>>();
        }

        internal Task<ReportCollection<BatteryStatusLockReport>> GetAllUnsynchronizedBatteryStatusLockReports()
        {
            // Same helper for the battery status report table.
            return base.FindAndExtractUnsubmittedReports<SQLiteBatteryStatusLockReport, BatteryStatusLockReport, ReportCollection<BatteryStatusLockReport>>();
        }

        internal Task<ReportCollection<CommunicationFailedLockReport>> GetAllUnsynchronizedCommunicationFailedLockReports()
        {
            // Same helper for the communication failed report table.
            return base.FindAndExtractUnsubmittedReports<SQLiteCommunicationFailedLockReport, CommunicationFailedLockReport, ReportCollection<CommunicationFailedLockReport>>();
        }

        internal Task<ReportCollection<LockBlacklistInstalledVersionLockReport>> GetAllUnsynchronizedLockBlacklistInstalledVersionLockReports()
        {
            // Same helper for the blacklist installed version report table.
            return base.FindAndExtractUnsubmittedReports<SQLiteLockBlacklistInstalledVersionLockReport, LockBlacklistInstalledVersionLockReport, ReportCollection<LockBlacklistInstalledVersionLockReport>>();
        }

        internal Task<ReportCollection<KeyFileVersionLockReport>> GetAllUnsynchronizedKeyFileVersionLockReports()
        {
            // Same helper for the key file version report table.
            return base.FindAndExtractUnsubmittedReports<SQLiteKeyFileVersionLockReport, KeyFileVersionLockReport, ReportCollection<KeyFileVersionLockReport>>();
        }

        internal Task<ReportCollection<LockedLockReport>> GetAllUnsynchronizedLockedLockReports()
        {
            // Same helper for the locked report table.
            return base.FindAndExtractUnsubmittedReports<SQLiteLockedLockReport, LockedLockReport, ReportCollection<LockedLockReport>>();
        }

        internal Task<ReportCollection<SoftwareVersionLockReport>> GetAllUnsynchronizedSoftwareVersionLockReports()
        {
            // Same helper for the software version report table.
            return base.FindAndExtractUnsubmittedReports<SQLiteSoftwareVersionLockReport, SoftwareVersionLockReport, ReportCollection<SoftwareVersionLockReport>>();
        }

        internal Task<ReportCollection<UnlockedLockReport>> GetAllUnsynchronizedUnlockedLockReports()
        {
            // Same helper for the unlocked report table.
            return base.FindAndExtractUnsubmittedReports<SQLiteUnlockedLockReport, UnlockedLockReport, ReportCollection<UnlockedLockReport>>();
        }

        internal Task<ReportCollection<UploadLogFileLockReport>> GetAllUnsynchronizedUploadLogFileLockReports()
        {
            // Same helper for the upload log file report table.
            return base.FindAndExtractUnsubmittedReports<SQLiteUploadLogFileLockReport, UploadLogFileLockReport, ReportCollection<UploadLogFileLockReport>>();
        }

        internal Task<ReportCollection<UploadCountersLockReport>> GetAllUnsynchronizedUploadCountersLockReports()
        {
            // Same helper for the upload counters report table.
            return base.FindAndExtractUnsubmittedReports<SQLiteUploadCountersLockReport, UploadCountersLockReport, ReportCollection<UploadCountersLockReport>>();
        }

        internal Task<ReportCollection<UploadLockDataLockReport>> GetAllUnsynchronizedUploadLockDataLockReports()
        {
            // Same helper for the upload lock data report table.
            return base.FindAndExtractUnsubmittedReports<SQLiteUploadLockDataLockReport, UploadLockDataLockReport, ReportCollection<UploadLockDataLockReport>>();
        }

        internal Task<ReportCollection<UploadParametersLockReport>> GetAllUnsynchronizedUploadParametersLockReports()
        {
            // Same helper for the upload parameters report table.
            return base.FindAndExtractUnsubmittedReports<SQLiteUploadParametersLockReport, UploadParametersLockReport, ReportCollection<UploadParametersLockReport>>();
        }

        internal Task<ReportCollection<UploadSeedsLockReport>> GetAllUnsynchronizedUploadSeedsLockReports()
        {
            // Same helper for the upload seeds report table.
            return base.FindAndExtractUnsubmittedReports<SQLiteUploadSeedsLockReport, UploadSeedsLockReport, ReportCollection<UploadSeedsLockReport>>();
        }

        internal Task<ReportCollection<WentLockReport>> GetAllUnsynchronizedWentLockReports()
        {
            // Same helper for the went report table.
            return base.FindAndExtractUnsubmittedReports<SQLiteWentLockReport, WentLockReport, ReportCollection<WentLockReport>>();
        }

        internal Task<ReportCollection<PassthruUsedLockReport>> GetAllUnsynchronizedPassthruUsedLockReports()
        {
            // Same helper for the passthru used report table.
            return base.FindAndExtractUnsubmittedReports<SQLitePassthruUsedLockReport, PassthruUsedLockReport, ReportCollection<PassthruUsedLockReport>>();
        }

        internal Task<ReportCollection<OfflinePassthruUsedLockReport>> GetAllUnsynchronizedOfflinePassthruUsedLockReports()
        {
            // Same helper for the offline passthru used report table.
            return base.FindAndExtractUnsubmittedReports<SQLiteOfflinePassthruUsedLockReport, OfflinePassthruUsedLockReport, ReportCollection<OfflinePassthruUsedLockReport>>();
        }

        internal Task<ReportCollection<IsBatteryPoweredLockReport>> GetAllUnsynchronizedIsBatteryPoweredLockReports()
        {
            // Same helper for the battery powered report table.
            return base.FindAndExtractUnsubmittedReports<SQLiteIsBatteryPoweredLockReport, IsBatteryPoweredLockReport, ReportCollection<IsBatteryPoweredLockReport>>();
        }

        internal Task<ReportCollection<TemperatureValueLockReport>> GetAllUnsynchronizedTemperatureValueLockReports()
        {
            // Same helper for the temperature value report table.
            return base.FindAndExtractUnsubmittedReports<SQLiteTemperatureValueLockReport, TemperatureValueLockReport, ReportCollection<TemperatureValueLockReport>>();
        }

        /// <summary>
        /// The method names from here down end in Report, singular, unlike the plural names above,
        /// so callers searching for the plural form will not find them.
        /// </summary>
        internal Task<ReportCollection<RequiresLiftedDoorHandleBeforeLockingLockReport>> GetAllUnsynchronizedRequiresLiftedDoorHandleBeforeLockingLockReport()
        {
            // Same helper for the lifted door handle report table.
            return base.FindAndExtractUnsubmittedReports<SQLiteRequiresLiftedDoorHandleBeforeLockingLockReport, RequiresLiftedDoorHandleBeforeLockingLockReport, ReportCollection<RequiresLiftedDoorHandleBeforeLockingLockReport>>();
        }

        internal Task<ReportCollection<SluggishDoorLockReport>> GetAllUnsynchronizedSluggishDoorLockReport()
        {
            // Same helper for the sluggish door report table.
            return base.FindAndExtractUnsubmittedReports<SQLiteSluggishDoorLockReport, SluggishDoorLockReport, ReportCollection<SluggishDoorLockReport>>();
        }

        internal Task<ReportCollection<LatchboltLockReport>> GetAllUnsynchronizedLatchboltLockReport()
        {
            // Same helper for the latchbolt report table.
            return base.FindAndExtractUnsubmittedReports<SQLiteLatchboltLockReport, LatchboltLockReport, ReportCollection<LatchboltLockReport>>();
        }

        internal Task<ReportCollection<SoftwareUpdateStartedLockReport>> GetAllUnsynchronizedSoftwareUpdateStartedLockReport()
        {
            // Same helper for the software update started report table.
            return base.FindAndExtractUnsubmittedReports<SQLiteSoftwareUpdateStartedLockReport, SoftwareUpdateStartedLockReport, ReportCollection<SoftwareUpdateStartedLockReport>>();
        }

        internal Task<ReportCollection<SoftwareUpdateEndedLockReport>> GetAllUnsynchronizedSoftwareUpdateEndedLockReport()
        {
            // Same helper for the software update ended report table.
            return base.FindAndExtractUnsubmittedReports<SQLiteSoftwareUpdateEndedLockReport, SoftwareUpdateEndedLockReport, ReportCollection<SoftwareUpdateEndedLockReport>>();
        }

        internal Task<ReportCollection<SoftwareUpdateAbortedLockReport>> GetAllUnsynchronizedSoftwareUpdateAbortedLockReport()
        {
            // Same helper for the software update aborted report table.
            return base.FindAndExtractUnsubmittedReports<SQLiteSoftwareUpdateAbortedLockReport, SoftwareUpdateAbortedLockReport, ReportCollection<SoftwareUpdateAbortedLockReport>>();
        }

        internal Task<ReportCollection<B3FotaFirmwareAppliedLockReport>> GetAllUnsynchronizedB3FotaFirmwareAppliedLockReport()
        {
            // Same helper for the B3 firmware applied report table.
            return base.FindAndExtractUnsubmittedReports<SQLiteB3FotaFirmwareAppliedLockReport, B3FotaFirmwareAppliedLockReport, ReportCollection<B3FotaFirmwareAppliedLockReport>>();
        }

        internal Task<ReportCollection<B3FotaSessionEndedLockReport>> GetAllUnsynchronizedB3FotaSessionEndedLockReport()
        {
            // Same helper for the B3 session ended report table.
            return base.FindAndExtractUnsubmittedReports<SQLiteB3FotaSessionEndedLockReport, B3FotaSessionEndedLockReport, ReportCollection<B3FotaSessionEndedLockReport>>();
        }

        internal Task<ReportCollection<B3FotaSupportedLockReport>> GetAllUnsynchronizedB3FotaSupportedLockReport()
        {
            // Same helper for the B3 supported report table.
            return base.FindAndExtractUnsubmittedReports<SQLiteB3FotaSupportedLockReport, B3FotaSupportedLockReport, ReportCollection<B3FotaSupportedLockReport>>();
        }

        internal Task<ReportCollection<BootloaderVersionLockReport>> GetAllUnsynchronizedBootloaderVersionLockReport()
        {
            // Same helper for the bootloader version report table.
            return base.FindAndExtractUnsubmittedReports<SQLiteBootloaderVersionLockReport, BootloaderVersionLockReport, ReportCollection<BootloaderVersionLockReport>>();
        }

        internal Task<ReportCollection<MeasuringEnergyCostSupportedLockReport>> GetAllUnsynchronizedMeasuringEnergyCostSupportedLockReport()
        {
            // Same helper for the energy cost support report table.
            return base.FindAndExtractUnsubmittedReports<SQLiteMeasuringEnergyCostSupportedLockReport, MeasuringEnergyCostSupportedLockReport, ReportCollection<MeasuringEnergyCostSupportedLockReport>>();
        }

        internal Task<ReportCollection<BatteryResistorSupportedLockReport>> GetAllUnsynchronizedBatteryResistorSupportedLockReport()
        {
            // Same helper for the battery resistor support report table.
            return base.FindAndExtractUnsubmittedReports<SQLiteBatteryResistorSupportedLockReport, BatteryResistorSupportedLockReport, ReportCollection<BatteryResistorSupportedLockReport>>();
        }

        internal Task<ReportCollection<FirmwareTransferLockReport>> GetAllUnsynchronizedFirmwareTransferLockReport()
        {
            // Same helper for the firmware transfer report table.
            return base.FindAndExtractUnsubmittedReports<SQLiteFirmwareTransferLockReport, FirmwareTransferLockReport, ReportCollection<FirmwareTransferLockReport>>();
        }

        internal Task<ReportCollection<HardwareVersionLockReport>> GetAllUnsynchronizedHardwareVersionLockReport()
        {
            // Same helper for the hardware version report table, the last of the report tables
            // that ClearDatabase wipes.
            return base.FindAndExtractUnsubmittedReports<SQLiteHardwareVersionLockReport, HardwareVersionLockReport, ReportCollection<HardwareVersionLockReport>>();
        }
        #endregion
    }
}
