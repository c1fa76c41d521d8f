/*
 * Starts a resource activity for the current user inside the active workshift. It checks that a
 * workshift is running and that the resource task exists, then builds a new ongoing performed
 * activity from that task. When a planned activity id is given, the plan takes the same state and
 * lends its details to the activity. The performed activity is stored after any plan update, and
 * an analytics event records whether it was planned.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using DalviDex.AssistedLiving.Authorization;
using DalviDex.AssistedLiving.TimeAndAttendance.Exceptions;
using DalviDex.AssistedLiving.TimeAndAttendance.Model;
using DalviDex.AssistedLiving.TimeAndAttendance.Response;
using SharedCore;
using SharedCore.Analytics;
using SharedCore.Logging;
using SharedCore.Request;
using SharedCore.Time;

namespace DalviDex.AssistedLiving.TimeAndAttendance.Request
{
    public class StartResourceActivityRequest : AbstractStartActivityRequest
    {

        private const string DEBUG_TAG = "StartResourceActivity";

        /// <summary>
        /// Required: an empty value and an id with no matching task both fail with the same
        /// MissingResourceTask code.
        /// </summary>
        public string ResourceTaskId { get; set; } = string.Empty;

        /// <summary>
        /// Optional: empty means an unplanned activity, and a non-empty id that matches nothing
        /// fails with MissingPlannedResourceActivity.
        /// </summary>
        public string PlannedResourceActivityId { get; set; } = string.Empty;

        protected override async Task<StartActivityResponse> ProcessRequest()
        {
            Logger.Info(DEBUG_TAG, $"Requested start of ResourceActivity, ResourceTaskId: {ResourceTaskId}");

            StartActivityResponse response = new StartActivityResponse();

            // Checked first because the activity built below reads ActiveWorkshift.ObjectId
            // without a null check.
            if (Core.TimeAndAttendance.CurrentWorkspace.ActiveWorkshift == null)
            {
                throw new TimeAndAttendanceException(TimeAndAttendanceErrorCode.WorkshiftNotStarted);
            }

            if (string.IsNullOrEmpty(ResourceTaskId))
            {
                throw new TimeAndAttendanceException(TimeAndAttendanceErrorCode.MissingResourceTask);
            }

            ResourceTask resourceTask = await Core.TimeAndAttendance.Model.GetResourceTaskById(ResourceTaskId);
            if (resourceTask == null)
            {
                throw new TimeAndAttendanceException(TimeAndAttendanceErrorCode.MissingResourceTask);
            }

            // The "N" format gives a 32-character hex id without dashes; the task name is only a
            // default that a planned activity overwrites.
            PerformedResourceActivity startedActivity = new PerformedResourceActivity
            {
                ObjectId = Guid.NewGuid().ToString("N"),
                StartTime = TimeManager.GetTimeUTC(),
                CurrentState = ActivityState.Ongoing,
                ResourceTaskId = resourceTask.ObjectId,
                Name = resourceTask.Name,
                IsPrePlanned = false,
                ResourceId = Core.TimeAndAttendance.Authorization.CurrentUserId,
                WorkshiftId = Core.TimeAndAttendance.CurrentWorkspace.ActiveWorkshift.ObjectId,
                OrganizationId = Core.TimeAndAttendance.Authorization.CurrentOrganizationId,
            };

            if (!string.IsNullOrEmpty(PlannedResourceActivityId))
            {
                Logger.Info(DEBUG_TAG, $"ResourceActivity is Planned, PlannedResourceActivityId: {PlannedResourceActivityId}");
                PlannedResourceActivity plannedResourceActivity = await Core.TimeAndAttendance.Model.GetPlannedResourceActivityById(PlannedResourceActivityId);
                if (plannedResourceActivity == null)
                {
                    throw new TimeAndAttendanceException(TimeAndAttendanceErrorCode.MissingPlannedResourceActivity);
                }

                // The plan is set to Ongoing and saved before the performed activity exists, so a
                // failure in the later store leaves the plan started with no performed record.
                plannedResourceActivity.CurrentState = startedActivity.CurrentState;
                await Core.TimeAndAttendance.Model.StorePlannedResourceActivity(plannedResourceActivity);

                // The planned values replace the task-derived defaults and keep the planned time
                // window beside the actual start time.
                startedActivity.IsPrePlanned = true;
                startedActivity.Name = plannedResourceActivity.Name;
                startedActivity.Description = plannedResourceActivity.Description;
                startedActivity.PlannedId = plannedResourceActivity.ObjectId;
                startedActivity.PlannedStartTime = plannedResourceActivity.StartTime;
                startedActivity.PlannedEndTime = plannedResourceActivity.EndTime;
            }

            await Core.TimeAndAttendance.Model.StorePerformedResourceActivity(startedActivity);
            Logger.Info(DEBUG_TAG, $"Successfully started ResourceActivity with ID: {startedActivity.ObjectId}");

            // The response holds only the new state, which is always Ongoing here.
            response.NewActivityState = startedActivity.CurrentState;

            // Tracking runs only after a successful store, so failed starts send no event.
            TrackResourceActivity(startedActivity.IsPrePlanned);
            
            return response;
        }

        private void TrackResourceActivity(bool prePlanned)
        {
            Core.Analytics.TrackEvent("ResourceActivity", new Dictionary<string, string>
            {
                { "ActivityOperation", "Start" },
                { "PlannedActivity", prePlanned.ToString() },
                { "PlannedWorkshift", Core.TimeAndAttendance.CurrentWorkspace.ActiveWorkshift?.IsPrePlanned.ToString() ?? string.Empty },
            });
        }
    }
}
