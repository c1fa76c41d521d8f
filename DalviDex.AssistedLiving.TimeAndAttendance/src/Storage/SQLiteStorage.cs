/*
 * Wraps the inherited SQLite storage layer with typed store, lookup and delete operations for the
 * time-and-attendance records: NFC tags, services, resource tasks and their categories,
 * ordered-service mappings, specified time categories, performed specified times, planned
 * workshifts, planned client and resource activities, and activity comments. Store and lookup
 * methods pair a model type with its SQLite row type and hand the call to the shared storage
 * object inherited from the base class. Bulk lists go through list-based store helpers, while
 * single records are wrapped in one-element collections so they can take the same list-based path.
 * Lookups filter rows by id or by a linking column and extract model objects from the matching
 * rows. A separate preferences entry tracks the stored database version, which Initialize brings
 * up to the value built into this code.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;
using SharedCore;
using SharedCore.Device;
using SharedCore.Logging;
using SharedCore.Storage;
using SharedCore.Storage.BaseSQLite;
using Xamarin.Forms;
using DalviDex.AssistedLiving.DigitalKey.Model;
using DalviDex.AssistedLiving.Storage.SQLite.Model;
using DalviDex.AssistedLiving.TimeAndAttendance.Storage.SQLite.Model;
using static System.String;
using SharedEssentials = SharedCore.Device.SharedEssentials;

namespace DalviDex.AssistedLiving.TimeAndAttendance.Storage
{
    using Storage = DalviDex.AssistedLiving.TimeAndAttendance.Storage;
    using DigitalKey = DalviDex.AssistedLiving.DigitalKey;
    using TimeAndAttendance = DalviDex.AssistedLiving.TimeAndAttendance;

    /// <summary>
    ///     SQLite storage
    /// </summary>
    internal partial class SQLiteStorage : DalviDex.AssistedLiving.DigitalKey.Storage.SQLiteStorage
    {
        #region private properites

        /// <summary>
        ///     Debug tag
        /// </summary>
        private const string DEBUG_TAG = "SQLiteStorage";

        #endregion

        /// <summary>
        ///     Constructor
        /// </summary>
        /// <param name="baseSQLiteStorage"></param>
        public SQLiteStorage(IBaseSQLiteStorage baseSQLiteStorage)
            : base(baseSQLiteStorage)
        {
            // The base constructor runs before this body, so the inherited storage member is read
            // after base initialisation; the log records whether it reports encryption.
            Logger.Debug(DEBUG_TAG, $"Creating TimeAndAttendance storage. UseEncryption={this.storage.IsEncrypted}");
        }

        /// <summary>
        ///     Checks the stored DB version and updates it to this build's DB version if it differs.
        /// </summary>
        /// <returns></returns>
        internal Task<bool> Initialize()
        {
            // Reads the version string stored under the "TellaRenStorage" preferences group. A
            // missing key yields the empty default rather than null.
            var version = SharedEssentials.GetPreferences.Get("StorageVersion", Empty,
                "TellaRenStorage");
            if (!IsNullOrEmpty(version) && version != "1.23.0.1")
            {
                // The log records both values before the stored one is replaced; no schema or data
                // migration happens here, only the preference value changes.
                Logger.Info(DEBUG_TAG,
                    "Fetched DB version (" + version + ") is different from this build's DB version (1.23.0.1)");
                //Activate for versioning
                SharedEssentials.GetPreferences.Set("StorageVersion", "1.23.0.1",
                     "TellaRenStorage");
            }

            // The work is synchronous, so an already-completed task is returned, and its result is
            // true in every case, whether or not the version was changed.
            return Task.FromResult(true);
        }

        #region NFC


        /// <summary>
        ///     Clears all information about client.
        /// </summary>
        /// <returns></returns>
        internal async Task<bool> ClearDatabase()
        {
            // Delegates schema removal entirely to the shared storage object and passes its
            // boolean result straight back.
            return await storage.RemoveDatabaseSchemaAsync();
        }

        /// <summary>
        ///     Clears all cache data
        /// </summary>
        /// <returns></returns>
        internal async Task<Boolean> ClearCacheData()
        {
            //Remove other data
            await storage.RemoveAllRecordsFromTableAsync<Storage.SQLite.Model.SQLiteService>();
            // Each removal is awaited before the next starts, so the tables are emptied one after
            // another rather than in parallel; an exception from any step stops the sequence and
            // leaves the later tables untouched.
            await storage.RemoveAllRecordsFromTableAsync<Storage.SQLite.Model.SQLiteNfcTag>();
            await storage.RemoveAllRecordsFromTableAsync<Storage.SQLite.Model.SQLiteResourceTask>();
            await storage.RemoveAllRecordsFromTableAsync<Storage.SQLite.Model.SQLiteSpecifiedTimeCategory>();
            await storage.RemoveAllRecordsFromTableAsync<Storage.SQLite.Model.SQLitePerformedSpecifiedTime>();
            await storage.RemoveAllRecordsFromTableAsync<Storage.SQLite.Model.SQLitePlannedWorkshift>();
            await storage.RemoveAllRecordsFromTableAsync<Storage.SQLite.Model.SQLitePlannedClientActivity>();
            await storage.RemoveAllRecordsFromTableAsync<Storage.SQLite.Model.SQLitePlannedResourceActivity>();
            await storage.RemoveAllRecordsFromTableAsync<Storage.SQLite.Model.SQLiteClientOrderedServiceMapping>();
            await storage.RemoveAllRecordsFromTableAsync<Storage.SQLite.Model.SQLitePlannedClientActivityComment>();

            // True is returned once all ten removals have completed; the helpers' own results are
            // not inspected, so the value only signals that no exception was thrown.
            return true;
        }

        /// <summary>
        /// Stores a collection of NFC tags through the extraction-based list helper and reports
        /// that helper's result.
        /// </summary>
        internal async Task<bool> StoreNFCTags(Model.NfcTagCollection nfcTags)
        {
            // A null or empty collection returns false without calling storage, so by the return
            // value alone a caller cannot tell an empty input from a failed store.
            if (nfcTags == null || nfcTags.Count == 0)
            {
                return false;
            }

            return await storage.StoreObjectListWithExtraction<Storage.SQLite.Model.SQLiteNfcTag, Model.NfcTag>(nfcTags);
        }

        /// <summary>
        /// Looks up a single tag whose ObjectId equals the given id; the predicate goes to the
        /// storage helper, which extracts the model object from the matching row.
        /// </summary>
        internal Task<Model.NfcTag> GetNFCTagByObjectId(string id)
        {
            Logger.Debug(DEBUG_TAG, $"Getting NFCTag by ObjectId {id}");
            return storage.FindAndExtractObject<SQLiteNfcTag, Model.NfcTag>(nfcTag => nfcTag.ObjectId == id);
        }

        /// <summary>
        /// Single-result lookup comparing the tag's ClientId with the given client id.
        /// </summary>
        internal Task<Model.NfcTag> GetNFCTagForClient(string clientId)
        {
            Logger.Debug(DEBUG_TAG, $"Getting NFCTag for Client {clientId}");
            return storage.FindAndExtractObject<SQLiteNfcTag, Model.NfcTag>(nfcTag => nfcTag.ClientId == clientId);
        }

        /// <summary>
        /// Single-result lookup comparing the tag's SerialNumber with the given value.
        /// </summary>
        internal Task<Model.NfcTag> GetNFCTagBySerialnumber(string serialnumber)
        {
            Logger.Debug(DEBUG_TAG, $"Getting NFCTag by serialnumber {serialnumber}");
            return storage.FindAndExtractObject<SQLiteNfcTag, Model.NfcTag>(nfcTag => nfcTag.SerialNumber == serialnumber);
        }

        /// <summary>
        /// The log text calls the value an Identifier, but the filter compares it with the
        /// DeviceAddress column.
        /// </summary>
        internal Task<Model.NfcTag> GetNFCTagByDeviceAddress(string deviceAddress)
        {
            Logger.Debug(DEBUG_TAG, $"Getting NFCTag by Identifier {deviceAddress}");
            return storage.FindAndExtractObject<SQLiteNfcTag, Model.NfcTag>(nfcTag => nfcTag.DeviceAddress == deviceAddress);
        }

        #endregion

        #region Services

        /// <summary>
        /// Hands the whole service list to the optional-delete list helper with SQLiteService as
        /// the row type; the same helper backs the other reference-data stores in this class.
        /// </summary>
        internal async Task<bool> StoreServices(List<Model.Service> services)
        {
            return await storage.StoreObjectListWithOptionalDelete<SQLiteService, Model.Service>(services);
        }



        /// <summary>
        /// Uses the id-based overload of the lookup helper rather than a predicate, unlike the NFC
        /// tag lookups.
        /// </summary>
        internal Task<Model.Service> GetServiceById(string serviceId)
        {
            Logger.Debug(DEBUG_TAG, $"Getting service for id {serviceId}");
            return storage.FindAndExtractObject<SQLiteService, Model.Service>(serviceId);
        }

        /// <summary>
        /// Reads every service row and gathers them into a ServiceCollection; the third type
        /// argument tells the helper which collection type to build.
        /// </summary>
        internal Task<Model.ServiceCollection> GetAllServices()
        {
            Logger.Debug(DEBUG_TAG, "Getting all services");
            return storage.FindAndExtractObjects<SQLiteService, Model.Service, Model.ServiceCollection>();
        }

        #endregion

        #region Resource tasks

        internal async Task<bool> StoreResourceTasks(List<Model.ResourceTask> resourceTasks)
        {
            // Same optional-delete list helper as services, with SQLiteResourceTask as the row
            // type.
            return await storage.StoreObjectListWithOptionalDelete<SQLiteResourceTask, Model.ResourceTask>(resourceTasks);
        }
        internal Task<Model.ResourceTask> GetResourceTaskById(string id)
        {
            Logger.Debug(DEBUG_TAG, $"Getting ResourceTask for id {id}");
            // Id-based lookup, matching the pattern used for services.
            return storage.FindAndExtractObject<SQLiteResourceTask, Model.ResourceTask>(id);
        }

        internal Task<Model.ResourceTaskCollection> GetAllResourceTasks()
        {
            Logger.Debug(DEBUG_TAG, "Getting all ResourceTasks");
            // Returns all resource task rows gathered into a ResourceTaskCollection.
            return storage.FindAndExtractObjects<SQLiteResourceTask, Model.ResourceTask, Model.ResourceTaskCollection>();
        }

        #endregion

        #region Resource task categories

        internal async Task<bool> StoreResourceTaskCategories(List<Model.ResourceTaskCategory> resourceTaskCategories)
        {
            // Stores the category list through the same optional-delete helper used for services
            // and resource tasks.
            return await storage.StoreObjectListWithOptionalDelete<SQLiteResourceTaskCategory, Model.ResourceTaskCategory>(resourceTaskCategories);
        }

        #endregion

        #region Orderd services

        /// <summary>
        ///     Obtains client ordered services history list
        /// </summary>
        /// <param name="clientId">client id</param>
        /// <returns></returns>
        internal Task<Model.ClientOrderedServiceMappingCollection> GetClientOrderedServiceMappingsByClientId(string clientId)
        {
            Logger.Debug(DEBUG_TAG, "Getting Client OrderedServices mappings");
            // Filters mapping rows on ClientId, so the returned collection holds the mappings
            // stored for that client.
            return storage.FindAndExtractObjects<SQLiteClientOrderedServiceMapping, Model.ClientOrderedServiceMapping, Model.ClientOrderedServiceMappingCollection>(map => map.ClientId == clientId);
        }

        /// <summary>
        ///     Store client orderd services
        /// </summary>
        /// <param name="orderdServiceMappings"></param>
        /// <returns></returns>
        internal async Task<bool> StoreClientOrderedServiceMappings(
            List<Model.ClientOrderedServiceMapping> orderdServiceMappings)
        {
            //Normal storing
            return await storage.StoreObjectListWithOptionalDelete<SQLiteClientOrderedServiceMapping, Model.ClientOrderedServiceMapping>(orderdServiceMappings);
        }

        /// <summary>
        ///     Remove a ordered service
        /// </summary>
        /// <param name="mapping">mapping to remove</param>
        /// <returns></returns>
        internal async Task<bool> RemoveClientOrderedServiceMapping(Model.ClientOrderedServiceMapping mapping)
        {
            // Passes the model object itself, typed with its SQLite row type, to the removal
            // helper and returns that helper's result.
            return await storage.RemoveObject<SQLiteClientOrderedServiceMapping, Model.ClientOrderedServiceMapping>(mapping);
        }

        /// <summary>
        ///     Remove ordered services
        /// </summary>
        /// <param name="orderdServiceMappings"></param>
        /// <returns></returns>
        internal async Task<bool> RemoveClientOrderedServiceMappings(
            List<Model.ClientOrderedServiceMapping> orderdServiceMappings)
        {
            // Mappings are removed one at a time, each awaited in turn, and their individual
            // results are discarded. An empty list makes no calls, and a null list throws when the
            // loop starts.
            foreach (var mapping in orderdServiceMappings) await RemoveClientOrderedServiceMapping(mapping);

            // True only means the loop finished; it does not reflect whether each removal
            // succeeded.
            return true;
        }

        #endregion

        #region ServiceCategories

        internal async Task<bool> StoreServiceCategories(List<Model.ServiceCategory> serviceCategories)
        {
            // Category list stored through the optional-delete helper with SQLiteServiceCategory
            // as the row type.
            return await storage.StoreObjectListWithOptionalDelete<SQLiteServiceCategory, Model.ServiceCategory>(serviceCategories);
        }
        #endregion

        #region Specified time categories

        internal async Task<bool> StoreSpecifiedTimeCategories(List<Model.SpecifiedTimeCategory> specifiedTimeCategories)
        {
            // Stores specified time categories through the optional-delete list helper.
            return await storage.StoreObjectListWithOptionalDelete<SQLiteSpecifiedTimeCategory, Model.SpecifiedTimeCategory>(specifiedTimeCategories);
        }
        internal Task<Model.SpecifiedTimeCategory> GetSpecifiedTimeCategoryById(string id)
        {
            Logger.Debug(DEBUG_TAG, $"Getting SpecifiedTimeCategory by id {id}");
            // Matches on ObjectId through a predicate rather than the id-based overload used for
            // services.
            return storage.FindAndExtractObject<SQLiteSpecifiedTimeCategory, Model.SpecifiedTimeCategory>(specifiedTimeCategory => specifiedTimeCategory.ObjectId == id);
        }

        internal Task<Model.SpecifiedTimeCategoryCollection> GetAllSpecifiedTimeCategories()
        {
            Logger.Debug(DEBUG_TAG, "Getting all SpecifiedTimeCategories");
            // Returns every specified time category row gathered into its collection type.
            return storage.FindAndExtractObjects<SQLiteSpecifiedTimeCategory, Model.SpecifiedTimeCategory, Model.SpecifiedTimeCategoryCollection>();
        }

        #endregion

        #region PerformedSpecifiedTimes

        internal async Task<bool> StorePerformedSpecifiedTime(Model.PerformedSpecifiedTime specifiedTime)
        {
            // The single record is wrapped in a one-element collection so the plain list-store
            // helper can be used; unlike the reference-data stores, this call uses the variant
            // without optional delete.
            return await storage.StoreObjectList<SQLitePerformedSpecifiedTime, Model.PerformedSpecifiedTime>(new Model.PerformedSpecifiedTimeCollection { specifiedTime });
        }


        internal Task<Model.PerformedSpecifiedTime> GetPerformedSpecifiedTimeById(string id)
        {
            Logger.Debug(DEBUG_TAG, $"Getting SpecifiedTime by id {id}");
            // Single-result lookup matching the record's ObjectId.
            return storage.FindAndExtractObject<SQLitePerformedSpecifiedTime, Model.PerformedSpecifiedTime>(specifiedTime => specifiedTime.ObjectId == id);
        }

        internal Task<Model.PerformedSpecifiedTimeCollection> GetPerformedSpecifiedTimesByPerformedClientActivityId(string id)
        {
            Logger.Debug(DEBUG_TAG, $"Getting SpecifiedTime for ClientActivityId {id}");
            // Returns every performed specified time whose PerformedClientActivityId equals the
            // given id, so one client activity can yield several entries.
            return storage.FindAndExtractObjects<SQLitePerformedSpecifiedTime, Model.PerformedSpecifiedTime, Model.PerformedSpecifiedTimeCollection>(specifiedTime => specifiedTime.PerformedClientActivityId == id);
        }


        internal async Task<Boolean> RemovePerformedSpecifiedTimeById(string id)
        {
            // Deletes by id through the generic helper, with the model type given alongside the
            // row type.
            return await storage.RemoveObjectById<SQLitePerformedSpecifiedTime, Model.PerformedSpecifiedTime>(id);
        }


        internal async Task<int> RemovePerformedSpecifiedTimesByPerformedClientActivityId(string id)
        {
            // The column is named by string, so it must match the SQLite row's
            // PerformedClientActivityId column; renaming that property without updating this
            // string would stop rows matching. The helper's integer result is passed back
            // unchanged.
            return await storage.RemoveObjectsByColumnValue<SQLitePerformedSpecifiedTime>("PerformedClientActivityId", id);
        }

        #endregion

        #region PlannedWorkshifts

        /// <summary>
        ///     Removal of PlannedWorkishift is not required, since the model impliments IArchivable
        /// </summary>
        /// <param name="plannedWorkshift"></param>
        /// <returns></returns>
        internal async Task<bool> StorePlannedWorkshift(Model.PlannedWorkshift plannedWorkshift)
        {
            // Wraps the one workshift in a one-element collection so the list-based store helper
            // can take it.
            return await storage.StoreObjectList<SQLitePlannedWorkshift, Model.PlannedWorkshift>(
                    new Model.PlannedWorkshiftCollection { plannedWorkshift });
        }


        internal async Task<Model.PlannedWorkshiftCollection> GetPlannedWorkshiftsByResourceId(string resourceId)
        {
            // Filters workshifts on ResourceId and returns the awaited collection for that
            // resource.
            return await storage.FindAndExtractObjects<SQLitePlannedWorkshift, Model.PlannedWorkshift, Model.PlannedWorkshiftCollection>(activity => activity.ResourceId == resourceId);
        }

        internal Task<Model.PlannedWorkshift> GetPlannedWorkshiftsById(string plannedWorkshiftId)
        {
            Logger.Debug(DEBUG_TAG, $"Getting planned workshifts by id {plannedWorkshiftId}");
            // Despite the plural in its name, this returns a single workshift matched on ObjectId.
            return storage.FindAndExtractObject<SQLitePlannedWorkshift, Model.PlannedWorkshift>(workshift =>
                workshift.ObjectId == plannedWorkshiftId);
        }

        internal Task<Model.PlannedWorkshiftCollection> GetAllPlannedWorkshifts()
        {
            Logger.Debug(DEBUG_TAG, "Getting all planned workshifts");
            // Returns every planned workshift row gathered into its collection type.
            return storage.FindAndExtractObjects<SQLitePlannedWorkshift, Model.PlannedWorkshift, Model.PlannedWorkshiftCollection>();
        }

        internal async Task<bool> RemovePlannedWorkshiftById(string plannedWorkshiftId)
        {
            // Deletes one workshift by id and returns the helper's boolean result.
            return await storage.RemoveObjectById<SQLitePlannedWorkshift, Model.PlannedWorkshift>(plannedWorkshiftId);
        }

        #endregion

        #region PlannedClientActivities

        internal async Task<bool> StorePlannedClientActivity(Model.PlannedClientActivity plannedClientActivity)
        {
            // Same one-element wrapping as for workshifts, so a single activity goes through the
            // list-store helper.
            return await storage.StoreObjectList<SQLitePlannedClientActivity, Model.PlannedClientActivity>(
                new Model.PlannedClientActivityCollection { plannedClientActivity });
        }

        internal Task<Model.PlannedClientActivity> GetPlannedClientActivityById(string plannedClientActivityId)
        {
            Logger.Debug(DEBUG_TAG, $"Getting planned client activity by Id {plannedClientActivityId}");
            // Id-based lookup of one planned client activity.
            return storage.FindAndExtractObject<SQLitePlannedClientActivity, Model.PlannedClientActivity>(plannedClientActivityId);
        }



        internal Task<Model.PlannedClientActivityCollection> GetPlannedClientActivitiesByPlannedWorkshiftId(
            string plannedWorkshiftId)
        {
            Logger.Debug(DEBUG_TAG,
                $"Getting planned client activities by planned workshift id {plannedWorkshiftId}");
            // The activity's WorkshiftId column links it to its workshift, so this returns all
            // client activities planned in that shift.
            return storage.FindAndExtractObjects<SQLitePlannedClientActivity, Model.PlannedClientActivity, Model.PlannedClientActivityCollection>(activity => activity.WorkshiftId == plannedWorkshiftId);
        }

        internal async Task<bool> RemovePlannedClientActivityById(string id)
        {
            // Deletes one planned client activity by id and returns the helper's result.
            return await storage.RemoveObjectById<SQLitePlannedClientActivity, Model.PlannedClientActivity>(id);
        }

        #endregion

        #region PlannedResourceActivities



        internal async Task<bool> StorePlannedResourceActivity(Model.PlannedResourceActivity plannedResourceActivity)
        {
            // Single resource activity wrapped in a one-element collection for the list-store
            // helper.
            return await storage.StoreObjectList<SQLitePlannedResourceActivity, Model.PlannedResourceActivity>(
                    new Model.PlannedResourceActivityCollection { plannedResourceActivity });
        }

        internal Task<Model.PlannedResourceActivity> GetPlannedResourceActivityById(string plannedResourceActivityId)
        {
            Logger.Debug(DEBUG_TAG, $"Getting planned resource activity by Id {plannedResourceActivityId}");
            // Id-based lookup of one planned resource activity.
            return storage.FindAndExtractObject<SQLitePlannedResourceActivity, Model.PlannedResourceActivity>(plannedResourceActivityId);
        }


        internal async Task<Model.PlannedResourceActivityCollection> GetPlannedResourceActivitiesByPlannedWorkshiftId(
            string plannedWorkshiftId)
        {

            // Filters resource activities on WorkshiftId, matching the client-activity query for
            // the same shift.
            return await storage.FindAndExtractObjects<SQLitePlannedResourceActivity, Model.PlannedResourceActivity, Model.PlannedResourceActivityCollection>(activity => activity.WorkshiftId == plannedWorkshiftId);
        }

        internal async Task<bool> RemovePlannedResourceActivityById(string id)
        {
            // Deletes one planned resource activity by id and returns the helper's result.
            return await storage.RemoveObjectById<SQLitePlannedResourceActivity, Model.PlannedResourceActivity>(id);
        }

        #endregion

        #region PlannedClientActivityComments

        internal async Task<int> RemoveAllPlannedClientActivityCommentsByPlannedClientActivityId(string plannedClientActivityId)
        {
            // Removes every comment row whose PlannedClientActivityId column equals the given id;
            // the column is named by string and must match the SQLite row's column, and the
            // helper's integer result is returned as is.
            return await storage.RemoveObjectsByColumnValue<SQLitePlannedClientActivityComment>("PlannedClientActivityId", plannedClientActivityId);
        }

        #endregion


    }
}
