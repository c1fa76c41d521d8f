/*
 * Wraps a time-and-attendance SQLite storage behind one manager that inherits from the digital key
 * model manager and hides the parent's Storage property with its own. Most methods forward a
 * single call to Storage and return its value or task, while a few add logic of their own.
 * Activity removals cascade to child rows only after the parent row delete reports success, and
 * ordered-service mappings are reconciled against a new service set. Reports are routed to
 * per-type tables by runtime type. Clearing data also resets DataSyncedTime through the inherited
 * settings manager.
 */
using SharedCore.Settings.Model;
using SharedCore.Storage.BaseSQLite;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using DalviDex.AssistedLiving.Authorization;
using DalviDex.AssistedLiving.DigitalKey.Authorization;
using DalviDex.AssistedLiving.Settings;
using DalviDex.AssistedLiving.TimeAndAttendance.Model.Reports;
using DalviDex.AssistedLiving.TimeAndAttendance.Storage;

namespace DalviDex.AssistedLiving.TimeAndAttendance.Model
{
    /// <summary>
    /// Members declared here use the derived Storage below; members inherited from the base class
    /// keep using whatever storage the base class holds.
    /// </summary>
    public class ModelManager : DigitalKey.Model.ModelManager
    {
        const string DEBUG_TAG = nameof(ModelManager);
        /// <summary>
        /// Declared with new, so it hides the parent's Storage rather than overriding it: code
        /// typed against the base class still sees the base storage. The private setter means only
        /// the constructor assigns it.
        /// </summary>
        internal new SQLiteStorage Storage { get; private set; }

        /// <summary>
        /// The same baseSQLiteStorage instance goes both to the base constructor and into the
        /// SQLiteStorage created here, so parent and child storage are built from one base storage
        /// object.
        /// </summary>
        public ModelManager(IBaseSQLiteStorage baseSQLiteStorage,
                            SharedCore.Settings.ISettingsManager settings,
                            ICommonAssistedLivingAuthorization authorization)
            : base(baseSQLiteStorage, settings, authorization, null)
        {
            // The model manager here takes care of overriding the storage of the parent with a new storage that builds upon its tables.
            Storage = new SQLiteStorage(baseSQLiteStorage);
        }

        /// <summary>
        /// Hides the base Initialize with new, so which method runs depends on the static type of
        /// the reference. Calling it through this class prepares only the derived storage, and the
        /// bool is whatever Storage.Initialize reports.
        /// </summary>
        internal new Task<bool> Initialize()
        {
            return Storage.Initialize();
        }

        #region General 

        // Implementation-specific
        internal async Task<bool> ClearAllData()
        {
            // The wipe runs first, and the sync setting is touched only when it succeeds.
            var clearSuccessful = await Storage.ClearDatabase();
            if (clearSuccessful)
            {
                // DateTime.MinValue has Unspecified kind, so ToUniversalTime treats it as local
                // time; a conversion that would go below the minimum is clamped back to MinValue.
                // Either way the stored sync time becomes the earliest representable instant.
                await settingsManager.UpdateCoreSetting(AssistedLivingSettingTypes.DataSyncedTime, DateTime.MinValue.ToUniversalTime());
                return true;
            }
            // On a failed clear the settings are left as they were, so the stored sync time still
            // reflects the data that remains.
            return false;
        }

        // Implementation-specific
        internal async Task<bool> ClearCacheData()
        {
            // Same pattern as ClearAllData, but only cached data is removed; the sync time is
            // reset only when this call reports success.
            var clearSuccessful = await Storage.ClearCacheData();
            if (clearSuccessful)
            {
                await settingsManager.UpdateCoreSetting(AssistedLivingSettingTypes.DataSyncedTime, DateTime.MinValue.ToUniversalTime());
                return true;
            }
            return false;
        }
        #endregion

        #region NFC Tags
        internal async Task StoreNFCTags(NfcTagCollection nfcTags)
        {
            var saveSuccessful = await Storage.StoreNFCTags(nfcTags);
        }

        internal async Task<NfcTag> GetNFCTagForClient(string clientId)
        {
            var nfcTag = await Storage.GetNFCTagForClient(clientId);
            return nfcTag;
        }

        /// <summary>
        /// The identifier argument is looked up against the tag's device address in storage, not
        /// against its object id.
        /// </summary>
        internal async Task<NfcTag> GetNFCTagByIdentifier(string identifier)
        {
            var nfcTag = await Storage.GetNFCTagByDeviceAddress(identifier);
            return nfcTag;
        }
        #endregion

        #region Resource Tasks
        /// <summary>
        /// Methods written without async, like this one, hand back the storage task directly, so an
        /// exception thrown synchronously by the storage call reaches the caller at call time
        /// instead of inside the returned task.
        /// </summary>
        internal Task<ResourceTask> GetResourceTaskById(string resourceTaskId)
        {
            return Storage.GetResourceTaskById(resourceTaskId);
        }

        internal async Task StoreResourceTasks(ResourceTaskCollection resourceTasks)
        {
            var saveSuccessful = await Storage.StoreResourceTasks(resourceTasks);
        }

        internal Task<ResourceTaskCollection> GetAllResourceTasks()
        {
            return Storage.GetAllResourceTasks();
        }

        internal async Task StoreResourceTaskCategories(ResourceTaskCategoryCollection resourceTaskCategories)
        {
            var saveSuccessful = await Storage.StoreResourceTaskCategories(resourceTaskCategories);
        }
        #endregion

        #region Services
        internal async Task StoreServices(ServiceCollection services)
        {
            var saveSuccessful = await Storage.StoreServices(services);
        }

        internal async Task<Service> GetServiceById(string serviceId)
        {
            var service = await Storage.GetServiceById(serviceId);
            return service;
        }

        internal async Task<ServiceCollection> GetAllServices()
        {
            var services = await Storage.GetAllServices();
            return services;
        }

        /// <summary>
        /// Builds the client's ordered services in two steps: it reads the client's mapping rows,
        /// then loads each mapped service one at a time. Mappings whose service is no longer in
        /// storage are skipped, so three mappings with one missing service yield two services.
        /// Services are added in the order the mappings come back.
        /// </summary>
        internal async Task<ServiceCollection> GetOrderedServicesForClient(string clientId)
        {
            ClientOrderedServiceMappingCollection mappings = await Storage.GetClientOrderedServiceMappingsByClientId(clientId);
            ServiceCollection orderedServices = new ServiceCollection();

            foreach (ClientOrderedServiceMapping mapping in mappings)
            {
                // Each lookup is awaited before the next starts, so the number of storage reads
                // grows with the number of mappings.
                Service mappedService = await Storage.GetServiceById(mapping.ServiceId);
                if (mappedService != null)
                {
                    orderedServices.Add(mappedService);
                }
            }

            return orderedServices;
        }

        /// <summary>
        /// Reconciles the client's stored mappings with the given set by ServiceId. For example,
        /// with stored mappings A and B and a new set of B and C: A is removed, B is kept
        /// untouched, and a mapping for C is added. Mappings are never rewritten in place.
        /// </summary>
        public async Task UpdateOrderedServicesForClient(string clientId, ServiceCollection services)
        {
            ClientOrderedServiceMappingCollection currentMappings = await Storage.GetClientOrderedServiceMappingsByClientId(clientId);

            List<string> currentOrderedServiceIds = new List<string>();
            List<ClientOrderedServiceMapping> removedMappings = new List<ClientOrderedServiceMapping>();

            foreach (ClientOrderedServiceMapping mapping in currentMappings)
            {
                // A stored mapping is kept only if some service in the new set has the same
                // ObjectId; otherwise it is queued for removal.
                bool serviceDeleted = !services.Exists((s) => s.ObjectId == mapping.ServiceId);
                if (serviceDeleted)
                {
                    removedMappings.Add(mapping);
                }
                else
                {
                    // Collects the ids that already have a mapping, so the add pass below skips
                    // them.
                    currentOrderedServiceIds.Add(mapping.ServiceId);
                }
            }

            // Removal is awaited before any additions. The call is made even when the removal list
            // is empty.
            await Storage.RemoveClientOrderedServiceMappings(removedMappings);

            List<ClientOrderedServiceMapping> addedMappings = new List<ClientOrderedServiceMapping>();
            foreach (var service in services)
            {
                // The check uses only ids that were stored before this call. If the same new
                // ObjectId appears twice in the given services, two mappings are created for it.
                if (!currentOrderedServiceIds.Contains(service.ObjectId))
                {
                    // A new mapping carries only ClientId and ServiceId; any other properties keep
                    // their defaults.
                    addedMappings.Add(new ClientOrderedServiceMapping() { ClientId = clientId, ServiceId = service.ObjectId });
                }
            }

            // Only the mappings missing before this call are stored, so kept mappings are not
            // written again.
            await Storage.StoreClientOrderedServiceMappings(addedMappings);
        }

        internal Task StoreServiceCategories(ServiceCategoryCollection serviceCategories)
        {
            return Storage.StoreServiceCategories(serviceCategories);
        }

        internal Task StoreSpecifiedTimeCategories(SpecifiedTimeCategoryCollection specifiedTimeCategories)
        {
            return Storage.StoreSpecifiedTimeCategories(specifiedTimeCategories);
        }

        internal async Task<SpecifiedTimeCategory> GetSpecifiedTimeCategoryById(string id)
        {
            var specifiedTimeCategory = await Storage.GetSpecifiedTimeCategoryById(id);
            return specifiedTimeCategory;
        }

        internal async Task<SpecifiedTimeCategoryCollection> GetAllSpecifiedTimeCategories()
        {
            var specifiedTimeCategories = await Storage.GetAllSpecifiedTimeCategories();
            return specifiedTimeCategories;
        }

        #endregion

        #region Performed Specified Times
        internal Task StorePerformedSpecifiedTime(PerformedSpecifiedTime performedSpecifiedTime)
        {
            return Storage.StorePerformedSpecifiedTime(performedSpecifiedTime);
        }

        internal Task RemovePerformedSpecifiedTimeById(string id)
        {
            return Storage.RemovePerformedSpecifiedTimeById(id);
        }

        internal async Task<PerformedSpecifiedTime> GetPerformedSpecifiedTimeById(string id)
        {
            var performedSpecifiedTime = await Storage.GetPerformedSpecifiedTimeById(id);
            return performedSpecifiedTime;
        }

        internal async Task<PerformedSpecifiedTimeCollection> GetPerformedSpecifiedTimesByPerformedClientActivityId(string id)
        {
            var performedSpecifiedTimes = await Storage.GetPerformedSpecifiedTimesByPerformedClientActivityId(id);
            return performedSpecifiedTimes;
        }
        #endregion

        #region Planned Workshifts

        internal Task StorePlannedWorkshift(PlannedWorkshift plannedWorkshift)
        {
            return Storage.StorePlannedWorkshift(plannedWorkshift);
        }

        internal async Task<PlannedWorkshiftCollection> GetPlannedWorkshiftsByResourceId(string resourceId)
        {
            var plannedWorkshifts = await Storage.GetPlannedWorkshiftsByResourceId(resourceId);
            return plannedWorkshifts;
        }

        internal async Task<PlannedWorkshiftCollection> GetAllPlannedWorkshifts()
        {
            var plannedWorkshifts = await Storage.GetAllPlannedWorkshifts();
            return plannedWorkshifts;
        }

        internal async Task<PlannedWorkshift> GetPlannedWorkshiftsById(string plannedWorkshiftId)
        {
            var plannedWorkshift = await Storage.GetPlannedWorkshiftsById(plannedWorkshiftId);
            return plannedWorkshift;
        }

        internal Task RemovePlannedWorkshiftById(string id)
        {
            return Storage.RemovePlannedWorkshiftById(id);
        }
        #endregion

        #region Planned Client Activities
        internal Task StorePlannedClientActivity(PlannedClientActivity plannedClientActivity)
        {
            return Storage.StorePlannedClientActivity(plannedClientActivity);
        }

        internal async Task<PlannedClientActivity> GetPlannedClientActivityById(string plannedClientActivityId)
        {
            var plannedClientActivity = await Storage.GetPlannedClientActivityById(plannedClientActivityId);
            return plannedClientActivity;
        }

        internal async Task<PlannedClientActivityCollection> GetPlannedClientActivitiesByPlannedWorkshiftId(string plannedWorkshiftId)
        {
            var plannedClientActivities = await Storage.GetPlannedClientActivitiesByPlannedWorkshiftId(plannedWorkshiftId);
            return plannedClientActivities;
        }

        /// <summary>
        /// Deletes the planned client activity first. Only if that reports success does it remove
        /// the activity's planned service mappings and then its comments. When the activity row is
        /// not deleted, for example because no row had that id, its child rows are left in place.
        /// </summary>
        internal async Task RemovePlannedClientActivityById(string id)
        {
            var deleteSuccessful = await Storage.RemovePlannedClientActivityById(id);

            if (deleteSuccessful)
            {
                await Storage.RemovePlannedServicesByPlannedClientActivityId(id);
                await Storage.RemoveAllPlannedClientActivityCommentsByPlannedClientActivityId(id);
            }
        }
        #endregion

        #region Planned Resource Activities

        /// <summary>
        /// Removes all planned activity comments of the activity, identified by its given id.
        /// </summary>
        /// <param name="plannedClientActivityId">Id of the planned client activity whose planned comments are to be deleted.</param>
        internal async Task RemoveAllPlannedActivityCommentsByPlannedClientActivityId(string plannedClientActivityId)
        {
            // Forwards to the storage delete, which reports how many comment rows it removed; that
            // count is not passed back to the caller.
            int deletedCount = await Storage.RemoveAllPlannedClientActivityCommentsByPlannedClientActivityId(plannedClientActivityId);
        }

        /// <summary>
        /// Returns a collection of all planned activity comments of the activity, identified by its given id.
        /// </summary>
        /// <returns>Returns a collection of all planned activity comments of the activity, identified by its given id.</returns>
        internal async Task<PlannedClientActivityCommentCollection> GetPlannedActivityCommentsByPlannedClientActivityId(string plannedClientActivityId)
        {
            PlannedClientActivityCommentCollection plannedActivityComments = await Storage.GetPlannedClientActivityCommentsByPlannedClientActivityId(plannedClientActivityId);
            return plannedActivityComments;
        }

        /// <summary>
        /// Stores a collection of planned activity comments to the local storage.
        /// </summary>
        internal async Task StorePlannedActivityComments(PlannedClientActivityCommentCollection plannedActivityComments)
        {
            // The storage result is held locally, and the returned task does not carry it.
            var saveSuccessful = await Storage.StorePlannedClientActivityComments(plannedActivityComments);
        }

        #region Planned Resource Activities
        internal Task StorePlannedResourceActivity(PlannedResourceActivity plannedResourceActivity)
        {
            return Storage.StorePlannedResourceActivity(plannedResourceActivity);
        }

        internal async Task<PlannedResourceActivity> GetPlannedResourceActivityById(string plannedResourceActivityId)
        {
            var plannedResourceActivity = await Storage.GetPlannedResourceActivityById(plannedResourceActivityId);
            return plannedResourceActivity;
        }

        internal async Task<PlannedResourceActivityCollection> GetPlannedResourceActivitiesByPlannedWorkshiftId(string plannedWorkshiftId)
        {
            var plannedResourceActivities = await Storage.GetPlannedResourceActivitiesByPlannedWorkshiftId(plannedWorkshiftId);
            return plannedResourceActivities;
        }

        internal Task RemovePlannedResourceActivityById(string id)
        {
            return Storage.RemovePlannedResourceActivityById(id);
        }
        #endregion

        #region Planned Service Mappings

        internal Task StorePlannedService(PlannedService plannedService)
        {
            return Storage.StorePlannedService(plannedService);
        }

        /// <summary>
        /// Removes only the service mapping rows linked to the activity; the Service records
        /// themselves are not touched.
        /// </summary>
        internal Task RemovePlannedServicesByPlannedClientActivityId(string id)
        {
            return Storage.RemovePlannedServicesByPlannedClientActivityId(id);
        }

        /// <summary>
        /// Resolves the activity's PlannedService mapping rows into full Service objects by loading
        /// each mapped service in turn. Mappings that point to a service missing from storage are
        /// skipped, so the result can be shorter than the mapping list. Nothing is removed when the
        /// activity has no mappings; the result is simply empty.
        /// </summary>
        internal async Task<ServiceCollection> GetPlannedServicesByPlannedClientActivityId(string plannedActivityId)
        {
            ServiceCollection services = new ServiceCollection();

            var plannedServiceMappings = await Storage.GetPlannedServicesByPlannedClientActivityId(plannedActivityId);

            foreach (PlannedService mapping in plannedServiceMappings)
            {
                Service mappedService = await Storage.GetServiceById(mapping.ServiceId);
                if (mappedService != null)
                {
                    services.Add(mappedService);
                }
            }

            return services;
        }
        #endregion
        #endregion

        #region Activity notes and types
        /// <summary>
        /// Unlike the other store methods, this takes a plain List of note types rather than a
        /// typed collection.
        /// </summary>
        internal Task StoreActivityNoteTypes(List<ActivityNoteType> activityNoteTypes)
        {
            return Storage.StoreActivityNoteTypes(activityNoteTypes);
        }

        internal async Task<ActivityNoteTypeCollection> GetActivityNoteTypes()
        {
            ActivityNoteTypeCollection types = await Storage.GetAllActivityNoteTypes();
            return types;
        }

        internal Task StoreActivityNote(ActivityNote note)
        {
            return Storage.StoreActivityNote(note);
        }

        internal Task<ActivityNote> GetActivityNoteById(string noteId)
        {
            return Storage.GetActivityNoteById(noteId);
        }

        /// <summary>
        /// Notes are looked up by activity id alone. This is the same key the removal methods use
        /// for both client and resource activities.
        /// </summary>
        internal async Task<ActivityNoteCollection> GetActivityNotesByActivityId(string activityId)
        {
            ActivityNoteCollection notes = await Storage.GetActivityNotesByActivityId(activityId);
            return notes;
        }

        /// <summary>
        /// Only noteId is passed to storage; activityId plays no part in choosing the row to
        /// delete.
        /// </summary>
        internal Task RemoveActivityNoteById(string noteId, string activityId)
        {
            return Storage.RemoveActivityNoteById(noteId);
        }
        #endregion

        #region Performed Client Activities

        /// <summary>
        /// Saves the specified performed client activity to the local storage.
        /// </summary>
        /// <returns>Task to await.</returns>
        /// <param name="visit">Client activity to be saved.</param>
        public Task StorePerformedClientActivity(PerformedClientActivity visit)
        {
            return Storage.StorePerformedClientActivity(visit);
        }

        /// <summary>
        /// Read a performed client activity model object by its id from the local storage.
        /// </summary>
        /// <returns>The performed client activity by identifier.</returns>
        internal async Task<PerformedClientActivity> GetPerformedClientActivityById(string id)
        {
            var performedClientActivity = await Storage.GetPerformedClientActivityById(id);
            return performedClientActivity;
        }

        /// <summary>
        /// Gets a collection of performed client activities of a specified workshift from the local storage.
        /// </summary>
        /// <returns>List of client activities.</returns>
        /// <param name="workshiftId">Workshiftto which to collection belongs.</param>
        internal async Task<PerformedClientActivityCollection> GetPerformedClientActivitiesByWorkshiftId(string workshiftId)
        {
            var performedClientActivities = await Storage.GetPerformedClientActivitiesByWorkshiftId(workshiftId);
            return performedClientActivities;
        }

        /// <summary>
        /// Removes the client activity by object identifier from the local storage.
        /// </summary>
        /// <returns>The client activity by object identifier.</returns>
        /// <param name="id">Object identifier.</param>
        internal async Task RemovePerformedClientActivityByObjectId(string id)
        {
            // Deletes the performed client activity first. Only on success does it remove, in
            // order, its performed specified times, its activity notes and its provided services.
            // If the activity delete does not succeed, these child rows stay in storage.
            var deleteSuccessful = await Storage.RemovePerformedClientActivityById(id);
            if (deleteSuccessful)
            {
                await Storage.RemovePerformedSpecifiedTimesByPerformedClientActivityId(id);
                await Storage.RemoveActivityNotesByActivityId(id);
                await Storage.RemoveProvidedServicesByClientActivityId(id);
            }
        }
        #endregion

        #region Performed Resource Activities

        /// <summary>
        /// Saves the specified performed resource activity to the local storage.
        /// </summary>
        /// <returns>Task to await.</returns>
        /// <param name="visit">Resource activity to be saved.</param>
        internal Task StorePerformedResourceActivity(PerformedResourceActivity visit)
        {
            return Storage.StorePerformedResourceActivity(visit);
        }

        /// <summary>
        /// Read a performed resource activity model object by its id from the local storage.
        /// </summary>
        /// <returns>The performed resource activity by identifier.</returns>
        internal async Task<PerformedResourceActivity> GetPerformedResourceActivityById(string id)
        {
            var performedResourceActivity = await Storage.GetPerformedResourceActivityById(id);
            return performedResourceActivity;
        }

        /// <summary>
        /// Gets a collection of performed resource activities of a specified workshift from the local storage.
        /// </summary>
        /// <returns>List of resource activities.</returns>
        /// <param name="workshiftId">Workshift to which the returned activities belong.</param>
        internal async Task<PerformedResourceActivityCollection> GetPerformedResourceActivitiesByWorkshiftId(string workshiftId)
        {
            var performedResourceActivities = await Storage.GetPerformedResourceActivitiesByWorkshiftId(workshiftId);
            return performedResourceActivities;
        }

        /// <summary>
        /// Removes the resource activity by object identifier from the local storage.
        /// </summary>
        /// <returns>The resource activity by object identifier.</returns>
        /// <param name="id">Object identifier.</param>
        public async Task RemovePerformedResourceActivityByObjectId(string id)
        {
            // A performed resource activity cascades only to its activity notes, since specified
            // times and provided services are removed only with client activities. As with client
            // activities, nothing is cascaded unless the main delete succeeds.
            var deleteSuccessful = await Storage.RemovePerformedResourceActivityById(id);
            if (deleteSuccessful)
            {
                await Storage.RemoveActivityNotesByActivityId(id);
            }
        }
        #endregion

        #region Workshifts
        public Task<WorkshiftCollection> GetWorkshiftsByResourceId(string resourceId)
        {
            return Storage.GetWorkshiftsByResourceId(resourceId);
        }

        public Task<PerformedWorkshift> GetWorkshiftById(string wokshiftId)
        {
            return Storage.GetWorkshiftById(wokshiftId);
        }

        public Task<PerformedWorkshift> GetWorkshiftByPlannedWorkshiftId(string plannedWorkshiftId)
        {
            return Storage.GetWorkshiftByPlannedWorkshiftId(plannedWorkshiftId);
        }

        public Task<WorkshiftCollection> GetWorkshiftsNotFullyReported()
        {
            return Storage.GetWorkshiftsNotFullyReported();
        }

        public Task<WorkshiftCollection> GetAllWorkshifts()
        {
            return Storage.GetAllWorkshifts();
        }

        public Task StoreWorkshift(PerformedWorkshift workshift)
        {
            return Storage.StoreWorkshift(workshift);
        }

        public Task RemoveWorkshiftById(string workshiftId)
        {
            return Storage.RemoveWorkshiftById(workshiftId);
        }
        #endregion

        #region Provided Services
        /// <summary>
        /// Only providedServiceId selects the row to delete; activityId is not forwarded to
        /// storage.
        /// </summary>
        public Task RemoveProvidedServiceByObjectId(string providedServiceId, string activityId)
        {
            return Storage.RemoveProvidedService(providedServiceId);
        }

        public Task StoreProvidedService(ProvidedService providedSerivce)
        {
            return Storage.StoreProvidedService(providedSerivce);
        }

        public Task<ProvidedService> GetProvidedServicesById(string providedServiceId)
        {
            return Storage.GetProvidedServicesById(providedServiceId);
        }

        public Task<ProvidedServiceCollection> GetProvidedServicesByClientActivityId(string clientActivityId)
        {
            return Storage.GetProvidedServicesByClientActivityId(clientActivityId);
        }

        #endregion
        #region Reports

        /// <summary>
        /// A null report is ignored and the task completes without storing anything. Otherwise the
        /// runtime type chooses the table, and the first matching branch wins, so a subtype of a
        /// listed report type goes to its base type's table. Any other type throws
        /// SharedCoreException with the Unknown code and the type's full name.
        /// </summary>
        internal async Task StoreReport(DalviDex.AssistedLiving.Model.Reports.Report report)
        {
            if (report != null)
            {
                if (report is ArrivedNfcReport arrivedReport)
                {
                    await Storage.StoreArrivedNFCReport(arrivedReport);
                }
                else if (report is WentNfcReport wentReport)
                {
                    await Storage.StoreWentNFCReport(wentReport);
                }
                else if (report is ArrivedBluetoothTagReport arrivedBLE)
                {
                    await Storage.StoreArrivedBluetoothTagReport(arrivedBLE);
                }
                else if (report is WentBluetoothTagReport wentBLE)
                {
                    await Storage.StoreWentBluetoothTagReport(wentBLE);
                }
                else
                {
                    throw new SharedCore.Exceptions.SharedCoreException(SharedCore.Exceptions.SharedCoreErrorCode.Unknown, "Failed storing report. Type not supported; " + report.GetType().FullName);
                }
            }
        }

        /// <summary>
        /// Dispatches on runtime type the same way StoreReport does and deletes by ObjectId. There
        /// is no null check here, so a null report falls to the else branch, where report.GetType()
        /// raises NullReferenceException rather than SharedCoreException.
        /// </summary>
        internal async Task RemoveReport(DalviDex.AssistedLiving.Model.Reports.Report report)
        {
            if (report is ArrivedNfcReport)
            {
                await Storage.RemoveArrivedNFCReportByObjectId(report.ObjectId);
            }
            else if (report is WentNfcReport)
            {
                await Storage.RemoveWentNFCReportByObjectId(report.ObjectId);
            }
            else if (report is ArrivedBluetoothTagReport)
            {
                await Storage.RemoveArrivedBluetoothTagReportByObjectId(report.ObjectId);
            }
            else if (report is WentBluetoothTagReport)
            {
                await Storage.RemoveWentBluetoothTagReportById(report.ObjectId);
            }
            else
            {
                throw new SharedCore.Exceptions.SharedCoreException(SharedCore.Exceptions.SharedCoreErrorCode.Unknown, "Failed remove report. Type not supported; " + report.GetType().FullName);
            }
        }

        /// <summary>
        /// Gathers unsynchronized reports of all four kinds into one collection. The four storage
        /// queries run one after another, then the combined list is sorted by creation time.
        /// </summary>
        internal async Task<DalviDex.AssistedLiving.Model.Reports.ReportCollection<DalviDex.AssistedLiving.Model.Reports.Report>> GetAllUnsubmittedReports()
        {
            DalviDex.AssistedLiving.Model.Reports.ReportCollection<DalviDex.AssistedLiving.Model.Reports.Report> allUnsynchronizedReports = new DalviDex.AssistedLiving.Model.Reports.ReportCollection<DalviDex.AssistedLiving.Model.Reports.Report>(); ;

            // Arrived with NFC
            allUnsynchronizedReports.AddRange(await Storage.GetAllUnsynchronizedArrivedNFCReports());

            // Went with NFC
            allUnsynchronizedReports.AddRange(await Storage.GetAllUnsynchronizedWentNFCReports());

            // Arrived with Beacon
            allUnsynchronizedReports.AddRange(await Storage.GetAllUnsynchronizedArrivedBluetoothTagReports());

            // Went with Beacon
            allUnsynchronizedReports.AddRange(await Storage.GetAllUnsynchronizedWentBluetoothTagReports());


            // CompareTo on Created sorts in ascending order, so the oldest report comes first
            // whatever table it came from. For example, a Bluetooth-tag went report created at
            // 07:30 is placed before an NFC arrived report created at 08:00.
            allUnsynchronizedReports.Sort((DalviDex.AssistedLiving.Model.Reports.Report b1, DalviDex.AssistedLiving.Model.Reports.Report b2) => b1.Created.CompareTo(b2.Created));
            return allUnsynchronizedReports;
        }

        #endregion
    }
}
