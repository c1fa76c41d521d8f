/*
 * Deletes both of the test user's planned workshifts through the backend's admin API while the
 * host on device 501 shows them, and checks that the list drops each one: the first after a
 * simulated push naming it, the second after a manual data sync confirmed in a popup.
 */
using System;
using System.Net.Http;
using System.Threading.Tasks;
using Xunit;

namespace RalteVia.Tests.Start
{
    /// <summary>
    /// Planned workshifts the office deletes leave anna's list: one announced by a push, one found
    /// by Sync data.
    /// </summary>
    [Collection("Host")]
    public class WorkshiftListJobTests
    {
        [Fact]
        public async Task APlannedWorkshiftDeletedAtTheOfficeLeavesTheListOnAPushAndOnSync()
        {
            using (StartTests.HostProcess host = new StartTests.HostProcess("--registered-device", "501"))
            using (HttpClient backend = new HttpClient { BaseAddress = new Uri($"http://127.0.0.1:{host.Port}") })
            {
                host.ReadScreen();
                Assert.Contains("[com.renrito.Id.PlannedWorkshift_7002]", host.LogIn("anna", "Anna!2024", "PlannedWorkshift_7002"));

                (await backend.DeleteAsync("/Admin/PlannedWorkshifts/7002")).EnsureSuccessStatusCode();
                // The workshift id travels as JSON nested inside the Content string, so its quotes
                // are escaped twice. The backend deletion comes first, so the push announces a
                // removal that has already happened.
                string pushed = host.Send("push {\"data\":{\"Id\":\"p1\",\"ContentType\":\"7\",\"Content\":\"{\\\"PlannedWorkShiftId\\\":7002}\"}}");
                // The list can change after the push command's own screen comes back. The screen
                // is re-read every 500 ms, up to 20 times (about ten seconds), and the loop stops
                // once the workshift is gone.
                for (int shown = 0; pushed.Contains("PlannedWorkshift_7002") && shown < 20; shown++)
                {
                    await Task.Delay(500);
                    pushed = host.Send("show");
                }
                Assert.DoesNotContain("PlannedWorkshift_7002", pushed);
                Assert.Contains("[com.renrito.Id.PlannedWorkshift_7001]", pushed);

                (await backend.DeleteAsync("/Admin/PlannedWorkshifts/7001")).EnsureSuccessStatusCode();
                host.Send("flyout");
                host.Send("tap com.renrito.Id.SyncDataButton");
                string synced = host.Send("tap com.renrito.Id.QuestionPopupPagePositiveButton", "The data has been synchronized.");
                Assert.Contains("The data has been synchronized.", synced);
                Assert.DoesNotContain("PlannedWorkshift_7001", synced);
                // With both planned workshifts deleted, the heading for today's workshifts must be
                // gone as well.
                Assert.DoesNotContain("Today's workshifts", synced);
            }
        }
    }
}
