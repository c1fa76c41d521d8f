/*
 * End-to-end tests that drive the app through a host process and check both its screens and the
 * backend's state, plus one in-process test of a timesheet row's pickers. Each host test starts a
 * host for a registered device, points an HttpClient at that host's port and reads `/Admin/State`
 * from it to see what the backend holds. Screen steps go through `host.Send`, whose optional
 * second argument names the text the resulting screen is expected to contain. The workshift test
 * waits out the app's minimum visit length before ending the shift, so it runs for over a minute.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using System.Text.Json;
using System.Threading.Tasks;
using DalviDex.AssistedLiving.PersonalAssistance.Model;
using QuabeLio.CustomControls.Repeaters.TimeSheets;
using SharedUI.Controls.Repeaters.RepeaterView;
using Xamarin.Forms;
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
        /// <summary>
        /// Internal id of the unsigned timesheet the seed gives the first user; it is used both in
        /// element ids and to find the timesheet in the backend's state.
        /// </summary>
        private const string November = "5e7a1c2d-0001-4a5b-9c8d-000000000001";

        /// <summary>
        /// Runs in the "Host" collection with the other host tests, so they do not run at the same
        /// time.
        /// </summary>
        [Fact]
        public async Task AnUnsignedTimesheetIsSignedWithBankIdAndTheBackendHoldsItSigned()
        {
            // The HttpClient talks to the backend on the same loopback port as the host. The using
            // blocks dispose the client before the host.
            using (StartTests.HostProcess host = new StartTests.HostProcess("--registered-device", "501"))
            using (HttpClient backend = new HttpClient { BaseAddress = new Uri($"http://127.0.0.1:{host.Port}") })
            {
                // Reads the first screen before logging in.
                host.ReadScreen();
                Assert.Contains("(PAMainPage)", host.LogIn("cecilia", "Cecilia!2024", "(PAMainPage)"));

                // Opening the timesheets lists each unsigned timesheet under an element id made of
                // a fixed prefix and its internal id.
                string list = host.Send("tap com.renrito.Id.OpenTimesheetsButton", "(PATimesheetsMainPage)");
                Assert.Contains("(PATimesheetsMainPage)", list);
                Assert.Contains("[com.renrito.Id.UnsignedTimesheetItem_" + November + "]", list);

                string details = host.Send("tap com.renrito.Id.UnsignedTimesheetItem_" + November);
                Assert.Contains("(PATimesheetDetails)", details);
                // The details page shows the client's name in quotes.
                Assert.Contains("\"Gustav Gran\"", details);

                // Signing opens a modal wait page first; the signing-done page only appears later.
                Assert.Contains("(WaitForSigning, modal)", host.Send("tap com.renrito.Id.SignTimesheetButton", "(WaitForSigning, modal)"));
                // `show` re-reads the screen and expects the done page with the month and the
                // user's name.
                string signed = host.Send("show", "(PATimesheetSigningDone)");
                Assert.Contains("Label \"November 2026\"", signed);
                Assert.Contains("Label \"Cecilia Carlsson\"", signed);

                using (JsonDocument state = JsonDocument.Parse(await backend.GetStringAsync("/Admin/State")))
                {
                    // `First` throws if no timesheet in the backend's state has this internal id,
                    // which fails the test.
                    JsonElement timesheet = state.RootElement.GetProperty("Timesheets").EnumerateArray().First(t => t.GetProperty("InternalId").GetString() == November);
                    // The test takes Status 1 as the backend's signed status; SignedAt must then
                    // be a JSON string rather than null.
                    Assert.Equal(1, timesheet.GetProperty("Status").GetInt32());
                    Assert.Equal(JsonValueKind.String, timesheet.GetProperty("SignedAt").ValueKind);
                }

                host.Send("tap com.renrito.Id.BackButton");
                // After going back, the Completed tab lists the same timesheet under the
                // signed-item prefix instead of the unsigned one.
                Assert.Contains("[com.renrito.Id.SignedTimesheetItem_" + November + "]", host.Send("tap Completed", "[com.renrito.Id.SignedTimesheetItem_" + November + "]"));
            }
        }

        /// <summary>
        /// A shift started with a client appears at the backend still open. Once the shift is
        /// reported, the backend's SignedAt and EndTime are the same value.
        /// </summary>
        [Fact]
        public async Task APersonalAssistantStartsAWorkshiftWithHerClientAndTheBackendHoldsIt()
        {
            using (StartTests.HostProcess host = new StartTests.HostProcess("--registered-device", "501"))
            using (HttpClient backend = new HttpClient { BaseAddress = new Uri($"http://127.0.0.1:{host.Port}") })
            {
                host.ReadScreen();
                // After login the user's client list is expected to be shown rather than a
                // specific page.
                Assert.Contains("[com.renrito.Id.ClientItem_Gustav-Gran]", host.LogIn("cecilia", "Cecilia!2024", "ClientItem_Gustav-Gran"));

                host.Send("tap com.renrito.Id.ClientItem_Gustav-Gran");
                Assert.Contains("(PAActiveWorkshiftPage)", host.Send("tap com.renrito.Id.StartPAWorkshiftButton", "(PAActiveWorkshiftPage)"));

                // Measures time from the start of the visit so the wait below can top it up to 62
                // seconds.
                System.Diagnostics.Stopwatch started = System.Diagnostics.Stopwatch.StartNew();
                // `Until` takes a condition on the backend's workshift array and returns that
                // array; the condition asks for exactly one workshift holding exactly one client
                // activity.
                JsonElement workshift = (await TimeAndAttendanceJobTests.Until(backend, w => w.Length == 1 && w[0].GetProperty("ClientActivities").GetArrayLength() == 1))[0];
                Assert.Equal("1003", workshift.GetProperty("ResourceId").GetString());
                // A null EndTime means the backend still holds the shift as open.
                Assert.Equal(JsonValueKind.Null, workshift.GetProperty("EndTime").ValueKind);
                Assert.Equal("2002", workshift.GetProperty("ClientActivities")[0].GetProperty("ClientId").GetString());

                // Reported now (the app's rule: a visit lasts a minute at least), the workshift is
                // signed, which ends it at the backend; the report goes out in the next session.
                await Task.Delay(TimeSpan.FromSeconds(Math.Max(0, 62 - started.Elapsed.TotalSeconds)));
                Assert.Contains("(PAVerifyWorkshiftPage)", host.Send("tap com.renrito.Id.EndPersonalAssistanceWorkshiftButton", "(PAVerifyWorkshiftPage)"));
                // Reporting now ends the session and returns to the login page.
                Assert.Contains("(LoginPage)", host.Send("tap com.renrito.Id.ReportWorkshiftNowButton", "(LoginPage)"));
                host.LogIn("cecilia", "Cecilia!2024", "(PAMainPage)");
                // Waits for a SignedAt string before comparing it with EndTime, since the report
                // only arrives after the new login.
                workshift = (await TimeAndAttendanceJobTests.Until(backend, w => w[0].GetProperty("SignedAt").ValueKind == JsonValueKind.String))[0];
                Assert.Equal(workshift.GetProperty("SignedAt").GetString(), workshift.GetProperty("EndTime").GetString());
            }
        }

        /// <summary>
        /// elin, who signs without BankID, resets her unsigned October timesheet: the backend drops it
        /// and the page shows the month's worked time as awaiting a timesheet; signing creates the
        /// timesheet and signs it, and the backend holds it signed.
        /// </summary>
        [Fact]
        public async Task AResetTimesheetShowsTheMonthsWorkedTimeAndIsSignedWithoutBankId()
        {
            using (StartTests.HostProcess host = new StartTests.HostProcess("--registered-device", "501"))
            using (HttpClient backend = new HttpClient { BaseAddress = new Uri($"http://127.0.0.1:{host.Port}") })
            {
                host.ReadScreen();
                host.LogIn("elin", "Elin!2024", "(PAMainPage)");
                host.Send("tap com.renrito.Id.OpenTimesheetsButton");
                // The tapped item is the second user's unsigned timesheet, which the seed gives
                // resource 1006.
                Assert.Contains("(PATimesheetDetails)", host.Send("tap com.renrito.Id.UnsignedTimesheetItem_5e7a1c2d-0006-4a5b-9c8d-000000000006", "(PATimesheetDetails)"));

                // Reset asks for confirmation in a question popup; the positive button confirms
                // it.
                host.Send("tap com.renrito.Id.ResetTimeSheetButton");
                // The expected text is the element id prefix of the day picker for the first
                // worked day.
                string reset = host.Send("tap com.renrito.Id.QuestionPopupPagePositiveButton", "AssistanceTimeDayPicker_10/13/2026");
                // The picker's id carries the row's day and its start and end times, and its label
                // shows the day number, so one check covers the recomputed worked time.
                Assert.Contains("[com.renrito.Id.AssistanceTimeDayPicker_10/13/2026-07:00:00-10/13/2026-12:00:00] \"13\"", reset);
                using (JsonDocument state = JsonDocument.Parse(await backend.GetStringAsync("/Admin/State")))
                    Assert.DoesNotContain(state.RootElement.GetProperty("Timesheets").EnumerateArray(), t => t.GetProperty("ResourceId").GetString() == "1006");

                // This user signs without the modal wait, so tapping Sign leads straight to the
                // done page.
                string signed = host.Send("tap com.renrito.Id.SignTimesheetButton", "(PATimesheetSigningDone)");
                Assert.Contains("Label \"October 2026\"", signed);
                Assert.Contains("Label \"Elin Ek\"", signed);
                using (JsonDocument state = JsonDocument.Parse(await backend.GetStringAsync("/Admin/State")))
                {
                    // `Single` also fails if signing created more than one timesheet for the
                    // resource.
                    JsonElement timesheet = state.RootElement.GetProperty("Timesheets").EnumerateArray().Single(t => t.GetProperty("ResourceId").GetString() == "1006");
                    Assert.Equal(1, timesheet.GetProperty("Status").GetInt32());
                    // The newly created timesheet holds two assistance time items taken from the
                    // month's worked time.
                    Assert.Equal(2, timesheet.GetProperty("AssistanceTimesheetItems").GetArrayLength());
                }
            }
        }

        /// <summary>
        /// A timesheet row's day and time type pickers tell the repeater the old and the new value:
        /// day 3 picked as the fifth day (index 4) is 3 to 5, Active picked as Waiting is 0 to 1.
        /// </summary>
        [Fact]
        public void ARowsPickedDayAndTimeTypeAreReportedWithTheirOldAndNewValues()
        {
            // Xamarin.Forms has to be initialised before its views can be built outside a running
            // app.
            Forms.Init(new Android.App.Activity(), null);
            // The repeater type is looked up by name in the assembly that holds
            // `AssistanceTimeViewCell` and is then used through reflection.
            Type repeaterType = typeof(AssistanceTimeViewCell).Assembly.GetType("QuabeLio.CustomControls.Repeaters.TimeSheets.AssistanceTimesRepeater");
            // Its constructor takes a single bool, here true.
            RepeaterView<AssistanceTime> repeater = (RepeaterView<AssistanceTime>)Activator.CreateInstance(repeaterType, new object[] { true });
            List<(string, double, double)> changes = new List<(string, double, double)>();
            // The DayChanged and TimeTypeChanged events are attached through reflection; each
            // handler records the kind with the old and new values so that the order of the events
            // is checked too.
            repeaterType.GetEvent("DayChanged").AddEventHandler(repeater, new EventHandler<ValueChangedEventArgs>((sender, e) => changes.Add(("Day", e.OldValue, e.NewValue))));
            repeaterType.GetEvent("TimeTypeChanged").AddEventHandler(repeater, new EventHandler<ValueChangedEventArgs>((sender, e) => changes.Add(("Type", e.OldValue, e.NewValue))));
            // A single row yields a single child in the repeater.
            repeater.ItemsSource = new[] { new AssistanceTime { Day = 3, Type = AssistanceTimeType.Active } };

            // The row is a Grid whose first Picker is the day and whose second is the time type.
            Picker[] pickers = ((Grid)repeater.Children[0]).Children.OfType<Picker>().ToArray();
            // Selected index 4 is day 5, because the day is the index plus one.
            pickers[0].SelectedIndex = 4;
            pickers[1].SelectedIndex = 1;
            Assert.Equal(new[] { ("Day", 3d, 5d), ("Type", 0d, 1d) }, changes);
        }
    }
}
