/*
 * Cancels a performed resource activity by setting it to Deleted and storing it. If the activity
 * was pre-planned, it then loads the linked planned resource activity, sets it back to Planned and
 * stores it. After that it logs the cancel, sends an analytics event and returns an empty
 * response. Because each step awaits the one before, a failure part way leaves the earlier stores
 * in place and skips the rest.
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
    public class CancelResourceActivityRequest : AbstractWorkshiftStartedRequest<CancelActivityResponse, ITimeAndAttendanceSupportedCore>
    {
        private const string DEBUG_TAG = nameof(CancelResourceActivityRequest);

        /// <summary>
        /// Defaults to empty rather than null; any value, including empty, is passed unchecked to
        /// the lookup, and a miss throws MissingResourceActivity.
        /// </summary>
        public string ResourceActivityId { get; set; } = string.Empty;

        protected override async Task<CancelActivityResponse> ProcessRequest()
        {
            Logger.Info(DEBUG_TAG, $"Requested Cancel of ResourceActivity, ResourceActivityId: {ResourceActivityId}");

            var resourceActivity = await Core.TimeAndAttendance.Model.GetPerformedResourceActivityById(this.ResourceActivityId);
            // Throwing here happens before any state change, so a bad id stores nothing.
            if (resourceActivity is null)
            {
                throw new TimeAndAttendanceException(TimeAndAttendanceErrorCode.MissingResourceActivity);
            }

            // The deletion is stored first; if the planned record is then missing, the exception
            // leaves the performed record Deleted while the plan is untouched.
            resourceActivity.CurrentState = ActivityState.Deleted;
            await Core.TimeAndAttendance.Model.StorePerformedResourceActivity(resourceActivity);

            if (resourceActivity.IsPrePlanned)
            {
                Logger.Info(DEBUG_TAG, $"ResourceActivity is Planned, PlannedResourceActivityId: {resourceActivity.PlannedId}, resetting state");

                var plannedActivity = await Core.TimeAndAttendance.Model.GetPlannedResourceActivityById(resourceActivity.PlannedId);
                if (plannedActivity is null)
                {
                    throw new TimeAndAttendanceException(TimeAndAttendanceErrorCode.MissingPlannedResourceActivity);
                }

                // Only the state is reset on the planned record.
                plannedActivity.CurrentState = ActivityState.Planned;
                await Core.TimeAndAttendance.Model.StorePlannedResourceActivity(plannedActivity);
            }

            Logger.Info(DEBUG_TAG, $"Successfully canceled a ResourceActivity, ResourceActivityId: {ResourceActivityId}");

            // This is reached only if nothing above threw.
            this.TrackResourceActivity(resourceActivity.IsPrePlanned);

            return new CancelActivityResponse();
        }

        private void TrackResourceActivity(bool prePlanned)
        {
            // The event records "Cancel", the activity's pre-planned flag as "True" or "False",
            // and the active workshift's flag, or an empty string when no workshift is active.
            Core.Analytics.TrackEvent("ResourceActivity", new Dictionary<string, string>
            {
                { "ActivityOperation", "Cancel" },
                { "PlannedActivity", prePlanned.ToString() },
                { "PlannedWorkshift", this.Core.TimeAndAttendance.CurrentWorkspace.ActiveWorkshift?.IsPrePlanned.ToString() ?? string.Empty }
            });
        }
    }
}
