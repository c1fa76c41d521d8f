using System;
using System.Threading.Tasks;
using DalviDex.AssistedLiving.TimeAndAttendance.Model;
using DalviDex.AssistedLiving.TimeAndAttendance.Model.Reports;
using DalviDex.AssistedLiving.TimeAndAttendance.Storage.SQLite.Model;
using DalviDex.AssistedLiving.TimeAndAttendance.Storage.SQLite.Model.Reports;
using SharedCore.Logging;

namespace DalviDex.AssistedLiving.TimeAndAttendance.Storage
{
    internal partial class SQLiteStorage : DigitalKey.Storage.SQLiteStorage
    {
        /// <summary>
        /// Returns true only when a stored note with this id was found and removed; a missing id
        /// yields false rather than an exception.
        /// </summary>
        public async Task<Boolean> RemoveActivityNoteById(String noteId)
        {
            Logger.Debug(DEBUG_TAG, $"Removing ActivityNote with id {noteId}", nameof(RemoveActivityNoteById));

            var removed = await this.storage.FindAndRemoveObject<SQLiteActivityNote, ActivityNote>(noteId);
            return removed != null;
        }

        /// <summary>
        /// Returns the number of notes removed, which is zero when the activity has none, so
        /// callers can tell an empty delete from a failed one.
        /// </summary>
        public async Task<Int32> RemoveActivityNotesByActivityId(String activityId)
        {
            Logger.Debug(DEBUG_TAG, $"Removing ActivityNotes with ActivityId {activityId}", nameof(RemoveActivityNotesByActivityId));

            var removed = await this.storage.FindAndRemoveObjects<SQLiteActivityNote, ActivityNote>(activityNote => activityNote.ActivityId == activityId);
            return removed.Count;
        }

        /// <summary>
        /// Removes every comment linked to the planned activity and returns how many were removed,
        /// zero when there were none.
        /// </summary>
        public async Task<Int32> RemoveAllPlannedClientActivityCommentsByPlannedClientActivityId(String plannedClientActivityId)
        {
            Logger.Debug(DEBUG_TAG, $"Removing PlannedActivityComments with PlannedClientActivityId {plannedClientActivityId}", nameof(RemoveAllPlannedClientActivityCommentsByPlannedClientActivityId));

            var removed = await this.storage.FindAndRemoveObjects<SQLitePlannedClientActivityComment, PlannedClientActivityComment>(
                comment => comment.PlannedClientActivityId == plannedClientActivityId);
            return removed.Count;
        }

        /// <summary>
        /// Returns true only when a Bluetooth tag arrival report with this id existed and was
        /// removed.
        /// </summary>
        public async Task<Boolean> RemoveArrivedBluetoothTagReportById(String id)
        {
			// Unlike the other removals this one writes no debug log entry.
			var removed = await this.storage.FindAndRemoveObject<SQLiteArrivedBluetoothTagReport, ArrivedBluetoothTagReport>(id);
            return removed != null;
        }

        /// <summary>
        /// Returns true only when an NFC arrival report with this id existed and was removed.
        /// </summary>
        public async Task<Boolean> RemoveArrivedNfcReportById(String id)
        {
			var removed = await this.storage.FindAndRemoveObject<SQLiteArrivedNfcReport, ArrivedNfcReport>(id);
            return removed != null;
        }

        /// <summary>
        /// Reads mapping.ClientId and mapping.ServiceId inside the predicate, so a null mapping
        /// cannot be matched.
        /// </summary>
        public async Task<Boolean> RemoveClientOrderedServiceMapping(ClientOrderedServiceMapping mapping)
        {
            Logger.Debug(DEBUG_TAG, $"Removing mapping {mapping}", nameof(RemoveClientOrderedServiceMapping));

            // The mapping is matched on ClientId and ServiceId rather than an id, so only the
            // value of these two fields matters, not the instance passed in.
            var removed = await this.storage.FindAndRemoveObject<SQLiteClientOrderedServiceMapping, ClientOrderedServiceMapping>(
                u => u.ClientId == mapping.ClientId && u.ServiceId == mapping.ServiceId);

            return removed != null;
        }

        public async Task<Boolean> RemovePerformedClientActivityById(String id)
        {
            Logger.Debug(DEBUG_TAG, $"Removing PerformedClientActivity by id {id}", nameof(RemovePerformedClientActivityById));

            var removed = await this.storage.FindAndRemoveObject<SQLitePerformedClientActivity, PerformedClientActivity>(id);
            return removed != null;
        }

        public async Task<Boolean> RemovePerformedResourceActivityById(String id)
        {
            Logger.Debug(DEBUG_TAG, $"Removing PerformedResourceActivity by id {id}", nameof(RemovePerformedResourceActivityById));

            var removed = await this.storage.FindAndRemoveObject<SQLitePerformedResourceActivity, PerformedResourceActivity>(id);
            return removed != null;
        }

        public async Task<Boolean> RemovePerformedSpecifiedTimeById(String id)
        {
            Logger.Debug(DEBUG_TAG, $"Removing SpecifiedTime with id {id}", nameof(RemovePerformedSpecifiedTimeById));

            var removed = await this.storage.FindAndRemoveObject<SQLitePerformedSpecifiedTime, PerformedSpecifiedTime>(id);
            return removed != null;
        }

        /// <summary>
        /// The id here is a PerformedClientActivityId, not a specified-time id; every specified
        /// time linked to that activity is removed.
        /// </summary>
        public async Task<Int32> RemovePerformedSpecifiedTimesByPerformedClientActivityId(String id)
        {
            Logger.Debug(DEBUG_TAG, $"Removing SpecifiedTimes for ClientActivityId {id}", nameof(RemovePerformedSpecifiedTimesByPerformedClientActivityId));


            var removed = await this.storage.FindAndRemoveObjects<SQLitePerformedSpecifiedTime, PerformedSpecifiedTime>(
                specifiedTime => specifiedTime.PerformedClientActivityId == id);
            return removed.Count;
        }

        public async Task<Boolean> RemovePlannedClientActivityById(String id)
        {
            Logger.Debug(DEBUG_TAG, $"Removing PlannedClientActivity by id {id}", nameof(RemovePlannedClientActivityById));


            var removed = await this.storage.FindAndRemoveObject<SQLitePlannedClientActivity, PlannedClientActivity>(id);
            return removed != null;
        }
    }
}
