/*
 * Gathers ids for the active work shift page, its menu for starting a resource activity, and its
 * logout and end-shift options. ActivityItem is forwarded from CommonHomeCare on each read.
 */
using SharedResources.AutomationIds;

namespace SharedResources.AutomationIds.QuabeLio
{
    public class ActiveWorkshiftPage
    {
        public string Page { get; } = "com.renrito.Id.ActiveWorkshiftPage";
        public string PageId { get; } = "com.renrito.Id.ActiveWorkshiftPage_{0}";
        public string StartEndResourceActivityButton { get; } = "com.renrito.Id.StartEndResourceActivityButton";
        /// <summary>
        /// One-slot template: string.Format(StartResourceActivityOption, 2) gives
        /// com.renrito.Id.StartResourceActivityOption_2.
        /// </summary>
        public string StartResourceActivityOption { get; } = "com.renrito.Id.StartResourceActivityOption_{0}";
        /// <summary>
        /// These four ids use the prefix com.renrito.ID in capitals, so any exact comparison must
        /// keep that casing.
        /// </summary>
        public string LogoutWorkShiftIcon { get; } = "com.renrito.ID.LogoutWorkShiftIcon";
        public string LogoutOption { get; } = "com.renrito.ID.LogoutOption";
        public string EndWorkshiftWithApprovalOption { get; } = "com.renrito.ID.EndWorkshiftWithApprovalOption";
        public string EndWorkshiftWithoutApprovalOption { get; } = "com.renrito.ID.EndWorkshiftWithoutApprovalOption";
        public string RegretWorkshiftButton { get; } = "com.renrito.Id.ActiveWorkshiftRegretWorkshiftButton";
        public ActivityItem ActivityItem { get => AutomationIds.HomeCare.CommonHomeCare.ActivityItem; }
    }
}
