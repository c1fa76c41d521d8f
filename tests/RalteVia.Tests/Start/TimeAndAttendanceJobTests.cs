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
    /// The Time &amp; Attendance job through the host: anna starts today's planned workshift, starts
    /// the planned visit at Elsa with her NFC tag, ends it with the tag, ends the workshift (which logs
    /// her out) and logs in again; the core's timer then reports the workshift and the visit, and the
    /// backend holds them started and ended.
    /// </summary>
    [Collection("Host")]
    public class TimeAndAttendanceJobTests
    {
        private const string ElsasTag = "04A1B2C3D4E501";

        [Fact]
        public async Task APlannedWorkshiftAndAVisitByNfcAreStartedAndEndedAndReachTheBackend()
        {
            using (StartTests.HostProcess host = new StartTests.HostProcess("--registered-device", "501"))
            using (HttpClient backend = new HttpClient { BaseAddress = new Uri($"http://127.0.0.1:{host.Port}") })
            {
                host.ReadScreen();
                LogIn(host);
                Assert.Contains("(ViewPlannedWorkshiftPage)", host.Send("tap com.renrito.Id.PlannedWorkshift_7001", "(ViewPlannedWorkshiftPage)"));
                string active = host.Send("tap com.renrito.Id.StartPlannedWorkshiftButton", "(ActiveWorkshiftPage)");
                Assert.Contains("(ActiveWorkshiftPage)", active);
                Assert.Contains("[com.renrito.Id.PlannedClientActivityItem_Elsa-Ek_7101]", active);

                // The planned visit, started with Elsa's tag as the receipt.
                Assert.Contains("(ViewPlannedClientActivityPage)", host.Send("tap com.renrito.Id.PlannedClientActivityItem_Elsa-Ek_7101", "(ViewPlannedClientActivityPage)"));
                Assert.Contains("[com.renrito.Id.WithNFCOption]", host.Send("tap com.renrito.Id.PlannedClientActivityStartActivityButton", "[com.renrito.Id.WithNFCOption]"));
                host.Send("tap com.renrito.Id.WithNFCOption");
                string visit = host.Send("nfc " + ElsasTag, "(ActiveClientActivityPage)");
                Assert.Contains("(ActiveClientActivityPage) [com.renrito.Id.ActiveClientActivityPage_7101]", visit);
                Assert.Contains("Label \"Morgonhjälp\"", visit);

                Assert.Contains("[com.renrito.Id.WithNFCOption]", host.Send("tap com.renrito.Id.ActiveClientActivityEndActivityButton", "[com.renrito.Id.WithNFCOption]"));
                host.Send("tap com.renrito.Id.WithNFCOption");
                string ended = host.Send("nfc " + ElsasTag, "[com.renrito.Id.Ended");
                Assert.Contains("(ActiveWorkshiftPage)", ended);
                // Ended, or EndedReported when the core's timer has already sent the report.
                Assert.Matches(@"\[com\.renrito\.Id\.Ended(Reported)?ClientActivityItem_Elsa-Ek_7101\]", ended);

                Assert.Contains("[com.renrito.ID.EndWorkshiftWithoutApprovalOption]", host.Send("tap com.renrito.ID.LogoutWorkShiftIcon", "[com.renrito.ID.EndWorkshiftWithoutApprovalOption]"));
                Assert.Contains("End workshift and log out", host.Send("tap com.renrito.ID.EndWorkshiftWithoutApprovalOption", "End workshift and log out"));
                Assert.Contains("(LoginPage)", host.Send("tap com.renrito.Id.QuestionPopupPagePositiveButton", "(LoginPage)"));

                // Back in, the ended workshift is listed as performed; the reports go out from the
                // core's timer, which needs the new session.
                Assert.Contains("[com.renrito.Id.PerformedWorkshift_7001]", LogIn(host));

                JsonElement workshift = (await Until(backend, w => w.Length == 1 && w[0].GetProperty("EndTime").ValueKind == JsonValueKind.String))[0];
                Assert.Equal("1001", workshift.GetProperty("ResourceId").GetString());
                Assert.Equal("501", workshift.GetProperty("DeviceId").GetString());
                JsonElement activity = Assert.Single(workshift.GetProperty("ClientActivities").EnumerateArray());
                Assert.Equal("7101", activity.GetProperty("PlannedActivityId").GetString());
                Assert.Equal("2001", activity.GetProperty("ClientId").GetString());
                Assert.Equal(JsonValueKind.String, activity.GetProperty("EndTime").ValueKind);
                Assert.Equal("6001", activity.GetProperty("StartReceipt").GetProperty("NFCTagId").GetString());
                Assert.Equal("6001", activity.GetProperty("EndReceipt").GetProperty("NFCTagId").GetString());
                Assert.Equal(new[] { "8001", "8002" }, activity.GetProperty("ProvidedServices").EnumerateArray().Select(s => s.GetProperty("ServiceId").GetString()).OrderBy(s => s).ToArray());
            }
        }

        /// <summary>
        /// Regret and approval through the host: a reported resource activity that anna removes, and
        /// the workshift she then undoes, leave the backend; the planned workshift started again and
        /// ended with approval is held ended and signed at the signing time.
        /// </summary>
        [Fact]
        public async Task RemovedActivityAndUndoneWorkshiftLeaveTheBackendAndAnApprovedWorkshiftIsHeldSigned()
        {
            using (StartTests.HostProcess host = new StartTests.HostProcess("--registered-device", "501"))
            using (HttpClient backend = new HttpClient { BaseAddress = new Uri($"http://127.0.0.1:{host.Port}") })
            {
                host.ReadScreen();
                LogIn(host);
                host.Send("tap com.renrito.Id.PlannedWorkshift_7001");
                host.Send("tap com.renrito.Id.StartPlannedWorkshiftButton");
                host.Send("tap com.renrito.Id.PlannedResourceActivityItem_Lunch_7201");
                host.Send("tap com.renrito.Id.ResourceTaskItem_Rast");
                host.Send("tap com.renrito.Id.PlannedResourceActivityStartButton", "OngoingReportedResourceActivityItem_Lunch_7201");
                await Until(backend, w => w.Length == 1 && w[0].GetProperty("ResourceActivities").GetArrayLength() == 1);

                host.Send("tap com.renrito.Id.OngoingReportedResourceActivityItem_Lunch_7201");
                host.Send("tap com.renrito.Id.RemoveResourceActivityIcon");
                host.Send("tap com.renrito.Id.QuestionPopupPagePositiveButton", "(ActiveWorkshiftPage)");
                await Until(backend, w => w.Length == 1 && w[0].GetProperty("ResourceActivities").GetArrayLength() == 0);

                Assert.Contains("(WorkshiftSelectorPage)", host.Send("tap com.renrito.Id.ActiveWorkshiftRegretWorkshiftButton", "(WorkshiftSelectorPage)"));
                await Until(backend, w => w.Length == 0);

                host.Send("tap com.renrito.Id.PlannedWorkshift_7001");
                Assert.Contains("(ActiveWorkshiftPage)", host.Send("tap com.renrito.Id.StartPlannedWorkshiftButton", "(ActiveWorkshiftPage)"));
                host.Send("tap com.renrito.ID.LogoutWorkShiftIcon");
                host.Send("tap com.renrito.ID.EndWorkshiftWithApprovalOption");
                Assert.Contains("(LoginPage)", host.Send("tap com.renrito.Id.QuestionPopupPagePositiveButton", "(LoginPage)"));
                LogIn(host);

                JsonElement signed = (await Until(backend, w => w.Length == 1 && w[0].GetProperty("SignedAt").ValueKind == JsonValueKind.String))[0];
                Assert.Equal("1001", signed.GetProperty("SignedById").GetString());
                Assert.Equal(signed.GetProperty("SignedAt").GetString(), signed.GetProperty("EndTime").GetString());
            }
        }

        /// <summary>
        /// The seed's Bluetooth tag 3301 (Hilda Holm's) is in range: anna starts the planned visit at
        /// Hilda with the tag as the receipt, and the backend holds the visit started with it.
        /// </summary>
        [Fact]
        public async Task AVisitStartedWithTheClientsBluetoothTagReachesTheBackendWithTheTag()
        {
            using (StartTests.HostProcess host = new StartTests.HostProcess("--registered-device", "501", "--tag-in-range", "3301"))
            using (HttpClient backend = new HttpClient { BaseAddress = new Uri($"http://127.0.0.1:{host.Port}") })
            {
                host.ReadScreen();
                LogIn(host);
                host.Send("tap com.renrito.Id.PlannedWorkshift_7001");
                host.Send("tap com.renrito.Id.StartPlannedWorkshiftButton", "(ActiveWorkshiftPage)");
                host.Send("tap com.renrito.Id.PlannedClientActivityItem_Hilda-Holm_7103");
                Assert.Contains("[com.renrito.Id.WithBluetoothTagOption]", host.Send("tap com.renrito.Id.PlannedClientActivityStartActivityButton", "[com.renrito.Id.WithBluetoothTagOption]"));
                Assert.Contains("(ActiveClientActivityPage) [com.renrito.Id.ActiveClientActivityPage_7103]", host.Send("tap com.renrito.Id.WithBluetoothTagOption", "(ActiveClientActivityPage)"));

                JsonElement activity = (await Until(backend, w => w.Length == 1 && w[0].GetProperty("ClientActivities").GetArrayLength() == 1))[0].GetProperty("ClientActivities")[0];
                Assert.Equal("7103", activity.GetProperty("PlannedActivityId").GetString());
                Assert.Equal("3301", activity.GetProperty("StartReceipt").GetProperty("BluetoothTagId").GetString());
            }
        }

        private static string LogIn(StartTests.HostProcess host)
        {
            string main = host.LogIn("anna", "Anna!2024", "(WorkshiftSelectorPage)");
            Assert.Contains("(WorkshiftSelectorPage)", main);
            return main;
        }

        /// <summary>
        /// The backend's workshifts once they hold what <paramref name="holds"/> asks; the core reports
        /// on its timer, so this waits up to two of its ticks.
        /// </summary>
        internal static async Task<JsonElement[]> Until(HttpClient backend, Func<JsonElement[], bool> holds)
        {
            Stopwatch waited = Stopwatch.StartNew();
            while (true)
            {
                using (JsonDocument state = JsonDocument.Parse(await backend.GetStringAsync("/Admin/State")))
                {
                    JsonElement[] workshifts = state.RootElement.GetProperty("WorkShifts").EnumerateArray().Select(w => w.Clone()).ToArray();
                    if (holds(workshifts))
                        return workshifts;
                    Assert.True(waited.Elapsed < TimeSpan.FromSeconds(130), "the backend's workshifts are not as expected: " + state.RootElement.GetProperty("WorkShifts"));
                }
                await Task.Delay(500);
            }
        }
    }
}
