/*
 * Abstract base for timed activities: it holds optional start and end times, identifying strings
 * and a state that remembers the one before it. It loads its Resource through a ModelManager on
 * first use and keeps it cached until a refresh is asked for.
 */
using SharedCore.Model;
using System;
using System.Threading.Tasks;
using DalviDex.AssistedLiving.Model;

namespace DalviDex.AssistedLiving.TimeAndAttendance.Model
{
    public abstract class Activity : IdentifiableObject
    {
        #region State Variables

        private ActivityState currentState;

        public ActivityState PreviousState { get; internal set; }

        public ActivityState CurrentState
        {
            get
            {
                return (currentState);
            }
            set
            {
                // PreviousState moves only when the new value differs, so a change from A to B
                // followed by B again leaves PreviousState at A.
                if (currentState != value)
                {
                    PreviousState = currentState;
                }
                currentState = value;
            }
        }

        #endregion

        protected Resource resource;

        #region Properties

        public DateTime? StartTime { get; set; }
        public DateTime? EndTime { get; set; }

        public string Name { get; set; } = string.Empty;
        public string Description { get; set; } = string.Empty;
        public string OrganizationId { get; set; } = string.Empty;
        public string WorkshiftId { get; set; } = string.Empty;
        public string ResourceId { get; set; } = string.Empty;

        #endregion

        #region Abstract Methods

        public abstract ActivityType GetActivityType();

        #endregion

        public async Task<Resource> GetResource(ModelManager modelManager, bool doRefresh = false)
        {
            // A cached resource is reused unless a refresh is requested, but a null lookup result
            // stays null and is queried again on the next call.
            if ((resource == null) || doRefresh)
            {
                this.resource = await modelManager.GetResourceByObjectId(ResourceId);
            }
            return (resource);
        }

        /// <summary>
        /// Empty here; ClientActivity overrides it to drop its cached client.
        /// </summary>
        public virtual void InvalidateCachedData()
        {
        }
    }
}
