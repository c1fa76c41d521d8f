using System;
using System.Linq;
using System.Net.Http;
using System.Text.Json;
using System.Threading;
using System.Threading.Tasks;
using Xunit;

namespace RalteVia.Tests.Start
{
    /// <summary>
    /// The seed's Harald lock 4002 (Gustav Gran's door, classic Bluetooth) in range with an empty key
    /// list: anna's unlock gets in by an online passthru the backend issues and installs the lock's key
    /// list. The backend holds the passthru, its use, the key list update and the unlocking.
    /// </summary>
    [Collection("Host")]
    public class HaraldLockJobTests
    {
        [Fact]
        public async Task AHaraldLockIsUnlockedByAnOnlinePassthruAndGetsItsKeyList()
        {
            using (StartTests.HostProcess host = new StartTests.HostProcess("--registered-device", "501", "--lock-in-range", "4002"))
            using (HttpClient backend = new HttpClient { BaseAddress = new Uri($"http://127.0.0.1:{host.Port}") })
            {
                host.ReadScreen();
                host.Send("type com.renrito.Id.UsernameInput anna");
                host.Send("type com.renrito.Id.PasswordInput Anna!2024");
                host.Send("tap com.renrito.Id.LoginButton", "(WorkshiftSelectorPage)");
                host.Send("tap com.renrito.Id.ClientsPage", "Gustav Gran");
                host.Send("tap Gustav Gran");
                host.Send("tap com.renrito.Id.SegmentControl.Segment_Devices");
                Assert.Contains("ShowStatusPopupPage", host.Send("tap com.renrito.Id.DeviceControlItemClientLockUnlockButton_KE380H2-004002", "ShowStatusPopupPage"));
                Assert.DoesNotContain("--- alert", host.Send("show"));

                string[] reports = new string[0];
                for (int waited = 0; waited < 60 && !reports.Contains("ReportUnlocked"); waited++)
                {
                    Thread.Sleep(500);
                    using (JsonDocument state = JsonDocument.Parse(await backend.GetStringAsync("/Admin/State")))
                        reports = state.RootElement.GetProperty("LockLog").EnumerateArray().Where(e => e.GetProperty("LockId").GetString() == "4002").Select(e => e.GetProperty("Report").GetString()).ToArray();
                }
                Assert.Equal(new[] { "PassthruIssued", "ReportPassthruUsed", "KeyFile/ReportUpdated", "ReportUnlocked" }, reports);
            }
        }
    }
}
