/*
 * Ids for the client detail page, including the planned and unplanned activity start options and
 * lock management. Five shared item and layout id groups are forwarded from DalviDexShared and
 * CommonHomeCare on every read.
 */
using SharedResources.AutomationIds.VelriVex;
using SharedResources.AutomationIds;

namespace SharedResources.AutomationIds.QuabeLio
{
    public class ClientDetailPage
    {
        /// <summary>
        /// Unlike most Page ids in this namespace, this one is a template: string.Format(Page, 12)
        /// gives com.renrito.Id.ClientDetailPage_12.
        /// </summary>
        public string Page { get; } = "com.renrito.Id.ClientDetailPage_{0}";
        public string SegmentController { get; } = "com.renrito.Id.ClientDetailPage.SegmentController";
        public string StartClientActivityButton { get; } = "com.renrito.Id.StartClientActivityButton";
        /// <summary>
        /// Two-slot template: string.Format(PlannedClientActivityOption, 4, 9) gives
        /// com.renrito.Id.PlannedClientActivityOption_4-9.
        /// </summary>
        public string PlannedClientActivityOption { get; } = "com.renrito.Id.PlannedClientActivityOption_{0}-{1}";
        public string UnplannedClientActivityOption { get; } = "com.renrito.Id.UnplannedClientActivityOption";
        public string BatteryWarningLayout { get; } = "com.renrito.Id.ClientBatteryWarningLayout";
        public string NoClientDeviceLayout { get; } = "com.renrito.Id.NoClientDevicesLayout";
        public string ManageLocksButton { get; } = "com.renrito.Id.ClientDetailPage.ManageLocksButton";
        public string FuturePlannedClientActivitiesToolbarItem { get; } = "com.renrito.Id.ClientDetailPage.FuturePlannedClientActivitiesToolbarItem";
        public DeviceControlItem DeviceControlItem { get => AutomationIds.HomeCare.DalviDexShared.DeviceControlItem; }
        public ServiceItem ServiceItem { get => AutomationIds.HomeCare.CommonHomeCare.ServiceItem; }
        public ClientItem ClientItem { get => AutomationIds.HomeCare.DalviDexShared.ClientItem; }
        public ClientMessageLayout ClientMessageLayout { get => AutomationIds.HomeCare.CommonHomeCare.ClientMessageLayout; }
        public LockAccessDeniedByScheduleLayout LockAccessDeniedByScheduleLayout { get => AutomationIds.HomeCare.DalviDexShared.LockAccessDeniedByScheduleLayout; }
    }
}
