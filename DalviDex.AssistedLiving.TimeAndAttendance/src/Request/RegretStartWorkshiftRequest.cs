/*
 * Undoes the start of the current workspace's active workshift. It reads the active shift's ID
 * from the workspace and loads the performed shift from the model. It refuses if that shift is
 * missing or has any client activity not in the Deleted state. Otherwise the planned workshift the
 * shift came from, if any, goes back to Planned and is stored. The performed shift is then marked
 * Deleted with its planned link cleared, the workspace is reset, and a background processing time
 * is set.
 */
using System;
using System.Threading.Tasks;
using DalviDex.AssistedLiving.Request;
using DalviDex.AssistedLiving.TimeAndAttendance.Exceptions;
using DalviDex.AssistedLiving.TimeAndAttendance.Model;
using DalviDex.AssistedLiving.TimeAndAttendance.Response;
using SharedCore;
using SharedCore.Logging;
using SharedCore.Request;
using SharedCore.Time;

namespace DalviDex.AssistedLiving.TimeAndAttendance.Request
{
    public class RegretStartWorkshiftRequest : AbstractWorkshiftStartedRequest<RegretStartWorkshiftResponse, ITimeAndAttendanceSupportedCore>
    {
        private const string DEBUG_TAG = "RegretStartWorkshiftRequest";

        protected override async Task<RegretStartWorkshiftResponse> ProcessRequest()
        {
            // This check runs before any model call, so a workspace with no active shift fails
            // without touching stored data.
            if (Core.TimeAndAttendance.CurrentWorkspace.ActiveWorkshift == null)
            {
                throw new TimeAndAttendanceException(TimeAndAttendanceErrorCode.WorkshiftNotStarted);
            }
            string workshiftId = Core.TimeAndAttendance.CurrentWorkspace.ActiveWorkshift.ObjectId;
            Logger.Info(DEBUG_TAG, $"Requested regret start of workshift, WorkshiftID: {workshiftId}" );

            PerformedWorkshift workshift = await Core.TimeAndAttendance.Model.GetWorkshiftById(workshiftId);

            if (workshift == null)
            {
                throw new TimeAndAttendanceException(TimeAndAttendanceErrorCode.MissingWorkshift);
            }

            var performedClientActivities = await Core.TimeAndAttendance.Model.GetPerformedClientActivitiesByWorkshiftId(workshiftId);
            // An empty list passes; a single activity not marked Deleted aborts before anything is
            // stored, so a rejected regret changes nothing.
            if ( performedClientActivities.Count > 0 )
            {
                foreach( PerformedClientActivity activity in performedClientActivities)
                {
                    if( activity.CurrentState != ActivityState.Deleted )
                    {
                        throw new TimeAndAttendanceException("Cannot regret start-workshift with ongoing avtivities.");
                    }
                }
            }


            // If the regretted workshift started from a planned start then
            // the planned workshift is reset and becomes available again
            PlannedWorkshift refundPlannedWorkshift = await workshift.GetPlannedWorkshift(Core.TimeAndAttendance.Model, false);
            if( refundPlannedWorkshift != null )
            {
                Logger.Info(DEBUG_TAG, $"The regretted workshift was planned restting state, PlannedWorkshiftID: {workshift.PlannedId}");
                refundPlannedWorkshift.State = WorkshiftState.Planned;
                await Core.TimeAndAttendance.Model.StorePlannedWorkshift(refundPlannedWorkshift);
            }

            // The planned link is cleared so the deleted shift no longer points at the planned
            // shift that was just made available again.
            workshift.IsPrePlanned      = false;
            workshift.PlannedId         = string.Empty;
            workshift.State = WorkshiftState.Deleted;

            // The reset runs before the store is awaited, so if StoreWorkshift throws, the
            // workspace has already been cleared.
            Core.TimeAndAttendance.CurrentWorkspace.ResetWorkspace();
            await Core.TimeAndAttendance.Model.StoreWorkshift(workshift);
            // Example: a regret at 14:00:00 local time sets the background processing time to
            // 14:00:05.
            Core.TimeAndAttendance.BackgroundWorkshiftProcessTime = TimeManager.GetTimeLocal().AddSeconds(5);
            Logger.Info(DEBUG_TAG, $"Successfully regretted start of workshift, WorkshiftID: {workshiftId}" );

            return new RegretStartWorkshiftResponse();
        }
    }
}
