using System;
using System.Diagnostics;
using System.Linq;
using System.Net.Http;
using System.Text.Json;
using System.Threading.Tasks;
using SharedResources.Images;
using Xunit;

namespace RalteVia.Tests.Start
{
    /// <summary>
    /// Through the host on device 502, which the seed gives remote logging: the login's log entries
    /// reach the backend's log server; the address icon opens the maps app at a known address and
    /// an unknown one is refused; a visit at Karin Lund is started with her QR code (a foreign code
    /// is refused) and the backend holds its QR receipt.
    /// </summary>
    [Collection("Host")]
    public class VisitByQrGpsAndRemoteLoggingJobTests
    {
        [Fact]
        public async Task LogsReachTheBackendAddressesOpenTheMapsAppAndAVisitStartsByQrCode()
        {
            using (StartTests.HostProcess host = new StartTests.HostProcess("--registered-device", "502"))
            using (HttpClient backend = new HttpClient { BaseAddress = new Uri($"http://127.0.0.1:{host.Port}") })
            {
                host.ReadScreen();
                Assert.Contains("(WorkshiftSelectorPage)", host.LogIn("anna", "Anna!2024", "(WorkshiftSelectorPage)"));
                Assert.Contains("Storing App Settings Complete", await Eventually(backend, s => string.Join("\n", s.GetProperty("DeviceEvents").EnumerateArray()
                    .Where(e => e.GetProperty("Kind").GetString() == "Log" && e.GetProperty("DeviceId").GetString() == "502")
                    .Select(e => e.GetProperty("Data").GetProperty("Message").GetString())), "Storing App Settings"));

                host.Send("tap com.renrito.Id.PlannedWorkshift_7001");
                Assert.Contains("(ActiveWorkshiftPage)", host.Send("tap com.renrito.Id.StartPlannedWorkshiftButton", "(ActiveWorkshiftPage)"));
                host.Send("tap com.renrito.Id.ClientsPage");
                host.Send("tap Gustav Gran");
                string unknown = host.Send("tap " + IconFont.Locationpincircleoutline);
                Assert.Contains("Message \"The location was not found.\"", unknown);
                Assert.DoesNotContain("maps app opened", unknown);
                host.Send("tap Close");
                host.Send("back");

                Assert.Contains("(ClientDetailPage) [com.renrito.Id.ClientDetailPage_2005]", host.Send("tap Karin Lund", "(ClientDetailPage) [com.renrito.Id.ClientDetailPage_2005]"));
                Assert.Contains("maps app opened: Lindgatan 5 at Latitude: 59.32871, Longitude: 18.08034", host.Send("tap " + IconFont.Locationpincircleoutline));

                Assert.Contains("[com.renrito.Id.WithQRCodeOption]", host.Send("tap com.renrito.Id.StartClientActivityButton", "[com.renrito.Id.WithQRCodeOption]"));
                host.Send("qr QR-2002-GUSTAV");
                Assert.Contains("--- alert", host.Send("tap com.renrito.Id.WithQRCodeOption", "--- alert"));
                host.Send("tap Close");
                host.Send("tap com.renrito.Id.StartClientActivityButton");
                host.Send("qr QR-2005-KARIN");
                Assert.Contains("(ActiveClientActivityPage)", host.Send("tap com.renrito.Id.WithQRCodeOption", "(ActiveClientActivityPage)"));
                Assert.Contains("\"ClientId\":\"2005\"", await Eventually(backend, s => s.GetProperty("WorkShifts").GetRawText(), "QR-2005-KARIN"));
            }
        }

        /// <summary>The part of the backend's state once it holds the expected text; the core reports on its timer.</summary>
        private static async Task<string> Eventually(HttpClient backend, Func<JsonElement, string> part, string expected)
        {
            Stopwatch waited = Stopwatch.StartNew();
            while (true)
            {
                using (JsonDocument state = JsonDocument.Parse(await backend.GetStringAsync("/Admin/State")))
                {
                    string text = part(state.RootElement);
                    if (text.Contains(expected) || waited.Elapsed > TimeSpan.FromSeconds(90))
                        return text;
                }
                await Task.Delay(500);
            }
        }
    }
}
