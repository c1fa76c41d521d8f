/*
 * Extends the inherited firmware list ids with this page's id, the two firmware upgrade option ids
 * and the phone battery popup id, all fixed strings.
 */
namespace SharedResources.AutomationIds.QuabeLio
{
    public class LocksmithUpgradeFirmwarePage : FirmwarePage
    {
        public string Page { get; } = "com.renrito.Id.LocksmithUpgradeFirmwarePage";
        public string B3FotaFirmwareUpgradeOption { get; } = "com.renrito.Id.B3FotaFirmwareUpgradeOption";
        public string LegacyFirmwareUpgradeOption { get; } = "com.renrito.Id.LegacyFirmwareUpgradeOption";
        public string PhoneBatteryTooLowPopup { get; } = "com.renrito.Id.PhoneBatteryTooLowPopup";
    }
}
