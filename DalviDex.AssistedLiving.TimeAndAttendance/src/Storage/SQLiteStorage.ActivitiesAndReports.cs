/*
 * Stores and reads time-and-attendance records: planned activity comments, planned services,
 * activity note types and notes, performed client and resource activities, workshifts, provided
 * services, and NFC and Bluetooth tag arrival and departure reports. Each domain object is wrapped
 * in a matching SQLite row type before it is written, and rows come back converted to domain
 * objects or typed collections through FindAndExtractObject(s), filtered by object id or by a
 * predicate on the row's columns. Most store methods delete any row with the same ObjectId before
 * writing, so storing an existing object replaces its row. Every method reaches the database
 * through the `storage` field, either directly or through the private helpers at the end.
 */
using System;
using System.Threading.Tasks;
using DalviDex.AssistedLiving.TimeAndAttendance.Model;
using DalviDex.AssistedLiving.TimeAndAttendance.Model.Reports;
using System.Collections.Generic;
using DalviDex.AssistedLiving.Model.Reports;
using DalviDex.AssistedLiving.TimeAndAttendance.Storage.SQLite.Model;
using DalviDex.AssistedLiving.TimeAndAttendance.Storage.SQLite.Model.Reports;
using SharedCore.Logging;

namespace DalviDex.AssistedLiving.TimeAndAttendance.Storage
{
	internal partial class SQLiteStorage : DigitalKey.Storage.SQLiteStorage
	{
		#region Planned Client Activity comments

		/// <summary>
		/// Selects only comments whose row column PlannedClientActivityId equals the argument,
		/// converted into a PlannedClientActivityCommentCollection.
		/// </summary>
		internal async Task<PlannedClientActivityCommentCollection> GetPlannedClientActivityCommentsByPlannedClientActivityId(string plannedClientActivityId)
		{
			Logger.Debug(DEBUG_TAG, "Getting PlannedActivityComments by ClientActivityId " + plannedClientActivityId);
			return await storage.FindAndExtractObjects<SQLitePlannedClientActivityComment, PlannedClientActivityComment, PlannedClientActivityCommentCollection>(
				comment => comment.PlannedClientActivityId == plannedClientActivityId);
		}

		/// <summary>
		/// Replaces each comment one at a time. A failed write does not stop the loop, so later
		/// comments are still stored. The result is false if any write failed and true otherwise;
		/// an empty collection returns true without touching the database.
		/// </summary>
		internal async Task<bool> StorePlannedClientActivityComments(PlannedClientActivityCommentCollection plannedActivityComments)
		{
			bool success = true;
			foreach (PlannedClientActivityComment comment in plannedActivityComments)
			{
				// First delete, then store
				await RemovePlannedClientActivityCommentById(comment.ObjectId);

				// The row wrapper is built from the domain comment only after the old row is
				// removed, so a comment stored twice ends up with its latest contents.
				SQLitePlannedClientActivityComment sqliteComment = new SQLitePlannedClientActivityComment(comment);
				if (!await StoreStorageObject(sqliteComment))
				{
					// Records the failure but keeps going, unlike StoreActivityNoteTypes, which
					// returns at the first failed write.
					success = false;
				}
			}
			return success;
		}
		#endregion

		#region PlannedService
		/// <summary>
		/// Deletes the previous row for this ObjectId through the private RemovePlannedService
		/// helper, then writes the new version. The delete result is not checked, so a first-time
		/// store and a replacement follow the same path.
		/// </summary>
		internal async Task<bool> StorePlannedService(PlannedService plannedService)
		{
			await RemovePlannedService(plannedService.ObjectId);
			return await StoreStorageObject(new SQLitePlannedService(plannedService));
		}

		/// <summary>
		/// Filters on the PlannedClientActivityId column, returning every planned service attached
		/// to that activity.
		/// </summary>
		internal async Task<PlannedServiceCollection> GetPlannedServicesByPlannedClientActivityId(string plannedClientActivityId)
		{
			return await storage.FindAndExtractObjects<SQLitePlannedService, PlannedService, PlannedServiceCollection>(
				PS => PS.PlannedClientActivityId == plannedClientActivityId);
		}

		/// <summary>
		/// Deletes all planned service rows linked to the activity in one call and passes through
		/// the int that DeleteObjectsWhere returns.
		/// </summary>
		internal async Task<int> RemovePlannedServicesByPlannedClientActivityId(string plannedClientActivityId)
		{
			return await storage.DeleteObjectsWhere<SQLitePlannedService>(
				PS => PS.PlannedClientActivityId == plannedClientActivityId);
		}
		#endregion

		#region ActivityNote types
		/// <summary>
		/// Replaces the whole note type table: every existing row is deleted first, then the list
		/// is inserted in order. On the first failed write it returns false at once, leaving only
		/// the types stored before that point. An empty list clears the table and returns true.
		/// </summary>
		internal async Task<bool> StoreActivityNoteTypes(List<ActivityNoteType> activityNoteTypes)
		{
			await storage.DeleteAllObjects<SQLiteActivityNoteType>();

			foreach (ActivityNoteType activityNoteType in activityNoteTypes)
			{
				if (!await StoreStorageObject(new SQLiteActivityNoteType(activityNoteType)))
				{
					return false;
				}
			}
			return true;
		}

		internal async Task<ActivityNoteTypeCollection> GetAllActivityNoteTypes()
		{
			Logger.Debug(DEBUG_TAG, "Getting all activity notetypes");
			// The always-true predicate matches every row, so all stored note types are returned.
			return await storage.FindAndExtractObjects<SQLiteActivityNoteType, ActivityNoteType, ActivityNoteTypeCollection>(
				activityNoteType => true);
		}
		#endregion ActivityNote types

		#region ActivityNote
		internal async Task<bool> StoreActivityNote(ActivityNote activityNote)
		{
			// First delete, then store
			await RemoveActivityNoteById(activityNote.ObjectId);
			// The delete above runs even when no note with this id exists, so new and updated
			// notes take the same path.
			return await StoreStorageObject(new SQLiteActivityNote(activityNote));
		}

		/// <summary>
		/// Looks a note up by its object id alone.
		/// </summary>
		internal async Task<ActivityNote> GetActivityNoteById(string objectId)
		{
			return await storage.FindAndExtractObject<SQLiteActivityNote, ActivityNote>(objectId);
		}

		internal async Task<ActivityNoteCollection> GetActivityNotesByActivityId(string activityId)
		{
			Logger.Debug(DEBUG_TAG, "Getting activity notes for activity id " + activityId);
			// Matches rows whose ActivityId column equals the given id, so all notes for one
			// activity come back together.
			return await storage.FindAndExtractObjects<SQLiteActivityNote, ActivityNote, ActivityNoteCollection>(
				sqlNote => sqlNote.ActivityId == activityId);
		}

		/// <summary>
		/// Also used by StoreActivityNote to clear the old row before rewriting it.
		/// </summary>
		internal async Task<bool> RemoveActivityNoteById(string noteId)
		{
			return await storage.DeleteObjectById<SQLiteActivityNote>(noteId);
		}

		internal async Task<int> RemoveActivityNotesByActivityId(string activityId)
		{
			// Bulk delete of every note tied to the activity; the int result comes straight from
			// DeleteObjectsWhere.
			return await storage.DeleteObjectsWhere<SQLiteActivityNote>(sqlNote => sqlNote.ActivityId == activityId);
		}
		#endregion ActivityNote

		#region Client/resource activities
		#region ClientActivities
		/// <summary>
		/// Replace-by-id: the old row is removed through RemovePerformedClientActivityById, then
		/// the new one is written and its result returned.
		/// </summary>
		internal async Task<bool> StorePerformedClientActivity(PerformedClientActivity activity)
		{
			await RemovePerformedClientActivityById(activity.ObjectId);
			return await StoreStorageObject(new SQLitePerformedClientActivity(activity));
		}

		internal async Task<PerformedClientActivity> GetPerformedClientActivityById(string clientActivityId)
		{
			Logger.Debug(DEBUG_TAG, "Getting client activity with id " + clientActivityId);
			return await storage.FindAndExtractObject<SQLitePerformedClientActivity, PerformedClientActivity>(
				clientActivityId);
		}

		internal async Task<PerformedClientActivityCollection> GetPerformedClientActivitiesByWorkshiftId(string workshiftId)
		{
			Logger.Debug(DEBUG_TAG, "Getting client activities for workshift id " + workshiftId);
			// Selects client activities by the WorkshiftId column, giving all client activities
			// recorded under one shift.
			return await storage.FindAndExtractObjects<SQLitePerformedClientActivity,
					PerformedClientActivity, PerformedClientActivityCollection>(
				activity => activity.WorkshiftId == workshiftId);
		}

		internal async Task<bool> RemovePerformedClientActivityById(string id)
		{
			return await storage.DeleteObjectById<SQLitePerformedClientActivity>(id);
		}
		#endregion

		#region ResourceActivities
		/// <summary>
		/// Same delete-then-write replacement as for client activities, but for resource activity
		/// rows.
		/// </summary>
		internal async Task<bool> StorePerformedResourceActivity(PerformedResourceActivity activity)
		{
			await RemovePerformedResourceActivityById(activity.ObjectId);
			return await StoreStorageObject(new SQLitePerformedResourceActivity(activity));
		}

		internal async Task<PerformedResourceActivity> GetPerformedResourceActivityById(string resourceActivityId)
		{
			Logger.Debug(DEBUG_TAG, "Getting preformed resource activity with id " + resourceActivityId);
			return await storage.FindAndExtractObject<SQLitePerformedResourceActivity, PerformedResourceActivity>(
				resourceActivityId);
		}

		internal async Task<PerformedResourceActivityCollection> GetPerformedResourceActivitiesByWorkshiftId(string workshiftId)
		{
			Logger.Debug(DEBUG_TAG, "Getting performed resource activities for workshift id " + workshiftId);
			// Selects resource activities by the WorkshiftId column.
			return await storage.FindAndExtractObjects<SQLitePerformedResourceActivity,
					PerformedResourceActivity, PerformedResourceActivityCollection>(
				activity => activity.WorkshiftId == workshiftId);
		}

		internal async Task<bool> RemovePerformedResourceActivityById(string id)
		{
			return await storage.DeleteObjectById<SQLitePerformedResourceActivity>(id);
		}
		#endregion
		#endregion Client/resource activities

		#region Workshift
		/// <summary>
		/// Removes any workshift row with the same ObjectId, then writes the new one, so one row
		/// per workshift id is kept through repeated stores.
		/// </summary>
		internal async Task<bool> StoreWorkshift(PerformedWorkshift workshift)
		{
			await RemoveWorkshiftById(workshift.ObjectId);
			return await StoreStorageObject(new SQLitePerformedWorkshift(workshift));
		}

		internal async Task<PerformedWorkshift> GetWorkshiftById(string workshiftId)
		{
			Logger.Debug(DEBUG_TAG, "Getting workshift with id " + workshiftId);
			return await storage.FindAndExtractObject<SQLitePerformedWorkshift, PerformedWorkshift>(workshiftId);
		}

		internal async Task<PerformedWorkshift> GetWorkshiftByPlannedWorkshiftId(string plannedWorkshiftId)
		{
			Logger.Debug(DEBUG_TAG, "Getting workshift with PlannedWorkshiftId " + plannedWorkshiftId);
			// Uses the predicate form of FindAndExtractObject, so one workshift matched on
			// PlannedId is returned rather than a collection.
			return await storage.FindAndExtractObject<SQLitePerformedWorkshift, PerformedWorkshift>(
					workshift => workshift.PlannedId == plannedWorkshiftId);
		}

		internal async Task<WorkshiftCollection> GetWorkshiftsByResourceId(string resourceId)
		{
			Logger.Debug(DEBUG_TAG, "Getting workshifts for resource id " + resourceId);
			// Returns all workshifts whose ResourceId column matches.
			return await storage.FindAndExtractObjects<SQLitePerformedWorkshift, PerformedWorkshift, WorkshiftCollection>(
				workshift => workshift.ResourceId == resourceId);
		}

		internal async Task<WorkshiftCollection> GetWorkshiftsNotFullyReported()
		{
			Logger.Debug(DEBUG_TAG, "Getting workshifts not fully reported ");
			// Includes a shift when either flag is false. For example, StartReported true with
			// EndReported false is included, and only shifts with both flags true are left out.
			return await storage.FindAndExtractObjects<SQLitePerformedWorkshift, PerformedWorkshift, WorkshiftCollection>(
				workshift => workshift.StartReported == false || workshift.EndReported == false);
		}

		internal async Task<WorkshiftCollection> GetAllWorkshifts()
		{
			Logger.Debug(DEBUG_TAG, "Getting all workshifts");
			// The predicate is always true, so every stored workshift is returned.
			return await storage.FindAndExtractObjects<SQLitePerformedWorkshift, PerformedWorkshift, WorkshiftCollection>(
				workshift => true);
		}

		internal async Task<bool> RemoveWorkshiftById(string workshiftId)
		{
			return await storage.DeleteObjectById<SQLitePerformedWorkshift>(workshiftId);
		}
		#endregion

		#region ProvidedService
		/// <summary>
		/// Delete-then-write by ObjectId, using RemoveProvidedService for the delete.
		/// </summary>
		internal async Task<bool> StoreProvidedService(ProvidedService providedService)
		{
			await RemoveProvidedService(providedService.ObjectId);
			return await StoreStorageObject(new SQLiteProvidedService(providedService));
		}

		internal async Task<bool> RemoveProvidedService(string providedServiceId)
		{
			return await storage.DeleteObjectById<SQLiteProvidedService>(providedServiceId);
		}

		internal async Task<ProvidedService> GetProvidedServicesById(string providedServiceId)
		{
			Logger.Debug(DEBUG_TAG, "Getting provided service with id " + providedServiceId);
			// Returns a single provided service found by its object id.
			return await storage.FindAndExtractObject<SQLiteProvidedService, ProvidedService>(
					providedServiceId);
		}

		internal async Task<ProvidedServiceCollection> GetProvidedServicesByClientActivityId(string clientActivityId)
		{
			Logger.Debug(DEBUG_TAG, "Getting provided services for client activity id " + clientActivityId);
			// Filters on the ClientActivityId column, giving the services provided during one
			// client activity.
			return await storage.FindAndExtractObjects<SQLiteProvidedService, ProvidedService, ProvidedServiceCollection>(
				service => service.ClientActivityId == clientActivityId);
		}

		internal async Task<int> RemoveProvidedServicesByClientActivityId(string clientActivityId)
		{
			// Deletes every provided service row for the client activity and passes back the int
			// from DeleteObjectsWhere.
			return await storage.DeleteObjectsWhere<SQLiteProvidedService>(
				PS => PS.ClientActivityId == clientActivityId);
		}

		#endregion

		#region Report
		internal async Task<ArrivedNfcReport> GetArrivedNFCReportByObjectId(string id)
		{
			// Reads an NFC arrival report by its object id.
			return await storage.FindAndExtractObject<SQLiteArrivedNfcReport, ArrivedNfcReport>(id);
		}

		internal async Task<bool> StoreArrivedNFCReport(ArrivedNfcReport reportObject)
		{
			// First, remove existing object
			await storage.DeleteObjectById<SQLiteArrivedNfcReport>(reportObject.ObjectId);

			// The report write goes straight to storage.StoreStorageObject rather than the private
			// helper; the outcome is the same bool.
			SQLiteArrivedNfcReport o = new SQLiteArrivedNfcReport(reportObject);
			// The if only passes the write result through: true when the write succeeds, false
			// otherwise.
			if (await storage.StoreStorageObject(o))
			{
				return true;
			}
			return false;
		}

		internal async Task<bool> RemoveArrivedNFCReportByObjectId(string id)
		{
			return await storage.DeleteObjectById<SQLiteArrivedNfcReport>(id);
		}

		internal async Task<WentNfcReport> GetWentNFCReportByObjectId(string id)
		{
			// Reads an NFC departure report by its object id.
			return await storage.FindAndExtractObject<SQLiteWentNfcReport, WentNfcReport>(
				id);
		}

		internal async Task<bool> StoreWentNFCReport(WentNfcReport reportObject)
		{
			// First, remove existing object
			await storage.DeleteObjectById<SQLiteWentNfcReport>(reportObject.ObjectId);

			// Built after the old row is deleted, so storing a report again replaces its previous
			// contents.
			SQLiteWentNfcReport o = new SQLiteWentNfcReport(reportObject);
			if (await storage.StoreStorageObject(o))
			{
				return true;
			}
			return false;
		}

		internal async Task<bool> RemoveWentNFCReportByObjectId(string id)
		{
			return await storage.DeleteObjectById<SQLiteWentNfcReport>(id);
		}

		/// <summary>
		/// Returns arrival reports whose Submitted flag is false, that is, those not yet marked as
		/// submitted.
		/// </summary>
		internal async Task<ReportCollection<ArrivedNfcReport>> GetAllUnsynchronizedArrivedNFCReports()
		{
			return await storage.FindAndExtractObjects<SQLiteArrivedNfcReport, ArrivedNfcReport, ReportCollection<ArrivedNfcReport>>(
				u => (u.Submitted == false));
		}

		internal async Task<ReportCollection<WentNfcReport>> GetAllUnsynchronizedWentNFCReports()
		{
			// Same selection as for arrival reports: departure reports with Submitted still false.
			return await storage.FindAndExtractObjects<SQLiteWentNfcReport, WentNfcReport, ReportCollection<WentNfcReport>>(
				(u => (u.Submitted == false)));
		}

        internal async Task<ArrivedBluetoothTagReport> GetArrivedBluetoothTagReportByObjectId(string id)
        {
            // Reads a Bluetooth tag arrival report by its object id.
            return await storage.FindAndExtractObject<SQLiteArrivedBluetoothTagReport, ArrivedBluetoothTagReport>(id);
        }                                     

        internal async Task<bool> StoreArrivedBluetoothTagReport(ArrivedBluetoothTagReport reportObject)
        {
            // First, remove existing object
            await storage.DeleteObjectById<SQLiteArrivedBluetoothTagReport>(reportObject.ObjectId);

            // Follows the same delete-then-write pattern as the NFC reports, keyed on the report's
            // ObjectId.
            SQLiteArrivedBluetoothTagReport o = new SQLiteArrivedBluetoothTagReport(reportObject);
            if (await storage.StoreStorageObject(o))
            {
                return true;
            }
            return false;
        }

        internal async Task<bool> RemoveArrivedBluetoothTagReportByObjectId(string id)
        {
            // Deletes one Bluetooth arrival report row and returns the bool from DeleteObjectById.
            return await storage.DeleteObjectById<SQLiteArrivedBluetoothTagReport>(id);
        }

        internal async Task<WentBluetoothTagReport> GetWentBluetoothTagReportByObjectId(string id)
        {
            // Reads a Bluetooth tag departure report by its object id.
            return await storage.FindAndExtractObject<SQLiteWentBluetoothTagReport, WentBluetoothTagReport>(
                id);
        }

        internal async Task<bool> StoreWentBluetoothTagReport(WentBluetoothTagReport reportObject)
        {
            // First, remove existing object
            await storage.DeleteObjectById<SQLiteWentBluetoothTagReport>(reportObject.ObjectId);

            // Written only after any row with the same ObjectId has been removed, so the stored
            // row matches the latest report.
            SQLiteWentBluetoothTagReport o = new SQLiteWentBluetoothTagReport(reportObject);
            if (await storage.StoreStorageObject(o))
            {
                return true;
            }
            return false;
        }
        #endregion

        #region Helpers
        /// <summary>
        /// Writes one prepared row through the shared storage.
        /// </summary>
        private Task<bool> StoreStorageObject<S>(S storageObject) where S : SharedCore.Storage.BaseSQLite.Model.SQLiteBaseObject, new()
        {
            // The constraint requires an SQLiteBaseObject subtype with a parameterless
            // constructor, which every row wrapper passed from this class must satisfy.
            return storage.StoreStorageObject(storageObject);
        }

        /// <summary>
        /// Used only by StorePlannedService to clear the old row before the rewrite.
        /// </summary>
        private Task<bool> RemovePlannedService(string plannedServiceId)
        {
            return storage.DeleteObjectById<SQLitePlannedService>(plannedServiceId);
        }

        /// <summary>
        /// Used only by StorePlannedClientActivityComments, once per comment before that comment's
        /// row is written.
        /// </summary>
        private Task<bool> RemovePlannedClientActivityCommentById(string commentId)
        {
            return storage.DeleteObjectById<SQLitePlannedClientActivityComment>(commentId);
        }
        #endregion
    }
}
