/*
 * Ends one performed resource activity by loading it by id, stamping a UTC end time and the Ended
 * state, and storing it. If the activity was pre-planned and carries a planned id, the linked
 * planned activity is first marked completed with the same state and stored. An analytics event is
 * sent last. A missing performed or planned record throws TimeAndAttendanceException before
 * anything is stored.
 */
using SharedCore.Logging;
using SharedCore.Time;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using DalviDex.AssistedLiving.TimeAndAttendance.Exceptions;
using DalviDex.AssistedLiving.TimeAndAttendance.Model;
using DalviDex.AssistedLiving.TimeAndAttendance.Response;

namespace DalviDex.AssistedLiving.TimeAndAttendance.Request
{
    public class EndResourceActivityRequest : AbstractEndActivityRequest
    {
        const string DEBUG_TAG = nameof(EndClientActivityRequest);

        /// <summary>
        /// Defaults to empty and is not checked here; the caller must set it before the request
        /// runs.
        /// </summary>
        public string ResourceActivityId { get; set; } = string.Empty;

        protected override async Task<EndActivityResponse> ProcessRequest()
        {
            Logger.Info(DEBUG_TAG, $"Requested end of ResourceActivity, ResourceActivityId: {ResourceActivityId}");

            var response = new EndActivityResponse();

            var resourceActivity = await Core.TimeAndAttendance.Model.GetPerformedResourceActivityById(ResourceActivityId);

            if (resourceActivity == null)
            {
                throw new TimeAndAttendanceException(TimeAndAttendanceErrorCode.MissingResourceActivity);
            }

            resourceActivity.EndTime = TimeManager.GetTimeUTC();
            resourceActivity.CurrentState = ActivityState.Ended;

            // Both conditions are needed, so a pre-planned activity with an empty PlannedId ends
            // without touching any planned record.
            if (resourceActivity.IsPrePlanned && !string.IsNullOrEmpty(resourceActivity.PlannedId))
            {
                Logger.Info(DEBUG_TAG, $"ResourceActivity is Planned, PlannedResourceActivityId: {resourceActivity.PlannedId}");

                var plannedResourceActivity = await Core.TimeAndAttendance.Model.GetPlannedResourceActivityById(resourceActivity.PlannedId);

                if (plannedResourceActivity == null)
                {
                    throw new TimeAndAttendanceException(TimeAndAttendanceErrorCode.MissingPlannedResourceActivity);
                }

                plannedResourceActivity.IsCompleted = true;
                // Copies the Ended state set just above, so the planned and performed records
                // agree.
                plannedResourceActivity.CurrentState = resourceActivity.CurrentState;

                await Core.TimeAndAttendance.Model.StorePlannedResourceActivity(plannedResourceActivity);
            }

            // Stored only after the planned branch succeeds; if the planned lookup throws, the
            // performed activity stays unsaved.
            await Core.TimeAndAttendance.Model.StorePerformedResourceActivity(resourceActivity);

            Logger.Info(DEBUG_TAG, $"Successfully marked ResourceActivity as ended, ResourceActivityId: {resourceActivity.ObjectId}");

            // Reports IsPrePlanned even when the planned branch was skipped for lack of a
            // PlannedId.
            TrackResourceActivity(resourceActivity.IsPrePlanned);

            return response;
        }

        private void TrackResourceActivity(bool prePlanned)
        {
            // PlannedWorkshift is sent as an empty string when there is no active workshift.
            Core.Analytics.TrackEvent("ResourceActivity", new Dictionary<string, string>{
                { "ActivityOperation", "End" },
                { "PlannedActivity", prePlanned.ToString() },
                { "PlannedWorkshift", Core.TimeAndAttendance.CurrentWorkspace.ActiveWorkshift?.IsPrePlanned.ToString() ?? string.Empty },
            });
        }
    }
}
