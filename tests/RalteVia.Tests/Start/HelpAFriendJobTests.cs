using Xunit;

namespace RalteVia.Tests.Start
{
    /// <summary>
    /// Help a friend through the host, before login: the user opens it from the flyout, allows the
    /// phone to become visible when the app asks, and the colleague's phone 502 that needs help (the
    /// host's stand-in) connects and is told its own Bluetooth address; the help page then closes.
    /// </summary>
    [Collection("Host")]
    public class HelpAFriendJobTests
    {
        [Fact]
        public void TheHelpingPhoneTellsThePhoneThatNeedsHelpItsAddress()
        {
            using (StartTests.HostProcess host = new StartTests.HostProcess("--registered-device", "501", "--peer-phone", "502"))
            {
                host.ReadScreen();
                host.Send("flyout");
                Assert.Contains("--- popup HelpMyFriendPage ---", host.Send("tap com.renrito.Id.HelpAFriendButton", "--- popup HelpMyFriendPage ---"));
                string answered = host.Send("result allow", "told its address");
                Assert.Contains("peer phone 02:00:00:00:05:02: told its address 02:00:00:00:05:02", answered);
                Assert.DoesNotContain("HelpMyFriendPage", host.Send("show", "=== end ==="));
            }
        }
    }
}
