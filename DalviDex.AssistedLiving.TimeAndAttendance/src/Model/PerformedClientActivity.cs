/*
 * Models a client activity as it was carried out, linked by PlannedId to the planned activity it
 * came from. Each Get method loads its object or collection from the passed ModelManager on the
 * first call, or when doRefresh is true, and keeps it in a private field until
 * InvalidateCachedData clears them all. The two UpdateWithServer methods apply a server answer to
 * the copy stored under ObjectId rather than to this instance. Each one loads that copy, changes
 * its flags and state, mirrors the resulting state onto this object and stores the loaded copy.
 */
using SharedCore.Logging;
using System;
using System.Threading.Tasks;
using DalviDex.AssistedLiving.DigitalKey.Model;

namespace DalviDex.AssistedLiving.TimeAndAttendance.Model
{
    public class PerformedClientActivity : ClientActivity
    {

        private const string DEBUG_TAG = "PerformedClientActivity";

        public bool IsPrePlanned { get; set; } = false;
        public string PlannedId { get; set; } = string.Empty;
        public DateTime? PlannedStartTime { get; set; } = null;

        public DateTime? PlannedEndTime { get; set; } = null; // cache, not modified here but planned client activity model manager

        /// <summary>
        /// Lazily filled caches. A null value means the data has not been loaded yet, or was
        /// cleared by InvalidateCachedData.
        /// </summary>
        private PlannedClientActivityCommentCollection plannedClientActivityComments = null;
        private PlannedClientActivity plannedClientActivity = null;
        private ProvidedServiceCollection providedServices = null;
        private PerformedSpecifiedTimeCollection specifiedTimes = null;
        private ActivityNoteCollection clientNotes = null;

        public DateTime? EditTime { get; set; } = null;
        public DateTime? EditedStartTime { get; set; } = null;
        public DateTime? EditedEndTime { get; set; } = null;

        public bool IsDoubleManned { get; set; } = false;
        public RenritoObjectType StartActivityReceiptType { get; set; }
        public string StartActivityReceiptDeviceId { get; set; } = string.Empty;

        public RenritoObjectType EndActivityReceiptType { get; set; }
        public string EndActivityReceiptDeviceId { get; set; } = string.Empty;

        public ActivityStatus Status { get; set; }

        /// <summary>
        /// Looks the comments up by PlannedId, not ObjectId, so it returns the comments of the
        /// planned activity this one was performed from.
        /// </summary>
        public async Task<PlannedClientActivityCommentCollection> GetPlannedClientActivityComments(ModelManager modelManager, bool doRefresh = false)
        {
            if (plannedClientActivityComments is null || doRefresh)
            {
                plannedClientActivityComments = await modelManager.GetPlannedActivityCommentsByPlannedClientActivityId(PlannedId);
            }

            return plannedClientActivityComments;
        }

        /// <summary>
        /// Fills the inherited plannedServices field using PlannedId. No check is made for an empty
        /// PlannedId, so the lookup runs even when the activity has no plan.
        /// </summary>
        public override async Task<ServiceCollection> GetPlannedServices(ModelManager modelManager, bool doRefresh = false)
        {
            if (plannedServices is null || doRefresh)
            {
                plannedServices = await modelManager.GetPlannedServicesByPlannedClientActivityId(PlannedId);
            }

            return plannedServices;
        }

        /// <summary>
        /// When PlannedId is empty, no lookup is made and the field is returned as it is. That is
        /// null on a fresh object, or a value loaded earlier if the id was cleared afterwards.
        /// </summary>
        public async Task<PlannedClientActivity> GetPlannedActivity(ModelManager modelManager, bool doRefresh = false)
        {
            if (plannedClientActivity == null || doRefresh)
            {
                if (!string.IsNullOrEmpty(PlannedId))
                {
                    plannedClientActivity = await modelManager.GetPlannedClientActivityById(PlannedId);
                }
            }

            return plannedClientActivity;
        }

        /**
         * Requests provided services from modelmanager,
         * caches results until refresh flag is set true
         */
        public async Task<ProvidedServiceCollection> GetProvidedServices(ModelManager modelManager, bool doRefresh = false)
        {
            if (providedServices == null || doRefresh)
            {
                // Keyed by this activity's own ObjectId, unlike the planned lookups above, which
                // use PlannedId.
                providedServices = await modelManager.GetProvidedServicesByClientActivityId(ObjectId);
            }

            return providedServices;
        }

        /**
        * Requests specified times from modelmanager,
        * caches results until refresh flag is set true
        */
        public async Task<PerformedSpecifiedTimeCollection> GetSpecifiedTimes(ModelManager modelManager, bool doRefresh = false)
        {
            if (specifiedTimes == null || doRefresh)
            {
                specifiedTimes = await modelManager.GetPerformedSpecifiedTimesByPerformedClientActivityId(ObjectId);
            }

            return specifiedTimes;
        }

        public async Task<ActivityNoteCollection> GetNotes(ModelManager modelManager, bool doRefresh = false)
        {
            if (clientNotes == null || doRefresh)
            {
                // Cached like the other getters, so notes added elsewhere only appear after a
                // refresh or after InvalidateCachedData.
                clientNotes = await modelManager.GetActivityNotesByActivityId(ObjectId);
            }

            return clientNotes;
        }

        /// <summary>
        /// Runs the base invalidation first, then nulls every cache held here, including the
        /// inherited plannedServices field. The next call to each getter then reloads from the
        /// ModelManager.
        /// </summary>
        public override void InvalidateCachedData()
        {
            base.InvalidateCachedData();

            plannedServices = null;
            plannedClientActivityComments = null;
            plannedClientActivity = null;
            providedServices = null;
            specifiedTimes = null;
            clientNotes = null;
        }

        /// <summary>
        /// Set on the stored copy once the server has answered the start or the end report. They
        /// are never cleared in this class.
        /// </summary>
        public bool StartReported { get; set; }
        public bool EndReported { get; set; }
        public string ValidationFailureMessage { get; set; } = string.Empty;

        /// <summary>
        /// If nothing is stored under ObjectId, the server answer is dropped and nothing is stored.
        /// </summary>
        internal async Task UpdateWithServerStart(ModelManager modelManager, string failureMessage)
        {
            PerformedClientActivity existingActivity = await modelManager.GetPerformedClientActivityById(ObjectId);

            if (existingActivity == null)
            {
                return;
            }

            // Only Ongoing moves to OngoingReported. Any other state is kept, so an activity that
            // was already Ended before the answer arrived stays Ended.
            if (existingActivity.CurrentState == ActivityState.Ongoing)
            {
                existingActivity.CurrentState = ActivityState.OngoingReported;
            }
            else
            {
                Logger.Info(DEBUG_TAG, $"No change in state since current state is no longer Ongoing. Status is {existingActivity.CurrentState}");

            }

            // The failure message and StartReported are set whether or not the state changed.
            existingActivity.ValidationFailureMessage = failureMessage;
            existingActivity.StartReported = true;
            // Copies the stored state onto this instance, so the caller's object matches what is
            // about to be stored.
            this.CurrentState = existingActivity.CurrentState;

            await modelManager.StorePerformedClientActivity(existingActivity);
        }

        /// <summary>
        /// Pass EndedReported to mean the end was accepted. Any other value is written to the
        /// stored copy as its new state.
        /// </summary>
        internal async Task UpdateWithServerEnd(ModelManager modelManager, ActivityState state, string failureMessage)
        {
            PerformedClientActivity existingActivity = await modelManager.GetPerformedClientActivityById(ObjectId);

            if (existingActivity == null)
            {
                return;
            }


            // These two fields are set on every path past the null check, including the case where
            // the state is left alone.
            existingActivity.ValidationFailureMessage = failureMessage;
            existingActivity.EndReported = true;
            if (state == ActivityState.EndedReported)
                {
                    // An EditTime that changed between sending and answering means the activity
                    // was edited meanwhile, so the state is left for the next report.
                    if (this.EditTime == existingActivity.EditTime)
                    {
                        Logger.Info(DEBUG_TAG, $"End reported successfully, updating state...");

                        // Deleted stays Deleted, and Declined or DeclinedReported become
                        // DeclinedReported. Every other stored state, for example Ongoing or
                        // Ended, becomes EndedReported.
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
                   // The server's state overwrites whatever the stored copy held, whether or not
                   // it was edited meanwhile.
                   existingActivity.CurrentState = state;           
                }

        

            // Both branches end here, so this object always ends up with the stored copy's final
            // state.
            this.CurrentState = existingActivity.CurrentState;

            await modelManager.StorePerformedClientActivity(existingActivity);
        }
    }
}
