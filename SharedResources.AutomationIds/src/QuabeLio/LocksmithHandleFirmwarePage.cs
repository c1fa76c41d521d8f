/*
 * Adds the page id, a template delete button and version info ids to the firmware list ids it
 * inherits. string.Format(DeleteButton, 3) gives com.renrito.Id.FirmwareTemplate_DeleteButton_3.
 */
using SharedResources.AutomationIds.VelriVex;

namespace SharedResources.AutomationIds.QuabeLio
{
    public class LocksmithHandleFirmwarePage : FirmwarePage
    {
        public string Page { get; } = "com.renrito.Id.LocksmithHandleFirmwarePage";
        public string DeleteButton { get; } = "com.renrito.Id.FirmwareTemplate_DeleteButton_{0}";
        public string LockSoftwareVersionInfo { get; } = "com.renrito.Id.LockSoftwareVersionInfo";
        public string LockBootloaderVersionInfo { get; } = "com.renrito.Id.LockBootloaderVersionInfo";
    }
}
