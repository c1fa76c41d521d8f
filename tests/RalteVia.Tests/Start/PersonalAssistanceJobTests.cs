using System.Text.RegularExpressions;
using Xunit;

namespace RalteVia.Tests.Start
{
    /// <summary>
    /// The personal-assistance start through the host: cecilia's client is listed again when she
    /// logs in a second time, and a break that overlaps the one she took is refused.
    /// </summary>
    [Collection("Host")]
    public class PersonalAssistanceJobTests
    {
        [Fact]
        public void TheClientListStaysOnASecondLoginAndAnOverlappingBreakIsRefused()
        {
            using (StartTests.HostProcess host = new StartTests.HostProcess("--registered-device", "501"))
            {
                host.ReadScreen();
                for (int login = 1; login <= 2; login++)
                {
                    Assert.Contains("[com.renrito.Id.ClientItem_Gustav-Gran]", host.LogIn("cecilia", "Cecilia!2024", "ClientItem_Gustav-Gran"));
                    if (login == 1)
                    {
                        host.Send("flyout");
                        host.Send("tap com.renrito.Id.LogoutButton");
                        Assert.Contains("(LoginPage)", host.Send("tap com.renrito.Id.QuestionPopupPagePositiveButton", "(LoginPage)"));
                    }
                }

                host.Send("tap com.renrito.Id.ClientItem_Gustav-Gran");
                host.Send("tap com.renrito.Id.StartPAWorkshiftButton", "(PAActiveWorkshiftPage)");
                host.Send("tap com.renrito.Id.CreateBreaksButton", "BreakItem_");
                string refused = host.Send("tap com.renrito.Id.CreateBreaksButton", "The breaks overlap.");
                Assert.Contains("The breaks overlap.", refused);
                Assert.Single(Regex.Matches(host.Send("tap Close"), @"\[com\.renrito\.Id\.BreakItem_"));
            }
        }
    }
}
