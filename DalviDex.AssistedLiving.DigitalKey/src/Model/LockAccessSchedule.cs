/*
 * Access schedule for an organization whose last evaluation state drives two derived views: a
 * denied flag and a localized denial text.
 */
using SharedCore.Model;
using SharedResources.Resources;

namespace DalviDex.AssistedLiving.DigitalKey.Model
{
    public class LockAccessSchedule : IdentifiableObject
    {
        private LockAccessScheduleState lastLockAccessScheduleEvaluationState;
        
        public string OrganizationId { get; internal set; } = string.Empty;
        internal LockAccessScheduleItemCollection Items { get; set; } = new LockAccessScheduleItemCollection();

        /// <summary>
        /// Only the two listed denial states have text; Granted and any other state give an empty
        /// string, so a denied state outside this list shows no reason.
        /// </summary>
        public string AccessDeniedReason => LastLockAccessScheduleEvaluationState switch
        {
            LockAccessScheduleState.DeniedAccordningToSchedule => SharedResource.TextLockAccessDeniedBySchedule,
            LockAccessScheduleState.DeniedUnableToVerifyTime => SharedResource.TextLockAccessDeniedByNoTimeCheck,
            _ => string.Empty,
        };

        public LockAccessScheduleType ScheduleType { get; internal set; }

        /// <summary>
        /// Every state except Granted counts as denied, including states added later.
        /// </summary>
        public bool AccessIsDenied => LastLockAccessScheduleEvaluationState != LockAccessScheduleState.Granted;
        
        public LockAccessScheduleState LastLockAccessScheduleEvaluationState
        {
            get => lastLockAccessScheduleEvaluationState;
            // The two derived properties have no setter of their own, so this setter raises change
            // notifications for them as well; without that, bindings to them would show stale
            // values.
            internal set
            {
                lastLockAccessScheduleEvaluationState = value;
                OnPropertyChanged(nameof(LastLockAccessScheduleEvaluationState));
                OnPropertyChanged(nameof(AccessDeniedReason));
                OnPropertyChanged(nameof(AccessIsDenied));
            }
        }

    }
}
