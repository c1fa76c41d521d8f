/*
 * Cancels a performed client activity by setting it to Deleted and storing it. If the activity was
 * pre-planned, it then loads the linked planned activity, sets it back to Planned and stores it
 * too. After both stores succeed, it logs the cancel, sends an analytics event and returns an
 * empty response. Each step awaits the model in turn, so a failure stops the steps that follow it.
 */
using System;
using System.Threading.Tasks;

using SharedCore.Logging;

using DalviDex.AssistedLiving.TimeAndAttendance.Model;
using DalviDex.AssistedLiving.TimeAndAttendance.Exceptions;
using DalviDex.AssistedLiving.TimeAndAttendance.Response;
using System.Collections.Generic;

namespace DalviDex.AssistedLiving.TimeAndAttendance.Request
{
    public class CancelClientActivityRequest : AbstractWorkshiftStartedRequest<CancelActivityResponse, ITimeAndAttendanceSupportedCore>
    {
        private const string DEBUG_TAG = nameof(CancelClientActivityRequest);

        /// <summary>
        /// Defaults to empty rather than null; whatever value is set goes straight to the lookup,
        /// and a miss ends in MissingClientActivity.
        /// </summary>
        public string ClientActivityId { get; set; } = string.Empty;

        protected override async Task<CancelActivityResponse> ProcessRequest()
        {
            Logger.Info(DEBUG_TAG, $"Requested Cancel of ClientActivity, ClientActivityId: {ClientActivityId}");

            var clientActivity = await Core.TimeAndAttendance.Model.GetPerformedClientActivityById(this.ClientActivityId);
            // A missing activity throws before any state is changed, so nothing is stored.
            if (clientActivity is null)
            {
                throw new TimeAndAttendanceException(TimeAndAttendanceErrorCode.MissingClientActivity);
            }

            // The deletion is stored before the plan is touched, so if the planned lookup below
            // throws, this deletion is already saved.
            clientActivity.CurrentState = ActivityState.Deleted;
            await Core.TimeAndAttendance.Model.StorePerformedClientActivity(clientActivity);

            if (clientActivity.IsPrePlanned)
            {
                Logger.Info(DEBUG_TAG, $"ClientActivity is Planned, PlannedClientActivityId: {clientActivity.PlannedId}, resetting state");

                var plannedActivity = await Core.TimeAndAttendance.Model.GetPlannedClientActivityById(clientActivity.PlannedId);
                if (plannedActivity is null)
                {
                    throw new TimeAndAttendanceException(TimeAndAttendanceErrorCode.MissingPlannedClientActivity);
                }

                // Only the planned record's state is reset; the performed record stays Deleted.
                plannedActivity.CurrentState = ActivityState.Planned;
                await Core.TimeAndAttendance.Model.StorePlannedClientActivity(plannedActivity);
            }

            Logger.Info(DEBUG_TAG, $"Successfully canceled a ClientActivity, ClientActivityId: {ClientActivityId}");

            // Tracking runs only when every lookup and store above has completed, because any
            // exception skips it.
            this.TrackClientActivity(clientActivity.IsPrePlanned);

            return new CancelActivityResponse();
        }

        private void TrackClientActivity(bool prePlanned)
        {
            // prePlanned.ToString() yields "True" or "False"; PlannedWorkshift takes the same form
            // from the active workshift, or an empty string when there is no active workshift.
            Core.Analytics.TrackEvent("ClientActivity", new Dictionary<string, string>
            {
                { "ActivityOperation", "Cancel" },
                { "PlannedActivity", prePlanned.ToString() },
                { "PlannedWorkshift", this.Core.TimeAndAttendance.CurrentWorkspace.ActiveWorkshift?.IsPrePlanned.ToString() ?? string.Empty }
            });
        }
    }
}
