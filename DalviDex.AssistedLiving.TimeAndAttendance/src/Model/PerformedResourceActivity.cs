/*
 * Models a resource activity as it was carried out, with lazily cached links to its planned
 * activity and to its resource task. The getters load from the passed ModelManager on first use,
 * or when doRefresh is true, and InvalidateCachedData drops both caches. UpdateWithServerStart and
 * UpdateWithServerEnd load the copy stored under ObjectId, apply the server answer to it, mirror
 * the resulting state onto this object and store the copy. They follow the same state rules as the
 * client activity version.
 */
using SharedCore.Logging;
using System;
using System.Threading.Tasks;

namespace DalviDex.AssistedLiving.TimeAndAttendance.Model
{
    public class PerformedResourceActivity : ResourceActivity
    {

        private const string DEBUG_TAG = "PerformedResourceActivity";

        public bool IsPrePlanned { get; set; } = false;
        public string PlannedId { get; set; } = string.Empty;
        /// <summary>
        /// Key passed to GetResourceTaskById. Unlike PlannedId, it is not checked for empty before
        /// the lookup.
        /// </summary>
        public string ResourceTaskId { get; set; } = string.Empty;
        public DateTime? PlannedStartTime { get; set; } = null;
        public DateTime? PlannedEndTime { get; set; } = null; // cache, not modified here but planned resource activity model manager

        private PlannedResourceActivity plannedResourceActivity = null;
        private ResourceTask performedResourceTask = null;

        public DateTime? EditTime { get; set; } = null;
        public DateTime? EditedStartTime { get; set; } = null;
        public DateTime? EditedEndTime { get; set; } = null;


        /// <summary>
        /// When PlannedId is empty the lookup is skipped and the cached value is returned, which is
        /// null on a fresh object.
        /// </summary>
        public async Task<PlannedResourceActivity> GetPlannedActivity(ModelManager modelManager, bool doRefresh = false)
        {
            if (plannedResourceActivity == null || doRefresh)
            {
                if (!string.IsNullOrEmpty(PlannedId))
                {
                    plannedResourceActivity = await modelManager.GetPlannedResourceActivityById(PlannedId);
                }
            }

            return plannedResourceActivity;
        }

        public async Task<ResourceTask> GetResourceTask(ModelManager modelManager, bool doRefresh = false)
        {
            if (performedResourceTask == null || doRefresh)
            {
                // Runs even when ResourceTaskId is empty, its default.
                performedResourceTask = await modelManager.GetResourceTaskById(ResourceTaskId);
            }

            return performedResourceTask;
        }

        /// <summary>
        /// Clears only the two caches declared in this class, so the next getter calls reload them
        /// from the ModelManager.
        /// </summary>
        public override void InvalidateCachedData()
        {
            plannedResourceActivity = null;
            performedResourceTask = null;
        }

        public bool StartReported { get; set; }
        public bool EndReported { get; set; }
        public string ValidationFailureMessage { get; set; } = string.Empty;

        /// <summary>
        /// Does nothing if no activity is stored under ObjectId. Only a stored Ongoing state
        /// advances to OngoingReported. StartReported and the failure message are set on the stored
        /// copy whatever its state is.
        /// </summary>
        internal async Task UpdateWithServerStart(ModelManager modelManager, string failureMessage)
        {
            PerformedResourceActivity existingActivity = await modelManager.GetPerformedResourceActivityById(ObjectId);

            if (existingActivity == null)
            {
                return;
            }

            if (existingActivity.CurrentState == ActivityState.Ongoing)
            {
                existingActivity.CurrentState = ActivityState.OngoingReported;
            }
            else
            {
                Logger.Info(DEBUG_TAG, $"No change in state since current state is no longer Ongoing. Status is {existingActivity.CurrentState}");

            }

            existingActivity.ValidationFailureMessage = failureMessage;
            existingActivity.StartReported = true;
            this.CurrentState = existingActivity.CurrentState;

            await modelManager.StorePerformedResourceActivity(existingActivity);

        }

        /// <summary>
        /// EndedReported means the end was accepted. On success, the state changes only while this
        /// object's EditTime still equals the stored one. An edit made while the report was in
        /// flight leaves the state for the next report.
        /// </summary>
        internal async Task UpdateWithServerEnd(ModelManager modelManager, ActivityState state, string failureMessage)
        {
            PerformedResourceActivity existingActivity = await modelManager.GetPerformedResourceActivityById(ObjectId);

            if (existingActivity == null)
            {
                return;
            }

             
            
            // Set on every path past the null check, even when the state stays as it is.
            existingActivity.ValidationFailureMessage = failureMessage;
            existingActivity.EndReported = true;
            if (state == ActivityState.EndedReported)
            {
                if (this.EditTime == existingActivity.EditTime)
                {
                    Logger.Info(DEBUG_TAG, $"End reported successfully, updating state...");

                    // Deleted is kept, Declined and DeclinedReported both end as DeclinedReported,
                    // and any other state becomes EndedReported.
                    if (existingActivity.CurrentState == ActivityState.Deleted)
                    {
                        existingActivity.CurrentState = ActivityState.Deleted;
                    }
                    else if (existingActivity.CurrentState == ActivityState.Declined)
                    {
                        existingActivity.CurrentState = ActivityState.DeclinedReported;
                    }
                    else if (existingActivity.CurrentState == ActivityState.DeclinedReported)
                    {
                        existingActivity.CurrentState = ActivityState.DeclinedReported;
                    }
                    else
                    {
                        existingActivity.CurrentState = ActivityState.EndedReported;
                    }
                }
                else
                {
                    Logger.Info(DEBUG_TAG, $"End reported successfully, but somebody edited us while we were busy. Do not update status and let timer report the edited state next tick...");

                }
            }
            else
            {
                Logger.Info(DEBUG_TAG, $"End was not successfully reported, updating to state {state} instead...");
                // For any answer other than EndedReported, the server's state replaces the stored
                // state unconditionally.
                existingActivity.CurrentState = state;
            }

            

            // Keeps this instance in step with the copy that is about to be stored.
            this.CurrentState = existingActivity.CurrentState;

            await modelManager.StorePerformedResourceActivity(existingActivity);
        }
    }
}
