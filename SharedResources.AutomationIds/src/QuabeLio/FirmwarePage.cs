/*
 * Firmware list ids shared by both locksmith firmware pages that derive from this class. Each of
 * the four templates takes one value, so string.Format(DownloadButton, 3) gives
 * com.renrito.Id.FirmwareTemplate_DownloadButton_3.
 */
namespace SharedResources.AutomationIds.QuabeLio
{
    public class FirmwarePage
    {
        public string FirmwareListHeader { get; } = "com.renrito.Id.FirmwareListHeader_{0}";
        public string FirmwareList { get; } = "com.renrito.Id.FirmwareCollection";
        public string DownloadedTemplate { get; } = "com.renrito.Id.DownloadedTemplate_{0}";
        public string ToDownloadTemplate { get; } = "com.renrito.Id.ToDownloadTemplate_{0}";
        public string DownloadButton { get; } = "com.renrito.Id.FirmwareTemplate_DownloadButton_{0}";
    }
}
