using System.Linq;
using System.Threading;
using Xunit;

namespace RalteVia.Tests.Start
{
    /// <summary>
    /// The seed's Harald lock 4010 (Hilda Holm's door, classic Bluetooth) in range with an empty key
    /// list: anna's first unlock gets in by an online passthru the backend issues and installs the
    /// lock's key list, her second gets in by that list. The backend holds one passthru, the key list
    /// update, the lock's data and both unlockings.
    /// </summary>
    [Collection("Host")]
    public class HaraldLockJobTests
    {
        [Fact]
        public void AHaraldLockIsUnlockedByAnOnlinePassthruThenByTheKeyListItGot()
        {
            using (StartTests.HostProcess host = new StartTests.HostProcess("--registered-device", "501", "--lock-in-range", "4010"))
            {
                host.ReadScreen();
                host.LogIn("anna", "Anna!2024", "(WorkshiftSelectorPage)");
                host.Send("tap com.renrito.Id.ClientsPage", "Hilda Holm");
                host.Send("tap Hilda Holm");
                host.Send("tap com.renrito.Id.SegmentControl.Segment_Devices");
                for (int i = 0; i < 2; i++)
                    LockJobTests.ControlAndWait(host, "com.renrito.Id.DeviceControlItemClientLockUnlockButton_KE380H2-004010");

                string[] reports = LockJobTests.LockReports(host, "4010", "ReportUnlocked");
                for (int waited = 0; waited < 30 && reports.Count(r => r == "ReportUnlocked") < 2; waited++)
                {
                    Thread.Sleep(1000);
                    reports = LockJobTests.LockReports(host, "4010", "ReportUnlocked");
                }
                Assert.Equal(2, reports.Count(r => r == "ReportUnlocked"));
                Assert.Equal(1, reports.Count(r => r == "ReportPassthruUsed"));
                Assert.Contains("KeyFile/ReportUpdated", reports);
                Assert.Contains("UploadCounters", reports);
            }
        }

        /// <summary>
        /// lars downloads the Harald application 9.42 from the firmware catalogue, finds Hilda's lock
        /// by search and upgrades it: the lock restarts into its bootloader, takes the pages and runs
        /// 9.42; the backend holds the new version.
        /// </summary>
        [Fact]
        public void TheLocksmithUpgradesAHaraldLockThroughItsBootloader()
        {
            using (StartTests.HostProcess host = new StartTests.HostProcess("--registered-device", "501", "--lock-in-range", "4010"))
            {
                host.ReadScreen();
                host.LogIn("lars", "Lars!2024", "(LockSmithStartPage)");
                host.Send("tap com.renrito.Id.LocksmithHandleFirmwarePage");
                host.Send("tap FirmwareTemplate_DownloadButton_APP_KE380_H2_V9.42.0.hex", "DownloadedTemplate_APP_KE380_H2_V9.42.0.hex");
                host.Send("tap com.renrito.Id.LocksmithStartPage");
                host.Send("tap com.renrito.Id.SegmentControl.Segment_Search");
                Assert.Contains("Label \"Hilda Holm\"", LockJobTests.Searched(host));
                host.Send("tap Hilda Holm", "(LockSmithDetailPage)");
                host.Send("tap com.renrito.Id.UpgradeFirmwareButton", "DownloadedTemplate_APP_KE380_H2_V9.42.0.hex");
                host.Send("tap com.renrito.Id.DownloadedTemplate_APP_KE380_H2_V9.42.0.hex");
                Assert.Contains("\"The firmware upgrade was successful.\"", host.Send("tap Yes", "The firmware upgrade was successful."));
                Assert.Contains("ReportSoftwareVersion", LockJobTests.LockReports(host, "4010", "ReportSoftwareVersion"));
            }
        }
    }
}
