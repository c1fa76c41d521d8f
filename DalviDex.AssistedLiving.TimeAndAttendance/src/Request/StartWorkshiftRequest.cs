/*
 * Starts a new performed workshift for the logged-in user and makes it the active one in the
 * current workspace. The record is built with the current UTC time, a fresh id, the current user,
 * the current organization and the Ongoing state. If PlannedWorkshiftId is set, the matching
 * planned workshift is loaded, marked Ongoing and stored, and its id, organization and planned
 * times are copied onto the new record. The new workshift is then stored, and the workspace's
 * activity lists are replaced. For a pre-planned shift, that planned workshift's client and
 * resource activities are loaded into the workspace.
 */
using System;
using System.Threading.Tasks;
using DalviDex.AssistedLiving.TimeAndAttendance.Exceptions;
using DalviDex.AssistedLiving.TimeAndAttendance.Model;
using DalviDex.AssistedLiving.TimeAndAttendance.Response;
using SharedCore.Logging;
using SharedCore.Model;
using SharedCore.Time;

namespace DalviDex.AssistedLiving.TimeAndAttendance.Request
{
	public class StartWorkshiftRequest : DalviDex.AssistedLiving.Request.AbstractLoggedInRequest<StartWorkshiftResponse, ITimeAndAttendanceSupportedCore>
	{
		private const string DEBUG_TAG = "StartWorkshiftRequest";

		public string PlannedWorkshiftId { get; set; } = string.Empty;

		protected override async Task<StartWorkshiftResponse> ProcessRequest()
		{
			Logger.Info(DEBUG_TAG, "Requested start of new workshift.");

			// ObjectId is a new GUID in "N" format, 32 hex digits with no hyphens. OrganizationId
			// is only a default here and is replaced by the planned workshift's organization
			// below.
			var startedWorkshift = new PerformedWorkshift
			{
				StartTime = TimeManager.GetTimeUTC(),
				ObjectId = Guid.NewGuid().ToString("N"),
				ResourceId = Core.AssistedLivingManager.Authorization.CurrentUserId,
				OrganizationId = Core.AssistedLivingManager.Authorization.CurrentOrganizationId,
				State = WorkshiftState.Ongoing,
			};

			if (!string.IsNullOrEmpty(PlannedWorkshiftId))
			{
				Logger.Info(DEBUG_TAG, $"New workshift is planned, PlannedWorkshiftId: {PlannedWorkshiftId}");

				// An empty PlannedWorkshiftId skips this branch entirely, so an unplanned shift
				// never touches planned data.
				var plannedWorkshift = await Core.TimeAndAttendance.Model.GetPlannedWorkshiftsById(PlannedWorkshiftId);
				// A missing planned workshift aborts the request before anything is stored, so
				// neither record is written.
				if (plannedWorkshift == null)
				{
					throw new TimeAndAttendanceException(TimeAndAttendanceErrorCode.MissingWorkshift, "Missing planned workshift.");
				}

				// The planned workshift is stored as Ongoing before the performed workshift is
				// stored.
				plannedWorkshift.State = WorkshiftState.Ongoing;
				await Core.TimeAndAttendance.Model.StorePlannedWorkshift(plannedWorkshift);

				startedWorkshift.IsPrePlanned = true;
				startedWorkshift.OrganizationId = plannedWorkshift.OrganizationId;
				startedWorkshift.PlannedId = plannedWorkshift.ObjectId;
				startedWorkshift.PlannedStartTime = plannedWorkshift.StartTime;
				startedWorkshift.PlannedEndTime = plannedWorkshift.EndTime;
			}

			await Core.TimeAndAttendance.Model.StoreWorkshift(startedWorkshift);

			// The workspace changes only after StoreWorkshift returns. All four lists are replaced
			// with new empty ones, so no activities from a previous shift carry over.
			Core.TimeAndAttendance.CurrentWorkspace.ActiveWorkshift = startedWorkshift;
			Core.TimeAndAttendance.CurrentWorkspace.ClientActivities = new ConcurrentObservableList<PerformedClientActivity>();
			Core.TimeAndAttendance.CurrentWorkspace.ResourceActivities = new ConcurrentObservableList<PerformedResourceActivity>();
			Core.TimeAndAttendance.CurrentWorkspace.PlannedClientActivities = new ConcurrentObservableList<PlannedClientActivity>();
			Core.TimeAndAttendance.CurrentWorkspace.PlannedResourceActivities = new ConcurrentObservableList<PlannedResourceActivity>();

			if (startedWorkshift.IsPrePlanned)
			{
				// PlannedId was copied from the planned workshift's ObjectId above, so these
				// lookups use the same id that was loaded.
				Core.TimeAndAttendance.CurrentWorkspace.PlannedClientActivities.AddRange(
					await Core.TimeAndAttendance.Model.GetPlannedClientActivitiesByPlannedWorkshiftId(startedWorkshift.PlannedId));
				Core.TimeAndAttendance.CurrentWorkspace.PlannedResourceActivities.AddRange(
					await Core.TimeAndAttendance.Model.GetPlannedResourceActivitiesByPlannedWorkshiftId(startedWorkshift.PlannedId));
			}

			Logger.Info(DEBUG_TAG, $"New workshift started successfully, WorkshiftId: {startedWorkshift.ObjectId}");

			// The state returned here is always Ongoing, because that is the only state this
			// method assigns.
			return new StartWorkshiftResponse
			{
				NewWorkshiftState = startedWorkshift.State,
			};
		}
	}
}
