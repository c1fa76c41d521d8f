using Xunit;

namespace RalteVia.Tests.Start
{
    /// <summary>
    /// The deep-link job through the host: after login, a client-locks link sent to the running
    /// activity (OnNewIntent) opens that client's detail page on its locks; a link naming no known
    /// client ends in the app's alert.
    /// </summary>
    [Collection("Host")]
    public class DeepLinkJobTests
    {
        [Fact]
        public void ClientLocksLinkOpensTheClientsLocks()
        {
            using (StartTests.HostProcess host = new StartTests.HostProcess("--registered-device", "501"))
            {
                host.ReadScreen();
                Assert.Contains("(WorkshiftSelectorPage)", host.LogIn("anna", "Anna!2024", "(WorkshiftSelectorPage)"));

                // Elsa Ek's sync id in the backend's seed.
                string opened = host.Send("intent https://apps.dev.carelink.example/homecare/client/locks?clientid=6f1c2a3b-0001-4c2d-9e8f-2001aa000001", "=== Elsa Ek (ClientDetailPage) [com.renrito.Id.ClientDetailPage_2001] ===");
                Assert.Contains("=== Elsa Ek (ClientDetailPage) [com.renrito.Id.ClientDetailPage_2001] ===", opened);
                Assert.Contains("[com.renrito.Id.DeviceControlItemClientLockUnlockButton_KS01T4-004001]", opened);

                string unknown = host.Send("intent https://apps.dev.carelink.example/client/locks?clientid=unknown", "(WorkshiftSelectorPage)");
                Assert.Contains("(WorkshiftSelectorPage)", unknown);
                Assert.Contains("Message \"Vital information is missing.\"", unknown);
            }
        }
    }
}
