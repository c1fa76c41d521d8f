using System;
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
    /// backend holds Elsa's visit with its services declined and no longer holds Gustav's.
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
                host.LogIn("anna", "Anna!2024", "PlannedWorkshift_7001");
                host.Send("tap com.renrito.Id.PlannedWorkshift_7001");
                host.Send("tap com.renrito.Id.StartPlannedWorkshiftButton");

                host.Send("tap com.renrito.Id.PlannedClientActivityItem_Elsa-Ek_7101");
                Assert.Contains("Label \"Decline visit\"", host.Send("tap com.renrito.Id.PlannedClientActivityPageOptions", "Label \"Decline visit\""));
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
                await TimeAndAttendanceJobTests.Until(backend, w => Visit(w, "7102").ValueKind == JsonValueKind.Object);
                Assert.Contains("[com.renrito.Id.CancelVisitOption]", host.Send("tap com.renrito.Id.ClientActivityPageOptions", "[com.renrito.Id.CancelVisitOption]"));
                string cancelled = host.Send("tap com.renrito.Id.CancelVisitOption", "(ActiveWorkshiftPage)");
                Assert.Contains("[com.renrito.Id.PlannedClientActivityItem_Gustav-Gran_7102]", cancelled);
                await TimeAndAttendanceJobTests.Until(backend, w => Visit(w, "7102").ValueKind == JsonValueKind.Undefined);

                JsonElement elsa = Visit(await TimeAndAttendanceJobTests.Until(backend, w => Visit(w, "7101").ValueKind == JsonValueKind.Object
                    && Visit(w, "7101").GetProperty("ProvidedServices").GetArrayLength() == 2), "7101");
                Assert.Equal(elsa.GetProperty("StartTime").GetString(), elsa.GetProperty("EndTime").GetString());
                Assert.All(elsa.GetProperty("ProvidedServices").EnumerateArray(), s => Assert.Equal(1, s.GetProperty("Status").GetInt32()));
            }
        }

        private static JsonElement Visit(JsonElement[] workshifts, string plannedActivityId)
        {
            return workshifts.SelectMany(w => w.GetProperty("ClientActivities").EnumerateArray())
                .FirstOrDefault(a => a.GetProperty("PlannedActivityId").GetString() == plannedActivityId);
        }
    }
}
