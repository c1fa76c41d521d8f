/*
 * Models a workshift as actually worked, optionally linked by PlannedId to a planned workshift.
 * The Get methods lazily load and cache its performed activities and its planned workshift from
 * the passed ModelManager. The UpdateWithServer methods load the copy stored under ObjectId, apply
 * the server answer, store it, and then push a matching state onto the linked planned workshift.
 * GetWorkshiftStateMessage turns State into display text.
 */
using SharedCore.Logging;
using SharedResources.Resources;
using System;
using System.Threading.Tasks;

namespace DalviDex.AssistedLiving.TimeAndAttendance.Model
{
    public class PerformedWorkshift : Workshift
    {

        public bool IsPrePlanned { get; set; } = false;

        public string PlannedId { get; set; } = string.Empty;

        public DateTime? PlannedStartTime { get; set; } = null;

        public DateTime? PlannedEndTime { get; set; } = null;

        /// <summary>
        /// No method in this class clears these caches, so they reload only when a caller passes
        /// doRefresh.
        /// </summary>
        private PerformedClientActivityCollection performedClientActivities = null;
        private PerformedResourceActivityCollection performedResourceActivities = null;
        private PlannedWorkshift plannedWorkshift = null;



        public bool StartReported { get; set; }

        public bool EndReported { get; set; }
        public string ValidationFailureMessage { get; set; } = string.Empty;

        public async Task<PerformedClientActivityCollection> GetPerformedClientActivities(ModelManager modelManager, bool doRefresh = false)
        {
            if (performedClientActivities == null || doRefresh)
            {
                performedClientActivities = await modelManager.GetPerformedClientActivitiesByWorkshiftId(ObjectId);
            }

            return performedClientActivities;
        }

        public async Task<PerformedResourceActivityCollection> GetPerformedResourceActivities(ModelManager modelManager, bool doRefresh = false)
        {
            if (performedResourceActivities == null || doRefresh)
            {
                performedResourceActivities = await modelManager.GetPerformedResourceActivitiesByWorkshiftId(ObjectId);
            }

            return performedResourceActivities;
        }

        /// <summary>
        /// Returns null for an empty PlannedId before reading the cache, so a workshift without a
        /// plan never hands back a cached planned workshift.
        /// </summary>
        public async Task<PlannedWorkshift> GetPlannedWorkshift(ModelManager modelManager, bool doRefresh = false)
        {
            if (string.IsNullOrEmpty(PlannedId))
            {
                return null;
            }

            if (plannedWorkshift == null || doRefresh)
            {
                plannedWorkshift = await modelManager.GetPlannedWorkshiftsById(PlannedId);
            }


            return plannedWorkshift;
        }

        /// <summary>
        /// Does nothing if no workshift is stored under ObjectId. A stored Deleted state is kept;
        /// otherwise the server's state replaces it. For example, stored Ongoing with state
        /// OngoingReported becomes OngoingReported.
        /// </summary>
        internal async Task UpdateWithServerStart(ModelManager modelManager, WorkshiftState state, string failureMessage)
        {
            PerformedWorkshift existingWorkshift = await modelManager.GetWorkshiftById(ObjectId);

            if (existingWorkshift == null)
            {
                return;
            }

            existingWorkshift.StartReported = true;
            existingWorkshift.ValidationFailureMessage = failureMessage;
            existingWorkshift.State = existingWorkshift.State == WorkshiftState.Deleted ? WorkshiftState.Deleted : state;
            await modelManager.StoreWorkshift(existingWorkshift);

            // Called on the freshly loaded copy, whose cache is empty, so this always looks the
            // plan up by PlannedId.
            PlannedWorkshift plannedWorkshift = await existingWorkshift.GetPlannedWorkshift(modelManager);

            if (plannedWorkshift != null)
            {
                // The plan takes the server's state, not the stored one, except that Deleted maps
                // back to Planned. A locally Deleted shift therefore still passes, for example,
                // OngoingReported on to its plan.
                plannedWorkshift.State = state == WorkshiftState.Deleted ? WorkshiftState.Planned : state;
                await modelManager.StorePlannedWorkshift(plannedWorkshift);
            }
        }

        /// <summary>
        /// Same steps as UpdateWithServerStart, but it marks EndReported instead of StartReported.
        /// </summary>
        internal async Task UpdateWithServerEnd(ModelManager modelManager, WorkshiftState state, string failureMessage)
        {
            PerformedWorkshift existingWorkshift = await modelManager.GetWorkshiftById(ObjectId);

            if (existingWorkshift == null)
            {
                return;
            }

            existingWorkshift.EndReported = true;
            existingWorkshift.ValidationFailureMessage = failureMessage;
            existingWorkshift.State = existingWorkshift.State == WorkshiftState.Deleted ? WorkshiftState.Deleted : state;
            await modelManager.StoreWorkshift(existingWorkshift);

            PlannedWorkshift plannedWorkshift = await existingWorkshift.GetPlannedWorkshift(modelManager);

            if (plannedWorkshift != null)
            {
                plannedWorkshift.State = state == WorkshiftState.Deleted ? WorkshiftState.Planned : state;
                await modelManager.StorePlannedWorkshift(plannedWorkshift);
            }
        }

        /*
        * Returns a string representation of the current state. Used in gui.
        */
        internal string GetWorkshiftStateMessage()
        {
            // ValidationFailure shows the stored failure message instead of a fixed text. Any
            // state not listed gives an empty string.
            switch (State)
            {
                case WorkshiftState.Planned:
                    return SharedResource.TextWorkshiftStatePlanned;
                case WorkshiftState.Ongoing:
                    return SharedResource.TextWorkshiftStateOngoing;
                case WorkshiftState.OngoingReported:
                    return SharedResource.TextWorkshiftStateOngoingReported;
                case WorkshiftState.Ended:
                    return SharedResource.TextWorkshiftStateEnded;
                case WorkshiftState.EndedReported:
                    return SharedResource.TextWorkshiftStateEndedReported;
                case WorkshiftState.Approved:
                    return SharedResource.TextWorkshiftStateApproved;
                case WorkshiftState.ApprovedReported:
                    return SharedResource.TextWorkshiftStateApprovedReported;
                case WorkshiftState.ValidationFailure:
                    return ValidationFailureMessage;
                case WorkshiftState.Conflict:
                    return SharedResource.TextWorkshiftStateConflict;
                case WorkshiftState.Deleted:
                    return SharedResource.TextWorkshiftStateDeleted;
                default:
                    return string.Empty;
            }
        }
    }
}
