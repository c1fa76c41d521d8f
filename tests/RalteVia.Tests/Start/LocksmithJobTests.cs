using System.Linq;
using System.Net.Http;
using System.Text.Json;
using Xunit;

namespace RalteVia.Tests.Start
{
    /// <summary>
    /// The locksmith jobs through the host, as lars. With Elsa Ek's lock 4001 in range: the firmware
    /// catalogue downloads a file by its download icon, the search lists Elsa for her lock, which
    /// opens the lock's page, and its firmware page offers the KS02_T4 application. With the location
    /// lock 4003 in range: the search lists the location's lock, and the unconnected lock 4005 is
    /// installed at Hilda Holm through the client picker, which closes and leaves the start page
    /// without the lock; the backend holds it connected to her.
    /// </summary>
    [Collection("Host")]
    public class LocksmithJobTests
    {
        [Fact]
        public void ClientsLockFoundBySearchOpensItsPageAndItsFirmwareUpgrade()
        {
            using (StartTests.HostProcess host = LoggedIn("4001"))
            {
                host.Send("tap com.renrito.Id.LocksmithHandleFirmwarePage");
                string downloaded = host.Send("tap FirmwareTemplate_DownloadButton_BOOT_KS02_T4_V1.2.0.bin", "DownloadedTemplate_BOOT_KS02_T4_V1.2.0.bin");
                Assert.Contains("(name \"com.renrito.Id.FirmwareTemplate_DeleteButton_BOOT_KS02_T4_V1.2.0.bin\")", downloaded);

                host.Send("tap com.renrito.Id.LocksmithStartPage");
                host.Send("tap com.renrito.Id.SegmentControl.Segment_Search");
                Assert.Contains("Label \"Elsa Ek\"", LockJobTests.Searched(host));
                Assert.Contains("=== KS01T4-004001 (LockSmithDetailPage)", host.Send("tap Elsa Ek", "=== KS01T4-004001 (LockSmithDetailPage)"));

                string upgrade = host.Send("tap com.renrito.Id.UpgradeFirmwareButton", "(LockSmithUpgradeFirmwarePage)");
                Assert.Contains("(LockSmithUpgradeFirmwarePage)", upgrade);
                Assert.Contains("(name \"com.renrito.Id.DownloadedTemplate_APP_KS02_T4_V2.5.0.bin\")", upgrade);
            }
        }

        [Fact]
        public void LocationLockIsFoundAndAnUnconnectedLockIsInstalledAtAClient()
        {
            using (StartTests.HostProcess host = LoggedIn("4003"))
            {
                host.Send("tap com.renrito.Id.SegmentControl.Segment_Search");
                Assert.Contains("Label \"Entré (Storgatan 1) (KS01T4-004003)\"", LockJobTests.Searched(host));
                Assert.Contains("=== KS01T4-004003 (LockSmithDetailPage)", host.Send("tap Entré (Storgatan 1) (KS01T4-004003)", "=== KS01T4-004003 (LockSmithDetailPage)"));
                host.Send("back");

                host.Send("tap com.renrito.Id.SegmentControl.Segment_All");
                host.Send("tap KS01T4-004005");
                host.Send("tap com.renrito.Id.ConnectLockButton");
                Assert.Contains("(LockSmithSelectClientPage, modal)", host.Send("tap com.renrito.Id.ConnectLockToClientOption", "(LockSmithSelectClientPage, modal)"));
                host.Send("tap Hilda Holm");
                string start = host.Send("tap com.renrito.Id.SelectClientButton", "(LockSmithStartPage)");
                Assert.DoesNotContain("modal", start);
                Assert.Contains("[com.renrito.Id.DisconnectedLocksList]", start);
                Assert.DoesNotContain("KS01T4-004005", start);

                using (HttpClient backend = new HttpClient())
                using (JsonDocument state = JsonDocument.Parse(backend.GetStringAsync($"http://127.0.0.1:{host.Port}/Admin/State").Result))
                {
                    JsonElement installed = state.RootElement.GetProperty("Locks").EnumerateArray().First(l => l.GetProperty("Id").GetString() == "4005");
                    Assert.Equal(new[] { "2003" }, installed.GetProperty("ClientIds").EnumerateArray().Select(c => c.GetString()));
                    Assert.False(installed.GetProperty("Backend").GetProperty("Disconnected").GetBoolean());
                }
            }
        }

        private static StartTests.HostProcess LoggedIn(string lockInRange)
        {
            StartTests.HostProcess host = new StartTests.HostProcess("--registered-device", "501", "--lock-in-range", lockInRange);
            host.ReadScreen();
            Assert.Contains("(LockSmithStartPage)", host.LogIn("lars", "Lars!2024", "(LockSmithStartPage)"));
            return host;
        }
    }
}
