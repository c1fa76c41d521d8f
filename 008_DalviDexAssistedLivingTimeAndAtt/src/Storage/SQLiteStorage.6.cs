using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using SQLite;
using DalviDex.AssistedLiving.DigitalKey;
using DalviDex.AssistedLiving.DigitalKey.Logistics;
using DalviDex.AssistedLiving.DigitalKey.Model;
using DalviDex.AssistedLiving.DigitalKey.Storage.SQLite;
using DalviDex.AssistedLiving.DigitalKey.Storage.SQLite.Model;
using DalviDex.AssistedLiving.Model;
using DalviDex.AssistedLiving.Storage.SQLite;
using DalviDex.AssistedLiving.Storage.SQLite.Model;
using DalviDex.AssistedLiving.TimeAndAttendance.Model;
using DalviDex.AssistedLiving.TimeAndAttendance.Model.Reports;
using DalviDex.AssistedLiving.TimeAndAttendance.Rest;
using DalviDex.AssistedLiving.TimeAndAttendance.Storage.SQLite.Model;
using DalviDex.AssistedLiving.TimeAndAttendance.Storage.SQLite.Model.Reports;
using Xamarin.Forms.Internals;
using SharedCore;
using SharedCore.Logging;
using SharedCore.XamarinForms;
using DalviDex.AssistedLiving.TimeAndAttendance.Logistics;
using Xamarin.Forms;
using Formatting = Newtonsoft.Json.Formatting;
using AssistanceTypeEnum = DalviDex.AssistedLiving.TimeAndAttendance.Model.AssistanceTypeEnum;
using MobileClientActivityDoneAssistanceSelectionEnum = DalviDex.AssistedLiving.TimeAndAttendance.Model.MobileClientActivityDoneAssistanceSelectionEnum;

namespace DalviDex.AssistedLiving.TimeAndAttendance.Storage
{
    internal partial class SQLiteStorage : AssistedLiving.DigitalKey.Storage.SQLiteStorage
    {

        /// <summary>
        /// Always returns true once the bulk insert finishes; an exception from storage propagates
        /// instead of yielding false.
        /// </summary>
        public async Task<bool> StoreActivityNoteTypes(List<ActivityNoteType> activityNoteTypes)
        {
            // activityNoteTypes is dereferenced here for Count, so a null list throws before
            // anything is stored.
            Logger.Debug(DEBUG_TAG, $"Storing activity notetypes (Count: {activityNoteTypes.Count})", nameof(StoreActivityNoteTypes));

            await storage.BulkInsertObjects<SQLiteActivityNoteType, ActivityNoteType>(activityNoteTypes);
            
            return true;
        }

        /// <summary>
        /// Always returns true after the insert or update; the result says nothing about whether a
        /// row already existed.
        /// </summary>
        public async Task<bool> StoreActivityNote(ActivityNote activityNote)
        {
            // The null-conditional keeps this log line from throwing on a null note, but the store
            // call below still receives it.
            Logger.Debug(DEBUG_TAG, $"Storing activity note {activityNote?.ToString()}", nameof(StoreActivityNote));

            await storage.InsertOrUpdateObject<SQLiteActivityNote, ActivityNote>(activityNote);

            return true;
        }

        /// <summary>
        /// True only if a performed workshift with this id existed and was removed; false when no
        /// row matched.
        /// </summary>
        public async Task<bool> RemoveWorkshiftById(string workshiftId)
        {
            Logger.Debug(DEBUG_TAG, $"Removing workshift with id {workshiftId}", nameof(RemoveWorkshiftById));

            SQLitePerformedWorkshift workshift = await storage.FindAndRemoveObject<SQLitePerformedWorkshift, PerformedWorkshift>(workshiftId);

            // FindAndRemoveObject hands back the removed row, or null when nothing matched, and
            // that null is what turns into false.
            return workshift != null;
        }

        public async Task<bool> RemoveProvidedService(string providedServiceId)
        {
            Logger.Debug(DEBUG_TAG, $"Removing provided service with id {providedServiceId}", nameof(RemoveProvidedService));

            SQLiteProvidedService providedService = await storage.FindAndRemoveObject<SQLiteProvidedService, ProvidedService>(providedServiceId);

            return providedService != null;
        }

        /// <summary>
        /// Returns how many rows were removed, so 0 means no provided service had this client
        /// activity id; it never signals failure as false.
        /// </summary>
        public async Task<int> RemoveProvidedServicesByClientActivityId(string clientActivityId)
        {
            Logger.Debug(DEBUG_TAG, $"Removing ProvidedServices with ClientActivityId {clientActivityId}", nameof(RemoveProvidedServicesByClientActivityId));

            // The predicate uses string equality, so a null clientActivityId matches only rows
            // whose ClientActivityId is also null.
            var providedServices = await storage.FindAndRemoveObjects<SQLiteProvidedService, ProvidedService>(providedService => providedService.ClientActivityId == clientActivityId);

            return providedServices.Count;
        }

        public async Task<bool> RemovePlannedClientActivityById(string id)
        {
            Logger.Debug(DEBUG_TAG, $"Removing PlannedClientActivity by id {id}", nameof(RemovePlannedClientActivityById));

            SQLitePlannedClientActivity activity = await storage.FindAndRemoveObject<SQLitePlannedClientActivity, PlannedClientActivity>(id);

            return activity != null;
        }

        public async Task<bool> RemovePlannedResourceActivityById(string id)
        {
            Logger.Debug(DEBUG_TAG, $"Removing PlannedResourceActivity by id {id}", nameof(RemovePlannedResourceActivityById));

            SQLitePlannedResourceActivity activity = await storage.FindAndRemoveObject<SQLitePlannedResourceActivity, PlannedResourceActivity>(id);

            return activity != null;
        }

        /// <summary>
        /// Returns the number of removed planned services; 0 when nothing matched, which callers
        /// must not read as an error.
        /// </summary>
        public async Task<int> RemovePlannedServicesByPlannedClientActivityId(string plannedClientActivityId)
        {
            Logger.Debug(DEBUG_TAG, $"Removing PlannedServices with ClientActivityId {plannedClientActivityId}", nameof(RemovePlannedServicesByPlannedClientActivityId));

            // Matching is on PlannedClientActivityId, even though the log text above says
            // ClientActivityId.
            var plannedServices = await storage.FindAndRemoveObjects<SQLitePlannedService, PlannedService>(plannedServices => plannedServices.PlannedClientActivityId == plannedClientActivityId);

            return plannedServices.Count;
        }

        public async Task<bool> RemovePlannedWorkshiftById(string plannedWorkshiftId)
        {
            Logger.Debug(DEBUG_TAG, $"Removing planned workshifts by id {plannedWorkshiftId}", nameof(RemovePlannedWorkshiftById));

            SQLitePlannedWorkshift workshift = await storage.FindAndRemoveObject<SQLitePlannedWorkshift, PlannedWorkshift>(plannedWorkshiftId);

            return workshift != null;
        }

        /// <summary>
        /// Unlike the other removals, the tag scan report removals write no debug log entry.
        /// </summary>
        public async Task<bool> RemoveWentNfcReportById(string id)
        {
            var report = await storage.FindAndRemoveObject<SQLiteWentNfcReport, WentNfcReport>(id);

            return report != null;
        }

        public async Task<bool> RemoveWentBluetoothTagReportById(string id)
        {
            var report = await storage.FindAndRemoveObject<SQLiteWentBluetoothTagReport, WentBluetoothTagReport>(id);

            return report != null;
        }
    }
}
