using System;
using System.Diagnostics;
using System.Linq;
using System.Net.Http;
using System.Text;
using System.Text.Json;
using System.Threading.Tasks;
using SharedResources.Images;
using Xunit;

namespace RalteVia.Tests.Start
{
    /// <summary>
    /// The messages job through the host: after login the communication tab lists the administration
    /// messages the backend holds for the user, opening one marks it read at the backend, and a push
    /// about a new message makes the app fetch it.
    /// </summary>
    [Collection("Host")]
    public class MessagesJobTests
    {
        [Fact]
        public async Task AdministrationMessagesAreListedOpenedAsReadAndANewOneComesByPush()
        {
            using (StartTests.HostProcess host = new StartTests.HostProcess("--registered-device", "501"))
            using (HttpClient backend = new HttpClient { BaseAddress = new Uri($"http://127.0.0.1:{host.Port}") })
            {
                host.ReadScreen();
                Assert.Contains("(WorkshiftSelectorPage)", host.LogIn("anna", "Anna!2024", "(WorkshiftSelectorPage)"));
                Assert.Contains("(CommunicationPage)", host.Send("tap com.renrito.Id.CommunicationPage", "(CommunicationPage)"));

                // The segment with the megaphone icon: the administration messages.
                string list = host.Send("tap " + IconFont.Megaphone);
                Assert.Contains("[com.renrito.Id.UnreadIcon_Maria-Chef_Anna,-ring]", list);
                Assert.Contains("Label \"Personalmöte fredag kl 14.00 i stora rummet.\"", list);
                // The test expects this message not to be listed for this user.
                Assert.DoesNotContain("Syd: ny nyckelrutin", list);

                string opened = host.Send("tap com.renrito.Id.Message_Maria-Chef_Anna,-ring", "(AdministrationMessagePage)");
                Assert.Contains("(AdministrationMessagePage)", opened);
                Assert.Contains("\"Anna, ring kontoret när du har en stund.\"", opened);
                // 1001 is the user's resource id, the same one used in SentTo and in the push
                // content; the backend has up to 5 seconds to list it in ReadBy.
                Assert.True(await Eventually(async () => (await ReadBy(backend, "9002")).Contains("1001")), "the backend does not hold message 9002 as read by anna");
                // Going back, the message's icon must change from the unread form to the read
                // form.
                Assert.Contains("[com.renrito.Id.ReadIcon_Maria-Chef_Anna,-ring]", host.Send("back", "[com.renrito.Id.ReadIcon_Maria-Chef_Anna,-ring]"));

                // The office writes anna a message; the backend's push makes the app fetch it.
                HttpResponseMessage written = await backend.PostAsync("/Admin/ResourceMessages", new StringContent(
                    "{\"OrganizationId\":\"1\",\"Text\":\"Nya nycklar i morgon.\",\"SignedName\":\"Maria Chef\",\"RoleTypeName\":\"Enhetschef\",\"SentTo\":[\"1001\"]}", Encoding.UTF8, "application/json"));
                Assert.True(written.IsSuccessStatusCode);
                // The backend assigns the message id, which goes into the push so that the app
                // fetches exactly that message.
                string id = JsonDocument.Parse(await written.Content.ReadAsStringAsync()).RootElement.GetProperty("Id").GetString();
                string content = JsonSerializer.Serialize(new { ResourceId = 1001, ResourceMessageId = id });
                // Content is itself a JSON string nested inside data, so it is serialized twice.
                string pushed = host.Send("push " + JsonSerializer.Serialize(new { data = new { Id = "push-1", ContentType = "3", Content = content } }));
                Assert.Contains("push delivered", pushed);
                Assert.Contains("[com.renrito.Id.UnreadIcon_Maria-Chef_Nya-nyckla]", pushed);
                Assert.Contains("Label \"Nya nycklar i morgon.\"", pushed);

                // A push with a notification carries the message in JSON: the app fetches that one too.
                written = await backend.PostAsync("/Admin/ResourceMessages", new StringContent(
                    "{\"OrganizationId\":\"1\",\"Text\":\"Ny kod till porten.\",\"SignedName\":\"Maria Chef\",\"RoleTypeName\":\"Enhetschef\",\"SentTo\":[\"1001\"]}", Encoding.UTF8, "application/json"));
                Assert.True(written.IsSuccessStatusCode);
                id = JsonDocument.Parse(await written.Content.ReadAsStringAsync()).RootElement.GetProperty("Id").GetString();
                // This shape nests three levels deep: the ids inside JsonContent, and that inside
                // the message string that becomes data.message.
                string message = JsonSerializer.Serialize(new { Id = "push-2", ContentType = "3", JsonContent = JsonSerializer.Serialize(new { ResourceId = 1001, ResourceMessageId = id }) });
                pushed = host.Send("push " + JsonSerializer.Serialize(new { notification = new { title = "Maria Chef", body = "Ny kod till porten." }, data = new { message } }));
                Assert.Contains("push delivered", pushed);
                Assert.Contains("[com.renrito.Id.UnreadIcon_Maria-Chef_Ny-kod-til]", pushed);
            }
        }

        private static async Task<string[]> ReadBy(HttpClient backend, string messageId)
        {
            using (JsonDocument state = JsonDocument.Parse(await backend.GetStringAsync("/Admin/State")))
            {
                // First throws if the backend holds no message with this id, and that exception
                // escapes Eventually instead of counting as false.
                JsonElement message = state.RootElement.GetProperty("ResourceMessages").EnumerateArray().First(m => m.GetProperty("Id").GetString() == messageId);
                return message.GetProperty("ReadBy").EnumerateArray().Select(r => r.GetString()).ToArray();
            }
        }

        /// <summary>
        /// Checks the condition, then rechecks every 200 ms; it gives up only after a failed check
        /// past 5 seconds, so the last check can come slightly later than that.
        /// </summary>
        private static async Task<bool> Eventually(Func<Task<bool>> condition)
        {
            Stopwatch waited = Stopwatch.StartNew();
            while (!await condition())
            {
                if (waited.Elapsed > TimeSpan.FromSeconds(5))
                    return false;
                await Task.Delay(200);
            }
            return true;
        }
    }
}
