using System;
using System.Linq;
using System.Net.Http;
using System.Text.Json;
using System.Threading.Tasks;
using Xunit;

namespace RalteVia.Tests.Start
{
    /// <summary>
    /// The locksmith's lock jobs through the host: the seed's disconnected Tyra lock 4005 (whose key
    /// names no phone) is in range; lars reads and writes its settings, resets it to its factory
    /// state, runs a reference drive and upgrades its firmware, and the backend holds the setting he
    /// wrote and the new version.
    /// </summary>
    [Collection("Host")]
    public class LocksmithLockJobTests
    {
        [Fact]
        public async Task TheLocksmithWritesSettingsFactoryResetsReferenceDrivesAndUpgradesADisconnectedTyraLock()
        {
            using (StartTests.HostProcess host = new StartTests.HostProcess("--registered-device", "501", "--lock-in-range", "4005"))
            using (HttpClient backend = new HttpClient { BaseAddress = new Uri($"http://127.0.0.1:{host.Port}") })
            {
                host.ReadScreen();
                // Waiting for the lock's label makes sure the start page lists the lock before the
                // tap below looks for it.
                host.LogIn("lars", "Lars!2024", "Label \"KS01T4-004005\"");
                host.Send("tap KS01T4-004005", "(LockSmithDetailPage)");

                // The settings page opens with eco mode off; the two taps toggle eco mode on and
                // flip the latchbolt switch before the write.
                Assert.Contains("Switch [com.renrito.Id.EcoModeSwitch] \"off\"", host.Send("tap com.renrito.Id.LockSettingsButton", "(LockSettingsPage, modal)"));
                host.Send("tap com.renrito.Id.EcoModeSwitch");
                host.Send("tap com.renrito.Id.LatchboltSwitch");
                // Writing closes the modal back to the detail page, and no alert there means the
                // lock took the settings.
                Assert.DoesNotContain("--- alert", host.Send("tap com.renrito.Id.WriteSettingsButton", "=== KS01T4-004005 (LockSmithDetailPage)"));
                // Reopening the page reads the settings back, so "on" shows the written eco mode
                // value.
                Assert.Contains("Switch [com.renrito.Id.EcoModeSwitch] \"on\"", host.Send("tap com.renrito.Id.LockSettingsButton", "(LockSettingsPage, modal)"));
                host.Send("tap com.renrito.Id.ModalBackButton");

                // The factory reset ends with a message that a reference drive is needed; its
                // popup has to be closed before the reference drive button can be tapped.
                Assert.Contains("\"Reference drive needed\"", host.Send("tap com.renrito.Id.FactoryResetLockButton", "\"Reference drive needed\""));
                host.Send("tap com.renrito.Id.ShowMessagePopupCloseButton");
                Assert.Contains("\"The reference drive was successful\"", host.Send("tap com.renrito.Id.ReferenceDriveButton", "\"The reference drive was successful\""));
                // After the reset eco mode reads "off" again, as the factory state.
                Assert.Contains("Switch [com.renrito.Id.EcoModeSwitch] \"off\"", host.Send("tap com.renrito.Id.LockSettingsButton", "(LockSettingsPage, modal)"));

                host.Send("tap com.renrito.Id.ModalBackButton");

                // The firmware goes to the lock's bootloader, which the lock restarts into when the
                // transfer finds it in its application.
                host.Send("tap com.renrito.Id.UpgradeFirmwareButton", "DownloadedTemplate_APP_KS02_T4_V2.5.0.bin");
                // Selecting the downloaded application file brings up a confirmation that the
                // "Yes" tap answers.
                host.Send("tap com.renrito.Id.DownloadedTemplate_APP_KS02_T4_V2.5.0.bin");
                Assert.Contains("\"The firmware upgrade was successful.\"", host.Send("tap Yes", "The firmware upgrade was successful."));

                // The version report goes out with the app's next report sync.
                Assert.Contains("ReportSoftwareVersion", LockJobTests.LockReports(host, "4005", "ReportSoftwareVersion"));
                // Read only after the version report has arrived, so the stored version is the
                // upgraded one.
                using (JsonDocument state = JsonDocument.Parse(await backend.GetStringAsync("/Admin/State")))
                {
                    JsonElement upgraded = state.RootElement.GetProperty("Locks").EnumerateArray().First(l => l.GetProperty("Id").GetString() == "4005");
                    // The backend still holds the latchbolt setting lars wrote, even though the
                    // lock itself was reset.
                    Assert.True(upgraded.GetProperty("Latchbolt").GetBoolean());
                    // Minor "5" matches the V2.5.0 application file that was written.
                    Assert.Equal("5", upgraded.GetProperty("SoftwareVersion").GetProperty("Minor").GetString());
                }
            }
        }

        [Fact]
        public async Task WritingTheSettingsOfATyraLockKeepsItBatteryPowered()
        {
            using (StartTests.HostProcess host = new StartTests.HostProcess("--registered-device", "501", "--lock-in-range", "4005"))
            using (HttpClient backend = new HttpClient { BaseAddress = new Uri($"http://127.0.0.1:{host.Port}") })
            {
                host.ReadScreen();
                host.LogIn("lars", "Lars!2024", "Label \"KS01T4-004005\"");
                host.Send("tap KS01T4-004005", "(LockSmithDetailPage)");
                host.Send("tap com.renrito.Id.LockSettingsButton", "(LockSettingsPage, modal)");
                // The settings are written without touching any switch.
                Assert.DoesNotContain("--- alert", host.Send("tap com.renrito.Id.WriteSettingsButton", "=== KS01T4-004005 (LockSmithDetailPage)"));

                using (JsonDocument state = JsonDocument.Parse(await backend.GetStringAsync("/Admin/State")))
                {
                    JsonElement written = state.RootElement.GetProperty("Locks").EnumerateArray().First(l => l.GetProperty("Id").GetString() == "4005");
                    // A Tyra lock must stay battery powered after a settings write.
                    Assert.True(written.GetProperty("BatteryPowered").GetBoolean());
                }
            }
        }
    }
}
