using System.IO;
using System.IO.Compression;
using System.Linq;
using Xunit;

namespace RalteVia.Tests.Start
{
    /// <summary>
    /// The seed's Gunhild lock 4007 (Gustav Gran's door) in range: anna unlocks it, then reads its
    /// logs into a problem report from the lock's Manage page. The backend holds the unlocking and
    /// the report holds the lock's log record of it (operation 1 by user 1001).
    /// </summary>
    [Collection("Host")]
    public class GunhildLockJobTests
    {
        [Fact]
        public void AGunhildLockIsUnlockedAndItsLogReadIntoAProblemReport()
        {
            using (StartTests.HostProcess host = new StartTests.HostProcess("--registered-device", "501", "--lock-in-range", "4007"))
            {
                host.ReadScreen();
                host.LogIn("anna", "Anna!2024", "(WorkshiftSelectorPage)");
                host.Send("tap com.renrito.Id.ClientsPage", "Gustav Gran");
                host.Send("tap Gustav Gran");
                host.Send("tap com.renrito.Id.SegmentControl.Segment_Devices");
                string unlocked = host.Send("tap com.renrito.Id.DeviceControlItemClientLockUnlockButton_KE390G5-004007", "Label \"Done\"");
                Assert.Contains("Label \"Done\"", unlocked);
                Assert.DoesNotContain("--- alert", unlocked);
                LockJobTests.WaitForPopupsToClose(host, unlocked);

                host.Send("tap com.renrito.Id.ClientDetailPage.ManageLocksButton", "LockItem_KE390G5-004007");
                host.Send("tap com.renrito.Id.LockItem_KE390G5-004007");
                host.Send("tap com.renrito.Id.GetLogsFromLockButton", "I agree");
                host.Send("tap I agree");
                Assert.Contains("(ManageLock)", host.Send("tap Read logs and send", "=== KE390G5-004007 (ManageLock)"));

                string report = Directory.GetFiles(Path.Combine(host.DataDirectory, "reports"), "*.zip").Single();
                using (ZipArchive zip = ZipFile.OpenRead(report))
                using (MemoryStream log = new MemoryStream())
                {
                    zip.Entries.Single(e => e.Name == "LockLog_KE390G5-004007.log").Open().CopyTo(log);
                    Assert.Equal(new byte[] { 1, 0xE9, 0x03, 0 }, log.ToArray());
                }
                Assert.Contains("ReportUnlocked", LockJobTests.LockReports(host, "4007", "ReportUnlocked"));
            }
        }

        /// <summary>
        /// lars finds the Gunhild lock by search and upgrades it to the seed's 1.1.0 image over its
        /// SMP service (upload, test, restart, confirm); the backend holds the transfer and the version.
        /// </summary>
        [Fact]
        public void TheLocksmithUpgradesAGunhildLocksFirmwareOverItsSmpService()
        {
            using (StartTests.HostProcess host = new StartTests.HostProcess("--registered-device", "501", "--lock-in-range", "4007"))
            {
                host.ReadScreen();
                host.LogIn("lars", "Lars!2024", "(LockSmithStartPage)");
                host.Send("tap com.renrito.Id.SegmentControl.Segment_Search");
                Assert.Contains("Label \"Gustav Gran\"", LockJobTests.Searched(host));
                host.Send("tap Gustav Gran", "(LockSmithDetailPage)");
                host.Send("tap com.renrito.Id.UpgradeFirmwareButton", "DownloadedTemplate_APP_KE390_G5_V1.1.0.bin");
                host.Send("tap com.renrito.Id.DownloadedTemplate_APP_KE390_G5_V1.1.0.bin");
                string applied = host.Send("tap Yes", "\"Firmware applied\"");
                Assert.Contains("Label [com.renrito.Id.LockSoftwareVersionInfo] \"1.1.0\"", applied);

                string[] reports = LockJobTests.LockReports(host, "4007", "ReportSoftwareVersion");
                Assert.Equal(4, reports.Count(r => r == "ReportFirmwareTransfer"));
                Assert.Contains("ReportSoftwareVersion", reports);
            }
        }
    }
}
