using System;
using System.Linq;
using System.Net.Http;
using System.Text.Json;
using System.Threading.Tasks;
using Xunit;

namespace RalteVia.Tests.Start
{
    /// <summary>
    /// The personal-assistance timesheet job through the host: cecilia opens her timesheets from the
    /// PA main page, opens November's unsigned one and signs it with BankID (the stand-in approves
    /// after 3 s); the app shows it signed and the backend holds it as signed.
    /// </summary>
    [Collection("Host")]
    public class TimesheetJobTests
    {
        private const string November = "5e7a1c2d-0001-4a5b-9c8d-000000000001";

        [Fact]
        public async Task AnUnsignedTimesheetIsSignedWithBankIdAndTheBackendHoldsItSigned()
        {
            using (StartTests.HostProcess host = new StartTests.HostProcess("--registered-device", "501"))
            using (HttpClient backend = new HttpClient { BaseAddress = new Uri($"http://127.0.0.1:{host.Port}") })
            {
                host.ReadScreen();
                host.Send("type com.renrito.Id.UsernameInput cecilia");
                host.Send("type com.renrito.Id.PasswordInput Cecilia!2024");
                Assert.Contains("(PAMainPage)", host.Send("tap com.renrito.Id.LoginButton", "(PAMainPage)"));

                string list = host.Send("tap com.renrito.Id.OpenTimesheetsButton");
                Assert.Contains("(PATimesheetsMainPage)", list);
                Assert.Contains("[com.renrito.Id.UnsignedTimesheetItem_" + November + "]", list);

                string details = host.Send("tap com.renrito.Id.UnsignedTimesheetItem_" + November);
                Assert.Contains("(PATimesheetDetails)", details);
                Assert.Contains("\"Gustav Gran\"", details);

                Assert.Contains("(WaitForSigning, modal)", host.Send("tap com.renrito.Id.SignTimesheetButton"));
                string signed = host.Send("show", "(PATimesheetSigningDone)");
                Assert.Contains("Label \"November 2026\"", signed);
                Assert.Contains("Label \"Cecilia Carlsson\"", signed);

                using (JsonDocument state = JsonDocument.Parse(await backend.GetStringAsync("/Admin/State")))
                {
                    JsonElement timesheet = state.RootElement.GetProperty("Timesheets").EnumerateArray().First(t => t.GetProperty("InternalId").GetString() == November);
                    Assert.Equal(1, timesheet.GetProperty("Status").GetInt32());
                    Assert.Equal(JsonValueKind.String, timesheet.GetProperty("SignedAt").ValueKind);
                }

                host.Send("tap com.renrito.Id.BackButton");
                Assert.Contains("[com.renrito.Id.SignedTimesheetItem_" + November + "]", host.Send("tap Completed"));
            }
        }

        [Fact]
        public async Task APersonalAssistantStartsAWorkshiftWithHerClientAndTheBackendHoldsIt()
        {
            using (StartTests.HostProcess host = new StartTests.HostProcess("--registered-device", "501"))
            using (HttpClient backend = new HttpClient { BaseAddress = new Uri($"http://127.0.0.1:{host.Port}") })
            {
                host.ReadScreen();
                host.Send("type com.renrito.Id.UsernameInput cecilia");
                host.Send("type com.renrito.Id.PasswordInput Cecilia!2024");
                Assert.Contains("[com.renrito.Id.ClientItem_Gustav-Gran]", host.Send("tap com.renrito.Id.LoginButton", "ClientItem_Gustav-Gran"));

                host.Send("tap com.renrito.Id.ClientItem_Gustav-Gran");
                Assert.Contains("(PAActiveWorkshiftPage)", host.Send("tap com.renrito.Id.StartPAWorkshiftButton", "(PAActiveWorkshiftPage)"));

                System.Diagnostics.Stopwatch waited = System.Diagnostics.Stopwatch.StartNew();
                while (true)
                {
                    using (JsonDocument state = JsonDocument.Parse(await backend.GetStringAsync("/Admin/State")))
                    {
                        JsonElement workshift = state.RootElement.GetProperty("WorkShifts").EnumerateArray().FirstOrDefault(w => w.GetProperty("ResourceId").GetString() == "1003");
                        if (workshift.ValueKind == JsonValueKind.Object && workshift.GetProperty("ClientActivities").GetArrayLength() == 1)
                        {
                            Assert.Equal(JsonValueKind.Null, workshift.GetProperty("EndTime").ValueKind);
                            Assert.Equal("2002", workshift.GetProperty("ClientActivities")[0].GetProperty("ClientId").GetString());
                            break;
                        }
                        Assert.True(waited.Elapsed < TimeSpan.FromSeconds(60), "the backend holds no PA workshift for cecilia: " + state.RootElement.GetProperty("WorkShifts"));
                    }
                    await Task.Delay(500);
                }
            }
        }

    }
}
