using Xunit;

namespace RalteVia.Tests.Start
{
    /// <summary>
    /// The digital-key job from the start: the host puts the seed's Tyra lock 4001 (Elsa Ek's door)
    /// in Bluetooth range, anna logs in, opens Elsa and unlocks her door through the UI.
    /// </summary>
    [Collection("Host")]
    public class LockJobTests
    {
        [Fact]
        public void ClientsLockInRangeIsUnlockedFromTheClientsDevicesSegment()
        {
            using (StartTests.HostProcess host = new StartTests.HostProcess("--registered-device", "501", "--lock-in-range", "4001"))
            {
                host.ReadScreen();
                host.Send("type com.renrito.Id.UsernameInput anna");
                host.Send("type com.renrito.Id.PasswordInput Anna!2024");
                host.Send("tap com.renrito.Id.LoginButton", "(WorkshiftSelectorPage)");
                host.Send("tap com.renrito.Id.ClientsPage", "Elsa Ek");
                Assert.Contains("(ClientDetailPage) [com.renrito.Id.ClientDetailPage_2001]", host.Send("tap Elsa Ek"));

                string devices = host.Send("tap com.renrito.Id.SegmentControl.Segment_Devices");
                Assert.Contains("[com.renrito.Id.DeviceControlItemClientLock_KS01T4-004001]", devices);

                string unlocked = host.Send("tap com.renrito.Id.DeviceControlItemClientLockUnlockButton_KS01T4-004001");
                Assert.Contains("--- popup ShowStatusPopupPage ---", unlocked);
                Assert.Contains("Label \"Done\"", unlocked);
                Assert.DoesNotContain("--- alert", unlocked);
            }
        }
    }
}
