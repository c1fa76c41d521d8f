/*
 * Combines plain ids for version info, connection options and lock action buttons with several
 * popup ids. LockSerialNumberInfo is the only template. The class derives from nothing, so ids it
 * shares with other pages are repeated as literals.
 */
using SharedResources.AutomationIds.VelriVex;
using SharedResources.AutomationIds;

namespace SharedResources.AutomationIds.QuabeLio
{
    /// <summary>
    /// Lock detail screen ids, plus the device control and schedule-denied layouts forwarded from
    /// DalviDexShared on each read.
    /// </summary>
    public class LocksmithDetailPage
    {
        public string Page { get; } = "com.renrito.Id.LockSmithDetailPage";
        /// <summary>
        /// The value is com.renrito.Id.LockSoftwareVersion, without the Info suffix.
        /// LocksmithHandleFirmwarePage.LockSoftwareVersionInfo holds the longer string, so the two
        /// properties locate different ids.
        /// </summary>
        public string LockSoftwareVersionInfo { get; } = "com.renrito.Id.LockSoftwareVersion";
        /// <summary>
        /// Same string as LocksmithHandleFirmwarePage.LockBootloaderVersionInfo.
        /// </summary>
        public string LockBootloaderVersionInfo { get; } = "com.renrito.Id.LockBootloaderVersionInfo";
        public string LockConnectionInfo { get; } = "com.renrito.Id.LockConnectionInfo";
        public string ConnectLockToClientOption { get; } = "com.renrito.Id.ConnectLockToClientOption";
        public string ConnectLockToPlaceOption { get; } = "com.renrito.Id.ConnectLockToPlaceOption";
        public string LockHardwareVersionInfo { get; } = "com.renrito.Id.LockHardwareVersionInfo";
        /// <summary>
        /// One-slot template: string.Format(LockSerialNumberInfo, 77) gives
        /// com.renrito.Id.LockSerialNumber_77. The value drops the Info suffix that the property
        /// name has.
        /// </summary>
        public string LockSerialNumberInfo { get; } = "com.renrito.Id.LockSerialNumber_{0}";
        public string LockSettingsButton { get; } = "com.renrito.Id.LockSettingsButton";
        public string ChangeBatteryButton { get; } = "com.renrito.Id.ChangeBatteryButton";
        public string BatteryDepassivationButton { get; } = "com.renrito.Id.BatteryDepassivationButton";
        public string ConnectLockButton { get; } = "com.renrito.Id.ConnectLockButton";
        /// <summary>
        /// Same value as LocksmithSelectClientPage.ConnectLockToClientDonePopup, so either property
        /// finds the same popup id.
        /// </summary>
        public string ConnectLockToClientDonePopup { get; } = "com.renrito.Id.ConnectLockToClientDonePopup";
        public string DisconnectLockButton { get; } = "com.renrito.Id.DisconnectLockButton";
        public string UpgradeFirmwareButton { get; } = "com.renrito.Id.UpgradeFirmwareButton";
        public string FactoryResetLockButton { get; } = "com.renrito.Id.FactoryResetLockButton";
        public string ReferenceDriveButton { get; } = "com.renrito.Id.ReferenceDriveButton";
        /// <summary>
        /// Unlike the ids around it, this one has the page name as an extra segment:
        /// com.renrito.Id.LockSmithDetailPage.EnableUsbInterfaceButton.
        /// </summary>
        public string EnableUsbInterfaceButton { get; } = "com.renrito.Id.LockSmithDetailPage.EnableUsbInterfaceButton";
        public string BatteryChangeTestLockPopup { get; } = "com.renrito.Id.BatteryChangeTestLockPopup";
        public string DoReferenceDrivePopup { get; } = "com.renrito.Id.DoReferenceDrivePopup";
        public DeviceControlItem DeviceControlItem { get => AutomationIds.HomeCare.DalviDexShared.DeviceControlItem; }
        public LockAccessDeniedByScheduleLayout LockAccessDeniedByScheduleLayout { get => AutomationIds.HomeCare.DalviDexShared.LockAccessDeniedByScheduleLayout; }
    }
}
