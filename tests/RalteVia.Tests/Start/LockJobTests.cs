using System;
using System.Diagnostics;
using System.Linq;
using System.Net.Http;
using System.Text.Json;
using System.Threading;
using Xunit;

namespace RalteVia.Tests.Start
{
    /// <summary>
    /// The digital-key job from the start: the host puts the seed's Tyra lock 4001 (Elsa Ek's door)
    /// in Bluetooth range, anna logs in, opens Elsa and unlocks her door through the UI; the lock
    /// already holds the seed's blocklist, which the backend is told. Gustav Gran's lock, low in the
    /// backend, stays low after the login's battery update. With the location lock 4003 in range, the
    /// search lists its location, which opens the location's page.
    /// </summary>
    [Collection("Host")]
    public class LockJobTests
    {
        [Fact]
        public void ClientsLockInRangeIsUnlockedFromTheClientsDevicesSegment()
        {
            using (StartTests.HostProcess host = new StartTests.HostProcess("--registered-device", "501", "--lock-in-range", "4001"))
            {
                host.ReadScreen();
                host.LogIn("anna", "Anna!2024", "(WorkshiftSelectorPage)");
                host.Send("tap com.renrito.Id.ClientsPage", "Gustav Gran");
                host.Send("tap Gustav Gran");
                string low = host.Send("tap com.renrito.Id.SegmentControl.Segment_Devices", "[com.renrito.Id.BatteryStatusLowDeviceControlItemLayoutClientLock_KE380H2-004002]");
                Assert.Contains("[com.renrito.Id.BatteryStatusLowDeviceControlItemLayoutClientLock_KE380H2-004002]", low);
                Assert.Contains("[com.renrito.Id.DeviceControlItemClientLockUnlockButton_KE380H2-004002] (disabled)", low);
                host.Send("back");

                Assert.Contains("(ClientDetailPage) [com.renrito.Id.ClientDetailPage_2001]", host.Send("tap Elsa Ek", "(ClientDetailPage) [com.renrito.Id.ClientDetailPage_2001]"));

                string devices = host.Send("tap com.renrito.Id.SegmentControl.Segment_Devices", "[com.renrito.Id.DeviceControlItemClientLock_KS01T4-004001]");
                Assert.Contains("[com.renrito.Id.DeviceControlItemClientLock_KS01T4-004001]", devices);

                string unlocked = host.Send("tap com.renrito.Id.DeviceControlItemClientLockUnlockButton_KS01T4-004001", "Label \"Done\"");
                Assert.Contains("--- popup ShowStatusPopupPage ---", unlocked);
                Assert.Contains("Label \"Done\"", unlocked);
                Assert.DoesNotContain("--- alert", unlocked);

                string[] reports = LockReports(host, "4001", "Blacklist/ReportAlreadyUpdated");
                Assert.Contains("ReportUnlocked", reports);
                Assert.DoesNotContain("Blacklist/ReportUpdated", reports);
            }
        }

        [Fact]
        public void LocationLockInRangeIsFoundBySearchAndOpensTheLocation()
        {
            using (StartTests.HostProcess host = new StartTests.HostProcess("--registered-device", "501", "--lock-in-range", "4003"))
            {
                host.ReadScreen();
                host.LogIn("anna", "Anna!2024", "(WorkshiftSelectorPage)");
                host.Send("tap com.renrito.Id.ClientsPage", "Elsa Ek");
                host.Send("tap com.renrito.Id.SegmentControl.Segment_Search");
                Assert.Contains("Label \"Entré (Storgatan 1)\"", Searched(host));

                string location = host.Send("tap Entré (Storgatan 1)", "(LocationDetailPage)");
                Assert.Contains("(LocationDetailPage)", location);
                Assert.Contains("[com.renrito.Id.DeviceControlItemLocationLockUnlockButton_KS01T4-004003]", location);
            }
        }

        /// <summary>Starts a lock search and returns the page once the search has ended (at most 60 s).</summary>
        internal static string Searched(StartTests.HostProcess host)
        {
            return host.ShowUntil(host.Send("tap com.renrito.Id.SearchLocksButton"), page => !page.Contains(StartTests.HostProcess.LoadingPopup));
        }

        /// <summary>Taps a lock's control button and answers the screen once its status popup has gone (the page takes taps again then).</summary>
        internal static string ControlAndWait(StartTests.HostProcess host, string button)
        {
            Assert.Contains("ShowStatusPopupPage", host.Send("tap " + button, "ShowStatusPopupPage"));
            string shown = WaitForPopupsToClose(host, host.Send("show"));
            Assert.DoesNotContain("--- alert", shown);
            return shown;
        }

        /// <summary>The screen once no popup is open (at most 30 s): the page under a popup refuses taps while its view model is busy.</summary>
        internal static string WaitForPopupsToClose(StartTests.HostProcess host, string shown)
        {
            for (int waited = 0; waited < 30 && shown.Contains("--- popup"); waited++)
            {
                Thread.Sleep(1000);
                shown = host.Send("show");
            }
            return shown;
        }

        /// <summary>The reports the backend stand-in holds for the lock, once it holds <paramref name="awaited"/> (at most 60 s).</summary>
        internal static string[] LockReports(StartTests.HostProcess host, string lockId, string awaited)
        {
            using (HttpClient backend = new HttpClient())
            {
                Stopwatch waited = Stopwatch.StartNew();
                while (true)
                {
                    using (JsonDocument state = JsonDocument.Parse(backend.GetStringAsync($"http://127.0.0.1:{host.Port}/Admin/State").Result))
                    {
                        string[] reports = state.RootElement.GetProperty("LockLog").EnumerateArray()
                            .Where(e => e.GetProperty("LockId").GetString() == lockId).Select(e => e.GetProperty("Report").GetString()).ToArray();
                        if (reports.Contains(awaited) || waited.Elapsed > TimeSpan.FromSeconds(60))
                            return reports;
                    }
                    Thread.Sleep(1000);
                }
            }
        }
    }
}
