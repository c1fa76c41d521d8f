using System;
using System.Diagnostics;
using System.Linq;
using System.Net.Http;
using System.Text.Json;
using System.Threading.Tasks;
using Xunit;

namespace RalteVia.Tests.Start
{
    /// <summary>
    /// Visits that are not performed, through the host: anna declines Elsa's planned visit from its
    /// options, opens the done visit and its times, then starts Gustav's visit and cancels it; the
    /// backend holds Elsa's visit with its services declined.
    /// </summary>
    [Collection("Host")]
    public class VisitJobTests
    {
        [Fact]
        public async Task APlannedVisitIsDeclinedAndOpensAsDoneAndAStartedVisitIsCancelled()
        {
            using (StartTests.HostProcess host = new StartTests.HostProcess("--registered-device", "501"))
            using (HttpClient backend = new HttpClient { BaseAddress = new Uri($"http://127.0.0.1:{host.Port}") })
            {
                host.ReadScreen();
                host.Send("type com.renrito.Id.UsernameInput anna");
                host.Send("type com.renrito.Id.PasswordInput Anna!2024");
                host.Send("tap com.renrito.Id.LoginButton", "PlannedWorkshift_7001");
                host.Send("tap com.renrito.Id.PlannedWorkshift_7001");
                host.Send("tap com.renrito.Id.StartPlannedWorkshiftButton");

                host.Send("tap com.renrito.Id.PlannedClientActivityItem_Elsa-Ek_7101");
                Assert.Contains("Label \"Decline visit\"", host.Send("tap com.renrito.Id.PlannedClientActivityPageOptions"));
                // Listed as declined, then as reported once the core's timer has sent it.
                Assert.Contains("[com.renrito.Id.DeclinedReportedClientActivityItem_Elsa-Ek_7101]", host.Send("tap com.renrito.Id.DeclineVisitOption", "DeclinedReported"));

                // The done visit shows its declined services, and its times open.
                string done = host.Send("tap com.renrito.Id.DeclinedReportedClientActivityItem_Elsa-Ek_7101", "(DoneClientActivityPage)");
                Assert.Contains("Label \"Morgonhjälp\"", done);
                Assert.Contains("\"Declined\" (disabled)", done);
                Assert.Contains("Label \"Restid\"", host.Send("tap com.renrito.Id.SpecifiedTimesButton", "(SpecifiedTimesPage)"));
                host.Send("back");
                host.Send("back");

                host.Send("tap com.renrito.Id.PlannedClientActivityItem_Gustav-Gran_7102");
                host.Send("tap com.renrito.Id.PlannedClientActivityStartActivityButton");
                Assert.Contains("(ActiveClientActivityPage)", host.Send("tap com.renrito.Id.WithNoReceiptOption", "(ActiveClientActivityPage)"));
                Assert.Contains("[com.renrito.Id.CancelVisitOption]", host.Send("tap com.renrito.Id.ClientActivityPageOptions"));
                string cancelled = host.Send("tap com.renrito.Id.CancelVisitOption", "(ActiveWorkshiftPage)");
                Assert.Contains("[com.renrito.Id.PlannedClientActivityItem_Gustav-Gran_7102]", cancelled);

                Stopwatch waited = Stopwatch.StartNew();
                while (true)
                {
                    using (JsonDocument state = JsonDocument.Parse(await backend.GetStringAsync("/Admin/State")))
                    {
                        JsonElement elsa = state.RootElement.GetProperty("WorkShifts").EnumerateArray().SelectMany(w => w.GetProperty("ClientActivities").EnumerateArray())
                            .FirstOrDefault(a => a.GetProperty("PlannedActivityId").GetString() == "7101");
                        if (elsa.ValueKind == JsonValueKind.Object && elsa.GetProperty("ProvidedServices").GetArrayLength() == 2)
                        {
                            Assert.Equal(elsa.GetProperty("StartTime").GetString(), elsa.GetProperty("EndTime").GetString());
                            Assert.All(elsa.GetProperty("ProvidedServices").EnumerateArray(), s => Assert.Equal(1, s.GetProperty("Status").GetInt32()));
                            break;
                        }
                        Assert.True(waited.Elapsed < TimeSpan.FromSeconds(60), "the backend holds no declined visit 7101");
                    }
                    await Task.Delay(500);
                }
            }
        }
    }
}
