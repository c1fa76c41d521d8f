/*
 * Ends the current workspace's active workshift once it exists in the model, is in an ongoing
 * state and has no ongoing client or resource activities; any failed check throws a
 * TimeAndAttendanceException. It then stamps the UTC end time, sets the state from SignWorkshift,
 * resets the workspace and stores the workshift. Next it marks any linked planned workshift
 * completed and schedules background workshift processing.
 */
using System.Threading.Tasks;
using SharedCore.Logging;
using SharedCore.Request;
using SharedCore.Time;
using SharedResources.Resources;
using DalviDex.AssistedLiving.TimeAndAttendance.Exceptions;
using DalviDex.AssistedLiving.TimeAndAttendance.Model;
using DalviDex.AssistedLiving.TimeAndAttendance.Response;

namespace DalviDex.AssistedLiving.TimeAndAttendance.Request
{
    public abstract class AbstractEndWorkshiftRequest<C> : AbstractWorkshiftStartedRequest<EndWorkshiftResponse, C> where C : ITimeAndAttendanceSupportedCore
    {
        const string DEBUG_TAG = "EndWorkshiftRequest";

        /// <summary>
        /// When true the workshift ends as Approved, otherwise as Ended; the chosen state is also
        /// returned in the response.
        /// </summary>
        public bool SignWorkshift { get; set; }

        protected override async Task<EndWorkshiftResponse> ProcessRequest()
        {
            // An active workshift on the workspace is required; without one nothing is loaded or
            // changed.
            if (Core.TimeAndAttendance.CurrentWorkspace.ActiveWorkshift == null)
            {
                throw new TimeAndAttendanceException(TimeAndAttendanceErrorCode.WorkshiftNotStarted);
            }

            string workshiftId = Core.TimeAndAttendance.CurrentWorkspace.ActiveWorkshift.ObjectId;
            Logger.Info(DEBUG_TAG, $"Requested end of workshift, WorkshiftID: {workshiftId} SignWorkshift: {SignWorkshift}");

            // The workshift is reloaded from the model by id, and that record is what gets
            // checked, modified and stored.
            PerformedWorkshift worshift = await Core.TimeAndAttendance.Model.GetWorkshiftById(workshiftId);
            if (worshift == null)
            {
                throw new TimeAndAttendanceException(TimeAndAttendanceErrorCode.MissingWorkshift);
            }

            // Both the plain and the reported ongoing states count as started; any other state,
            // such as Ended, is rejected.
            if (worshift.State != WorkshiftState.Ongoing && worshift.State != WorkshiftState.OngoingReported)
            {
                throw new TimeAndAttendanceException(TimeAndAttendanceErrorCode.WorkshiftNotStarted);
            }

            // Client and resource activities are checked separately so the error code tells which
            // kind is still ongoing; the first ongoing one found stops the request before anything
            // is written.
            var activities = await Core.TimeAndAttendance.Model.GetPerformedClientActivitiesByWorkshiftId(workshiftId);
            foreach (var act in activities)
            {
                if (act.CurrentState == ActivityState.Ongoing || act.CurrentState == ActivityState.OngoingReported)
                {
                    throw new TimeAndAttendanceException(TimeAndAttendanceErrorCode.WorkshiftContainsOngoingClientActivites);
                }
            }

            var resourceAct = await Core.TimeAndAttendance.Model.GetPerformedResourceActivitiesByWorkshiftId(workshiftId);
            foreach (var act in resourceAct)
            {
                if (act.CurrentState == ActivityState.Ongoing || act.CurrentState == ActivityState.OngoingReported)
                {
                    throw new TimeAndAttendanceException(TimeAndAttendanceErrorCode.WorkshiftContainsOngoingResourceActivites);
                }
            }

            // End of activity check.
            worshift.EndTime = TimeManager.GetTimeUTC();

            if (SignWorkshift)
            {
                worshift.State = WorkshiftState.Approved;
            }
            else
            {
                worshift.State = WorkshiftState.Ended;
            }

            // The reset happens before the store below, and only when the workspace still points
            // at the same workshift after the awaited lookups.
            if (Core.TimeAndAttendance.CurrentWorkspace.ActiveWorkshift.ObjectId == workshiftId)
            {
                Core.TimeAndAttendance.CurrentWorkspace.ResetWorkspace();
            }

            await Core.TimeAndAttendance.Model.StoreWorkshift(worshift);

            // Runs after the performed workshift is already stored, so a missing planned workshift
            // throws with the workshift saved as ended.
            if (worshift.IsPrePlanned && !string.IsNullOrEmpty(worshift.PlannedId))
            {
                Logger.Info(DEBUG_TAG, $"The ended workshift was planned, PlannedWorkshiftID: {worshift.PlannedId}");

                var plannedWorkshift = await Core.TimeAndAttendance.Model.GetPlannedWorkshiftsById(worshift.PlannedId);
                if (plannedWorkshift == null)
                {
                    throw new TimeAndAttendanceException(TimeAndAttendanceErrorCode.MissingWorkshift, "Missing planned workshift.");
                }

                plannedWorkshift.IsCompleted = true;
                plannedWorkshift.State = WorkshiftState.Ended;

                await Core.TimeAndAttendance.Model.StorePlannedWorkshift(plannedWorkshift);
            }

            // Schedules background workshift processing five seconds from now in local time, e.g.
            // 14:00:00 becomes 14:00:05.
            Core.TimeAndAttendance.BackgroundWorkshiftProcessTime = TimeManager.GetTimeLocal().AddSeconds(5);
            Logger.Info(DEBUG_TAG, $"Sucessfully marked workshift as ended, WorkshiftID: {workshiftId} SignWorkshift: {SignWorkshift}");

            var message = SharedResource.TextWorkshiftEndedMessage;
            return new EndWorkshiftResponse() { NewWorkshiftState = worshift.State, Message = message };
        }
    }
}
