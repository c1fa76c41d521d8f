/*
 * Two host runs. The first logs anna in with lock 4007 in range and unlocks Gustav's lock three
 * times, reading the flyout after the steps. It then logs out, deletes all data, tries QR
 * registration twice and checks the backend's device events over HTTP. The second run logs anna in
 * on a given data folder and taps a pushed notification. It then starts another host on the same
 * folder and port with a link to open.
 */
using System;
using System.Linq;
using System.Net.Http;
using System.Text.Json;
using System.Threading.Tasks;
using Xunit;

namespace RalteVia.Tests.Start
{
    /// <summary>
    /// Through the host: with the Troubleshooting dropdown open, an unlock of Gustav's Gunhild lock
    /// turns the special features on (the flyout's "Special features", the lock's USB action) and a
    /// second one elevates them (Lock Testinator, QR registration); QR registration reads the code
    /// held to the camera and ends in the backend's refusal. A tapped notification's intent reaches
    /// the app; a link given at launch opens for a user who is still logged in.
    /// </summary>
    [Collection("Host")]
    public class SpecialFeaturesNotificationAndColdLinkJobTests
    {
        [Fact]
        public async Task SpecialFeaturesComeFromUnlocksWhileTroubleshootingIsOpenAndQrRegistrationIsRefused()
        {
            // Lock 4007 is put in range so that its unlock control can be used below.
            using (StartTests.HostProcess host = new StartTests.HostProcess("--registered-device", "501", "--lock-in-range", "4007"))
            using (HttpClient backend = new HttpClient { BaseAddress = new Uri($"http://127.0.0.1:{host.Port}") })
            {
                host.ReadScreen();
                host.LogIn("anna", "Anna!2024", "(WorkshiftSelectorPage)");
                host.Send("tap com.renrito.Id.ClientsPage", "Gustav Gran");
                host.Send("tap Gustav Gran");
                host.Send("tap com.renrito.Id.SegmentControl.Segment_Devices");
                string unlock = "com.renrito.Id.DeviceControlItemClientLockUnlockButton_KE390G5-004007";
                LockJobTests.ControlAndWait(host, unlock);
                // An unlock made while the Troubleshooting dropdown is closed adds no Special
                // features entry.
                Assert.DoesNotContain("Label \"Special features\"", host.Send("flyout"));

                host.Send("tap com.renrito.Id.TroubleshootingDropdown");
                LockJobTests.ControlAndWait(host, unlock);
                // The wait text makes the flyout be shown again until the entry appears.
                Assert.Contains("Label \"Special features\"", host.Send("flyout", "Label \"Special features\""));
                // A third unlock, with the dropdown still open, brings Lock Testinator into
                // Special features.
                LockJobTests.ControlAndWait(host, unlock);
                host.Send("flyout");
                Assert.Contains("Label \"Lock Testinator\"", host.Send("tap Special features", "Label \"Lock Testinator\""));
                host.Send("tap com.renrito.Id.ClientDetailPage.ManageLocksButton", "LockItem_KE390G5-004007");
                // The same lock's manage page now offers the USB interface button.
                Assert.Contains("EnableUsbInterfaceButton", host.Send("tap com.renrito.Id.LockItem_KE390G5-004007", "(ManageLock)"));

                host.Send("flyout");
                host.Send("tap com.renrito.Id.LogoutButton", "QuestionPopupPage");
                host.Send("tap com.renrito.Id.QuestionPopupPagePositiveButton", "(LoginPage)");
                host.Send("flyout");
                // Deleting all data from the login page's flyout ends on the registration page
                // once the result dialog is closed.
                host.Send("tap com.renrito.Id.DeleteAllDataButton");
                host.Send("tap com.renrito.Id.QuestionPopupPagePositiveButton", "DialogButton \"Close\"");
                Assert.Contains("[com.renrito.Id.QrRegisterButton]", host.Send("tap Close", "(RegistrationPage)"));
                // The qr command sets what the camera will read. This text is not a registration
                // code, so the QR button ends in an error.
                host.Send("qr not a registration code");
                Assert.Contains("--- alert \"Error\"", host.Send("tap com.renrito.Id.QrRegisterButton", "--- alert \"Error\""));
                host.Send("tap Close");
                // A well-formed code that points at the host's backend. It still ends in an error
                // alert, and the backend records a RegistrationRefused event.
                host.Send("qr " + JsonSerializer.Serialize(new { Version = "1", CustomerName = "Hemtjänst Norr AB", LicenseKey = "1111-2222-3333-4444", DeviceName = "Norr telefon 9",
                    DevicePhonenumber = "+46701234509", AssistedLivingBackendURL = $"http://127.0.0.1:{host.Port}", AssistedLivingAPIKey = "care-api-key-0001" }));
                Assert.Contains("--- alert \"Error\"", host.Send("tap com.renrito.Id.QrRegisterButton", "--- alert"));
                using (JsonDocument state = JsonDocument.Parse(await backend.GetStringAsync("/Admin/State")))
                    Assert.Contains(state.RootElement.GetProperty("DeviceEvents").EnumerateArray(), e => e.GetProperty("Kind").GetString() == "RegistrationRefused");
            }
        }

        [Fact]
        public void ANotificationIsTappedAndALinkAtLaunchOpensForTheLoggedInUser()
        {
            // Not created here; the first host is given it as its data folder, and the second host
            // reuses it.
            string dataDirectory = System.IO.Path.Combine(System.IO.Path.GetTempPath(), "raltevia-cold-" + Guid.NewGuid().ToString("N"));
            string port;
            using (StartTests.HostProcess host = new StartTests.HostProcess("--registered-device", "501", "--data-dir", dataDirectory))
            {
                // Kept so that the second host is started on the same port.
                port = host.Port.ToString();
                host.ReadScreen();
                Assert.Contains("(WorkshiftSelectorPage)", host.LogIn("anna", "Anna!2024", "(WorkshiftSelectorPage)"));
                host.Send("push " + JsonSerializer.Serialize(new { notification = new { title = "Byt pass", body = "Ditt pass har ändrats" }, data = new { Id = "p1", ContentType = "10", Content = "{}" } }));
                string listed = host.Send("notifications");
                // The notifications list has one line per notification. This picks the pushed one
                // by its title and body, and its second space-separated field is passed to the
                // notification command.
                string line = listed.Split('\n').First(l => l.Contains("\"Byt pass\" \"Ditt pass har ändrats\""));
                string tapped = host.Send("notification " + line.Split(' ')[1]);
                Assert.Contains("notification tapped: intent delivered", tapped);
                Assert.Contains("(WorkshiftSelectorPage)", tapped);
            }
            // The --view argument hands the host a link at launch, naming a client id.
            using (StartTests.HostProcess host = new StartTests.HostProcess("--data-dir", dataDirectory, "--port", port,
                "--view", "https://apps.dev.carelink.example/homecare/client/locks?clientid=6f1c2a3b-0001-4c2d-9e8f-2001aa000001"))
            {
                string first = host.ReadScreen();
                // The first page may be printed before the link is handled, so the page is shown
                // again until the client detail page appears.
                if (!first.Contains("(ClientDetailPage)"))
                    first = host.Send("show", "(ClientDetailPage)");
                Assert.Contains("=== Elsa Ek (ClientDetailPage) [com.renrito.Id.ClientDetailPage_2001] ===", first);
            }
            System.IO.Directory.Delete(dataDirectory, true);
        }
    }
}
