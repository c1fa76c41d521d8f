/*
 * Runs one backend for two host processes that share a data folder and a port. The first host
 * registers as device 501 and logs anna in. The second host starts without registration and must
 * open straight on her workshift selector. It then reads a client message, takes a push, locks and
 * unlocks the app, and syncs.
 */
using System;
using System.IO;
using System.Text.Json;
using AndroidHost;
using Xunit;

namespace RalteVia.Tests.Start
{
    /// <summary>
    /// The app started again on the same data folder, against a backend that kept running: anna is
    /// logged in by herself, reads a client message, locks the app and syncs with her session.
    /// </summary>
    [Collection("Host")]
    public class RestartJobTests
    {
        [Fact]
        public void AfterARestartTheLockPageIsLeftOnlyByUnlockingAndTheSessionSyncs()
        {
            // A fresh folder for each run. HostProcess deletes only its own generated folder, so
            // this one is removed in the finally block.
            string data = Path.Combine(Path.GetTempPath(), "raltevia-restart-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(data);
            // One port, chosen before anything starts, is given to the backend and to both hosts.
            string port = StartTests.HostProcess.FreePort().ToString();
            try
            {
                using (BackendProcess.Start(int.Parse(port), data))
                {
                    using (var first = new StartTests.HostProcess("--registered-device", "501", "--data-dir", data, "--port", port))
                    {
                        first.ReadScreen();
                        first.LogIn("anna", "Anna!2024", "(WorkshiftSelectorPage)");
                    }
                    // Started without --registered-device; the assertion below expects its first
                    // screen to be the workshift selector rather than the login page.
                    using (var host = new StartTests.HostProcess("--data-dir", data, "--port", port))
                    {
                        Assert.Contains("(WorkshiftSelectorPage)", host.ReadScreen());
                        host.Send("tap com.renrito.Id.ClientsPage", "Elsa Ek");
                        host.Send("tap Elsa Ek", "ClientMessageItem_Elsa-");
                        Assert.Contains("=== Messages (ReadClientMessagesPage)", host.Send("tap com.renrito.Id.ClientMessageItem_Elsa-", "=== Messages (ReadClientMessagesPage)"));
                        host.Send("tap com.renrito.Id.LeaveClientMessageButton", "(ClientDetailPage)");
                        // The clients list shows Elsa's message read, and a removal push clears Gustav's badge.
                        Assert.Contains("ClientMessageReadIcon_Elsa Ek", host.Send("back", "ClientMessageReadIcon_Elsa Ek"));
                        string removed = JsonSerializer.Serialize(new { ClientMessageId = "c0a8e1f2-0002-4b3c-8d9e-000000000002" });
                        // Content carries the removal as a JSON string inside the push's JSON. The
                        // wait text spans two screen lines joined by Environment.NewLine, as
                        // ReadScreen joins them. It therefore matches only once Gustav's row and
                        // the next item have both been printed.
                        string pushed = host.Send("push " + JsonSerializer.Serialize(new { data = new { Id = "push-1", ContentType = "2", Content = removed } }), "BatteryStatusLowIcon_Gustav Gran\")" + Environment.NewLine + "Item 2");
                        Assert.DoesNotContain("ClientMessageReadIcon_Gustav Gran", pushed);
                        host.Send("tap Elsa Ek", "(ClientDetailPage)");

                        host.Send("flyout");
                        string locked = host.Send("tap com.renrito.Id.ScreenLockButton", "(ScreenLockPage, modal)");
                        Assert.Contains("(ScreenLockPage, modal)", locked);
                        Assert.DoesNotContain("ModalBackButton", locked);
                        // The back command leaves the modal lock page in place.
                        Assert.Contains("(ScreenLockPage, modal)", host.Send("back", "(ScreenLockPage, modal)"));
                        host.Send("type com.renrito.Id.PasswordInput Anna!2024");
                        Assert.DoesNotContain("ScreenLockPage", host.Send("tap com.renrito.Id.LoginButton", "=== Elsa Ek (ClientDetailPage)"));

                        host.Send("flyout");
                        host.Send("tap com.renrito.Id.SyncDataButton");
                        Assert.Contains("The data has been synchronized.", host.Send("tap Yes", "--- alert"));
                    }
                }
            }
            finally
            {
                // Runs even when an assertion fails, after both hosts and the backend have been
                // disposed.
                Directory.Delete(data, true);
            }
        }
    }
}
