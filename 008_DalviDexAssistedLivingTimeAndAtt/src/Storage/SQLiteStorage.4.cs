#region Imports

using SharedCore.Logging;
using SharedCore.ServiceResult;
using System;
using System.Linq.Expressions;
using System.Threading.Tasks;
using DalviDex.AssistedLiving.DigitalKey.Storage;
using DalviDex.AssistedLiving.ServiceResult.Reference;
using DalviDex.AssistedLiving.Storage.SQLite;
using DalviDex.AssistedLiving.TimeAndAttendance.Configuration;
using DalviDex.AssistedLiving.TimeAndAttendance.Control.Delegable.Resource;
using DalviDex.AssistedLiving.TimeAndAttendance.Model;
using DalviDex.AssistedLiving.TimeAndAttendance.Model.Reports;
using DalviDex.AssistedLiving.TimeAndAttendance.Service.Reference.Client;
using DalviDex.AssistedLiving.TimeAndAttendance.Service.Reference.Service;
using DalviDex.AssistedLiving.TimeAndAttendance.Storage.SQLite.Model;
using DalviDex.AssistedLiving.TimeAndAttendance.Storage.SQLite.Model.Reports;
using SQLiteActivityNoteType = DalviDex.AssistedLiving.TimeAndAttendance.Storage.SQLite.Model.SQLiteActivityNoteType;
using SQLitePerformedClientActivity = DalviDex.AssistedLiving.TimeAndAttendance.Storage.SQLite.Model.SQLitePerformedClientActivity;
using SQLitePerformedResourceActivity = DalviDex.AssistedLiving.TimeAndAttendance.Storage.SQLite.Model.SQLitePerformedResourceActivity;
using SQLitePerformedSpecifiedTime = DalviDex.AssistedLiving.TimeAndAttendance.Storage.SQLite.Model.SQLitePerformedSpecifiedTime;
using SQLitePerformedWorkshift = DalviDex.AssistedLiving.TimeAndAttendance.Storage.SQLite.Model.SQLitePerformedWorkshift;
using SQLitePlannedClientActivity = DalviDex.AssistedLiving.TimeAndAttendance.Storage.SQLite.Model.SQLitePlannedClientActivity;
using SQLitePlannedResourceActivity = DalviDex.AssistedLiving.TimeAndAttendance.Storage.SQLite.Model.SQLitePlannedResourceActivity;
using SQLitePlannedWorkshift = DalviDex.AssistedLiving.TimeAndAttendance.Storage.SQLite.Model.SQLitePlannedWorkshift;
using SQLiteService = DalviDex.AssistedLiving.TimeAndAttendance.Storage.SQLite.Model.SQLiteService;

#endregion Imports

namespace DalviDex.AssistedLiving.TimeAndAttendance.Storage
{
    /// <summary>
    /// A SQLite storage implementation.
    /// </summary>
    internal partial class SQLiteStorage : DigitalKey.Storage.SQLiteStorage
    {
        /// <summary>
        /// Clear all tables.
        /// </summary>
        /// <returns>True, if successful; False, otherwise.</returns>
        public new async Task<bool> ClearAllTables()
        {
            // Because this method is declared with new rather than override, a caller holding the
            // object as the base DigitalKey storage type runs the base ClearAllTables, not this
            // one. Callers that need these tables emptied must call it through this type.
            await storage.ClearTable<SQLiteActivityNoteType, ActivityNoteType>();
            await storage.ClearTable<SQLiteActivityNote, ActivityNote>();
            await storage.ClearTable<SQLitePerformedWorkshift, PerformedWorkshift>();
            await storage.ClearTable<SQLiteNfcTag, NfcTag>();
            await storage.ClearTable<SQLiteService, Model.Service>();
            await storage.ClearTable<SQLiteProvidedService, ProvidedService>();
            await storage.ClearTable<SQLiteServiceCategory, ServiceCategory>();
            await storage.ClearTable<SQLiteSpecifiedTimeCategory, SpecifiedTimeCategory>();
            await storage.ClearTable<SQLitePerformedSpecifiedTime, PerformedSpecifiedTime>();
            await storage.ClearTable<SQLitePerformedClientActivity, PerformedClientActivity>();
            await storage.ClearTable<SQLitePerformedResourceActivity, PerformedResourceActivity>();
            await storage.ClearTable<SQLitePlannedWorkshift, PlannedWorkshift>();
            await storage.ClearTable<SQLitePlannedClientActivity, PlannedClientActivity>();
            await storage.ClearTable<SQLitePlannedResourceActivity, PlannedResourceActivity>();
            await storage.ClearTable<SQLitePlannedService, PlannedService>();
            await storage.ClearTable<SQLiteClientOrderedServiceMapping, ClientOrderedServiceMapping>();
            await storage.ClearTable<SQLitePlannedClientActivityComment, PlannedClientActivityComment>();
            await storage.ClearTable<SQLiteResourceTask, ResourceTask>();
            await storage.ClearTable<SQLiteResourceTaskCategory, ResourceTaskCategory>();
            await storage.ClearTable<SQLiteArrivedNfcReport, ArrivedNfcReport>();
            await storage.ClearTable<SQLiteWentNfcReport, WentNfcReport>();

            // Every path that gets here returns true, so a false result never comes from this
            // method. A failed clear shows up as an exception from the await, not as a false
            // return value.
            return true;
        }

        /// <summary>
        /// Get all planned workshifts that are associated with a specific resource.
        /// </summary>
        /// <param name="resourceId">Id of the resource.</param>
        /// <returns>Collection of planned workshifts for this resource.</returns>
        public async Task<PlannedWorkshiftCollection> GetPlannedWorkshiftsByResourceId(string resourceId)
        {
            // The id is written into the debug log, so anything that reads debug output can see
            // which resource was queried.
            Logger.Debug(DEBUG_TAG, $"Getting planned workshifts for resourceId {resourceId}");
            // The lambda is passed as an expression so the lookup can filter on ResourceId. The
            // comparison is an exact string match, so ids that differ only in case or whitespace
            // do not match. Every stored workshift for the resource is returned, whatever its
            // date.
            var result = await storage.FindAndExtractObjects<SQLitePlannedWorkshift, PlannedWorkshift, PlannedWorkshiftCollection>(workshift => workshift.ResourceId == resourceId);

            return result;
        }

        /// <summary>
        /// Get all planned resource activities that are associated with a specific planned workshift.
        /// </summary>
        /// <param name="plannedWorkshiftId">Workshift of the resource.</param>
        /// <returns>Collection of planned resource activities for this planned workshift.</returns>
        public async Task<PlannedResourceActivityCollection> GetPlannedResourceActivitiesByPlannedWorkshiftId(string plannedWorkshiftId)
        {
            Logger.Debug(DEBUG_TAG, $"Getting planned resource activities by planned workshift id {plannedWorkshiftId}");
            // This filters on the activity's WorkshiftId column, which holds the planned workshift
            // id. Only resource activities are looked up here; client activities within the same
            // shift live in a separate table.
            var result = await storage.FindAndExtractObjects<SQLitePlannedResourceActivity, PlannedResourceActivity, PlannedResourceActivityCollection>(activity => activity.WorkshiftId == plannedWorkshiftId);

            return result;
        }

        /// <summary>
        /// Get all planned services that is associated with planned client activity.
        /// </summary>
        /// <param name="plannedClientActivityId">Planned client activity id</param>
        /// <returns>Collection of planned services for this client activity.</returns>
        public async Task<PlannedServiceCollection> GetPlannedServicesByPlannedClientActivityId(string plannedClientActivityId)
        {
            Logger.Debug(DEBUG_TAG, $"Getting planned services for planned client activity  id {plannedClientActivityId}");
            // The match is on PlannedClientActivityId, so only services planned for that one
            // client visit are returned. Services reached through ClientOrderedServiceMapping are
            // not part of this lookup.
            var result = await storage.FindAndExtractObjects<SQLitePlannedService, PlannedService, PlannedServiceCollection>(plannedService => plannedService.PlannedClientActivityId == plannedClientActivityId);

            return result;
        }
    }
}
