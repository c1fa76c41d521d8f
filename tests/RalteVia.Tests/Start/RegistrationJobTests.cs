using System;
using System.Linq;
using System.Net.Http;
using System.Text.Json;
using System.Threading.Tasks;
using Xunit;

namespace RalteVia.Tests.Start
{
    /// <summary>
    /// Registration through the host ends in the licence server's refusal, which is asked with the
    /// key typed on a new device, or with the key a registered device was registered with.
    /// </summary>
    [Collection("Host")]
    public class RegistrationJobTests
    {
        [Fact]
        public async Task ANewDeviceAsksTheLicenceServerWithTheTypedKeyWhichRefuses()
        {
            using (var host = new StartTests.HostProcess())
            {
                host.ReadScreen();
                host.Send("type com.renrito.Id.PhoneNameEntry Test phone");
                // Zip pairs each entry box One to Four with its part in order, so the server
                // should see them joined as "1234-5678-9012-3456".
                string[] parts = { "1234", "5678", "9012", "3456" };
                foreach (var (entry, part) in new[] { "One", "Two", "Three", "Four" }.Zip(parts))
                    host.Send($"type com.renrito.Id.RegistrationCodeEntry{entry} {part}");
                Assert.Contains("LicenseRefused", host.Send("tap com.renrito.Id.RegisterButton", "--- alert"));
                Assert.Equal("1234-5678-9012-3456", await AskedKey(host.Port));
            }
        }

        [Fact]
        public async Task RegisterAgainAsksTheLicenceServerWithTheStoredKeyWhichRefuses()
        {
            // Nothing is typed here: a registered device re-registers with the key it already
            // stored.
            using (var host = new StartTests.HostProcess("--registered-device", "501"))
            {
                host.ReadScreen();
                host.Send("flyout");
                host.Send("tap com.renrito.Id.ReregisterButton");
                // "Yes" confirms the re-registration question.
                Assert.Contains("LicenseRefused", host.Send("tap Yes", "--- alert"));
                Assert.Equal("4127-0501-8836-2210", await AskedKey(host.Port));
            }
        }

        /// <summary>The licence key of the request the licence server stand-in refused last.</summary>
        private static async Task<string> AskedKey(int port)
        {
            // Last throws when no refused SystemConfiguration event exists, which fails the
            // calling test.
            using (var backend = new HttpClient())
            using (JsonDocument state = JsonDocument.Parse(await backend.GetStringAsync($"http://127.0.0.1:{port}/Admin/State")))
                return state.RootElement.GetProperty("DeviceEvents").EnumerateArray()
                    .Last(e => e.GetProperty("Kind").GetString() == "LicenseRefused" && e.GetProperty("Data").GetProperty("Path").GetString() == "SystemConfiguration")
                    .GetProperty("Data").GetProperty("Request").GetProperty("LicenseKey").GetString();
        }
    }
}
