/*
 * Each test starts a host seeded as one device and makes a failing sign-in first, then a working
 * one. It then reads the backend's state over HTTP to check which sign-in sessions exist and
 * whether they are still open. Sessions polls that state until a condition holds, so a test can
 * wait for the app's work to reach the backend.
 */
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
    /// The login methods besides user name and password, through the host from the start: each seeded
    /// phone logs in with the method its app settings name (504 SAML, 505 SITHS, 506 YubiKey); a cancelled
    /// sign-in or a wrong one-time password is refused first. The SITHS re-login asked for by the partner
    /// app keeps the user's session, so the next sync still works.
    /// </summary>
    [Collection("Host")]
    public class SignInJobTests
    {
        [Fact]
        public void SamlLoginThroughTheIdentityProviderPage()
        {
            using (StartTests.HostProcess host = new StartTests.HostProcess("--registered-device", "504"))
            {
                host.ReadScreen();
                // The login button opens a web view on the backend's SAML sign-in address, at the
                // host's own port.
                Assert.Contains($"WebView \"http://127.0.0.1:{host.Port}/SignIn/Saml?callbackUrl=dalvidex", host.Send("tap com.renrito.Id.LoginButton", "(SamlLoginPage"));
                Assert.Contains("The identity provider returned no SAML token", host.Send("signin cancel", "--- alert"));
                // The expected text ends at the line break after the button, so the wait needs the
                // whole login button line.
                host.Send("tap Close", "Button [com.renrito.Id.LoginButton] \"Log in\"\n");
                host.Send("tap com.renrito.Id.LoginButton", "(SamlLoginPage");
                Assert.Contains("Hello Anna Andersson", host.Send("signin anna", "(WorkshiftSelectorPage)"));
                // The predicate s => true returns on the first read: exactly one session, made by
                // SAML, with no end time.
                Assert.Equal(new[] { "Saml live" }, Sessions(host, s => true));
            }
        }

        [Fact]
        public void SithsLoginThroughTheCardAppAndReLoginKeepsTheSession()
        {
            using (StartTests.HostProcess host = new StartTests.HostProcess("--registered-device", "505"))
            {
                host.ReadScreen();
                // Here the login opens another app at the SITHS address instead of a web view.
                Assert.Contains($"app opened: http://127.0.0.1:{host.Port}/SignIn/Siths/", host.Send("tap com.renrito.Id.LoginButton", $"app opened: http://127.0.0.1:{host.Port}/SignIn/Siths/"));
                Assert.Contains("intent delivered: dalvidex://callback?token=Muffins", host.Send("signin cancel", "--- alert"));
                host.Send("tap Close", "Button [com.renrito.Id.LoginButton] \"Log in\"\n");
                host.Send("tap com.renrito.Id.LoginButton");
                Assert.Contains("Hello Anna Andersson", host.Send("signin anna", "(WorkshiftSelectorPage)"));

                // A session-expired link from the partner app makes the app open the card app
                // again.
                Assert.Contains("app opened:", host.Send("intent dalvidex://pulsenmobile?sessionExpired=true", "app opened:"));
                host.Send("signin anna");
                // Used only as a wait for a second sign-in session marked Used. The result is
                // dropped, and after 30 s the test goes on regardless.
                Sessions(host, state => state.GetProperty("SignInSessions").EnumerateArray().Count(s => s.GetProperty("Status").GetString() == "Used") == 2);
                host.Send("flyout");
                host.Send("tap com.renrito.Id.SyncDataButton", "(tap)");
                Assert.Contains("The data has been synchronized.", host.Send("tap Yes", "--- alert"));
                // The re-login neither added a second session nor ended the first.
                Assert.Equal(new[] { "Siths live" }, Sessions(host, s => true));
            }
        }

        [Fact]
        public void YubiKeyLoginReadsTheOneTimePasswordOverNfc()
        {
            using (StartTests.HostProcess host = new StartTests.HostProcess("--registered-device", "506"))
            {
                host.ReadScreen();
                host.Send("type com.renrito.Id.UsernameInput anna");
                host.Send("type com.renrito.Id.PasswordInput Anna!2024");
                host.Send("tap com.renrito.Id.LoginButton");
                // Another key's password (not anna's key id cccccbhkevjb) is refused.
                Assert.Contains("--- alert \"Error\"", host.Send("nfc 0A1B2C3D4E5F60 https://my.yubico.com/yk/#ccccccdefghijklnrtuvcbdefghijklnrtuvcbdefgh", "--- alert"));
                host.Send("tap Close", "Button [com.renrito.Id.LoginButton] \"Log in\"\n");
                host.Send("type com.renrito.Id.PasswordInput Anna!2024");
                host.Send("tap com.renrito.Id.LoginButton");
                Assert.Contains("Hello Anna Andersson", host.Send("nfc 0A1B2C3D4E5F60 https://my.yubico.com/yk/#cccccbhkevjbdefghijklnrtuvcbdefghijklnrtuvc", "(WorkshiftSelectorPage)"));
                Assert.Equal(new[] { "YubiKey live" }, Sessions(host, s => true));
            }
        }

        /// <summary>The backend's sessions as "Method live|ended", once the state holds what is waited for.</summary>
        private static string[] Sessions(StartTests.HostProcess host, Func<JsonElement, bool> waitFor)
        {
            using (HttpClient backend = new HttpClient())
            {
                Stopwatch waited = Stopwatch.StartNew();
                while (true)
                {
                    // Blocks on the request; each pass parses a fresh state document.
                    using (JsonDocument state = JsonDocument.Parse(backend.GetStringAsync($"http://127.0.0.1:{host.Port}/Admin/State").Result))
                    {
                        // The 30 s limit ends the wait without failing, and callers assert on the
                        // returned list. For example, a session with Method "Saml" and EndedAt
                        // null becomes "Saml live".
                        if (waitFor(state.RootElement) || waited.Elapsed > TimeSpan.FromSeconds(30))
                            return state.RootElement.GetProperty("Sessions").EnumerateArray()
                                .Select(s => s.GetProperty("Method").GetString() + (s.GetProperty("EndedAt").ValueKind == JsonValueKind.Null ? " live" : " ended")).ToArray();
                    }
                    Thread.Sleep(500);
                }
            }
        }
    }
}
