/*
 * Drives the phone app's core through its requests against a CareBackendStandIn process, then
 * reads the backend's admin state to check what it recorded. Each test takes a PhoneOnBackend at
 * one of three starting points, disposed at the end: newly installed, registered as seeded device
 * 501, or logged in. Creating it also resets the backend to its seed. The registration tests
 * expect refusals and check both the error the app raises and the event the backend logged. The
 * others cover a rejected login, data sync at login, reporting a message as read, and uploading a
 * started workshift.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using DalviDex.AssistedLiving.Communication.Request;
using DalviDex.AssistedLiving.Communication.Response;
using DalviDex.AssistedLiving.Response;
using DalviDex.AssistedLiving.TimeAndAttendance.Request;
using DalviDex.AssistedLiving.TimeAndAttendance.Response;
using Newtonsoft.Json.Linq;
using SharedCore.Exceptions;
using SharedCore.Response;
using TellaRen.Request;
using TellaRen.Response;
using Xunit;

namespace RalteVia.Tests.Backend
{
    /// <summary>
    /// The app's jobs through its core, against the backend stand-in on 127.0.0.1.
    /// </summary>
    [Collection("AssistedLiving")]
    public class BackendJobTests
    {
        [Fact]
        public async Task ARegistrationWithALicenceKeyEndsInTheLicenceServersRefusal()
        {
            using PhoneOnBackend phone = await PhoneOnBackend.New();

            // Registration by licence key alone; the configuration built in PhoneOnBackend points
            // the licence server URL at this backend's URL.
            var registration = new ApplicationRegistrationRequest { LicenseKey = "1234-5678-9012-3456", DeviceName = "Test phone", PhoneNumber = "+46700000001" };
            SharedCoreException refused = await Assert.ThrowsAsync<SharedCoreException>(() =>
                phone.Core.ProcessRequest<ApplicationRegistrationRequest, ApplicationRegistrationResponse>(registration));

            // The app's own message for it, as its error alert shows it.
            Assert.Equal(SharedCoreErrorCode.Unauthorized, refused.GetEnumErrorCode());
            // The app turns the backend's 403 refusal into an Unauthorized error with this
            // message, and the phone stays unregistered.
            Assert.StartsWith("The licence server refused (403)", refused.ResolveErrorMessage());
            Assert.False(phone.Core.IsCoreRegistered());
            JObject state = await phone.Backend.State();
            // The backend logs the refusal together with the request it received, so the licence
            // key is matched inside the event's data.
            Assert.Contains(state["DeviceEvents"], e => (string)e["Kind"] == "LicenseRefused" && (string)e["Data"]["Request"]["LicenseKey"] == "1234-5678-9012-3456");
        }

        [Fact]
        public async Task ARegistrationFromAQrCodeEndsInTheBackendsRefusalToActivateALicence()
        {
            using PhoneOnBackend phone = await PhoneOnBackend.New();

            // A QR registration carries its own backend URL and API key, here taken from the
            // running backend and from its seed.
            var registration = new ApplicationRegistrationRequest
            {
                RegistrationConfiguration = new ScanRegistrationQRCodeResponse
                {
                    LicenseKey = "1234-5678-9012-3456", DeviceName = "QR phone", DevicePhonenumber = "+46700000002", CustomerName = "Hemtjänst Norr AB",
                    AssistedLivingBackendURL = phone.Backend.Url, AssistedLivingAPIKey = (string)phone.Backend.Seed["Settings"]["ApiKey"]
                }
            };
            SharedCoreException refused = await Assert.ThrowsAsync<SharedCoreException>(() =>
                phone.Core.ProcessRequest<ApplicationRegistrationRequest, ApplicationRegistrationResponse>(registration));

            Assert.Equal(SharedCoreErrorCode.InvalidParameter, refused.GetEnumErrorCode());
            Assert.False(phone.Core.IsCoreRegistered());
            JObject state = await phone.Backend.State();
            Assert.Contains(state["DeviceEvents"], e => (string)e["Kind"] == "RegistrationRefused" && (string)e["Data"]["DeviceName"] == "QR phone");
            // The backend records the refused registration as an event but adds no device under
            // that name.
            Assert.DoesNotContain(state["Devices"], d => (string)d["Name"] == "QR phone");
        }

        [Fact]
        public async Task AWrongPasswordIsRejected()
        {
            using PhoneOnBackend phone = await PhoneOnBackend.Registered();

            // The password is not the one the logged-in tests use, so the seeded account rejects
            // it, and no session may be left on the backend.
            var login = new BasicLoginRequest { Username = "anna", Password = "Anna!2023", Token = phone.Token };
            SharedCoreException rejected = await Assert.ThrowsAsync<SharedCoreException>(() => phone.Core.ProcessRequest<BasicLoginRequest, LoginResponse>(login));

            Assert.Equal(SharedCoreErrorCode.INVALID_USER_CREDENTIALS, rejected.GetEnumErrorCode());
            Assert.False(phone.Core.AssistedLivingManager.Authorization.IsAuthorized);
            Assert.Empty((await phone.Backend.State())["Sessions"]);
        }

        [Fact]
        public async Task ALoginSyncsTheResourcesDataFromTheBackend()
        {
            using PhoneOnBackend phone = await PhoneOnBackend.LoggedIn("anna", "Anna!2024");

            Assert.Equal("1001", phone.Core.AssistedLivingManager.Authorization.CurrentUserId);
            JObject state = await phone.Backend.State();
            // The session must name resource 1001 and device 501 and still be open, which shows as
            // a null EndedAt.
            Assert.Contains(state["Sessions"], s => (string)s["ResourceId"] == "1001" && (string)s["DeviceId"] == "501" && s["EndedAt"].Type == JTokenType.Null);
            // The clients of anna's organization, with their messages, are in the app's storage.
            var model = phone.Core.AssistedLivingManager.Model;
            // The ids of the backend's clients in organization 1, sorted, must equal the ids of
            // the clients the login stored in the app.
            string[] seeded = state["Clients"].Where(c => c["OrganizationIds"].Any(o => (string)o == "1")).Select(c => (string)c["Id"]).OrderBy(id => id).ToArray();
            Assert.Equal(seeded, (await model.GetAllClients()).Select(c => c.ObjectId).OrderBy(id => id).ToArray());
            var elsa = await model.GetClientByObjectId("2001");
            Assert.Equal("Ek", elsa.Lastname);
            var message = Assert.Single(await elsa.GetClientMessages(model));
            Assert.Equal("Elsa har fått nya glasögon, de ligger i hallen.", message.Message);
            // The seed has this message read by resource 1002 only, not by the logged-in user.
            Assert.Equal("1002", Assert.Single(message.ReadBy).ResourceId);
        }

        [Fact]
        public async Task TheMessagesListShowsTheMessagesSentToTheUserAndReportsOneRead()
        {
            using PhoneOnBackend phone = await PhoneOnBackend.LoggedIn("anna", "Anna!2024");

            // What the communication tab loads, after the login fetched the messages.
            await phone.Core.CommunicationManager.RefreshAdministrationMessages();
            var messages = phone.Core.CommunicationManager.AdministrationMessages;
            Assert.Equal(new[] { "9001", "9002" }, messages.Select(m => m.ObjectId).OrderBy(id => id).ToArray());
            // Before the read report, neither message counts as read by the logged-in resource.
            Assert.All(messages, m => Assert.False(m.IsReadByLoggedInResource));

            await phone.Core.ProcessRequest<ReportAdministrationMessageReadByRequest, ReportAdministrationMessageReadByResponse>(
                new ReportAdministrationMessageReadByRequest { MessageId = "9002", Token = phone.Token });

            // After the request, a fresh refresh shows message 9002 as read locally.
            await phone.Core.CommunicationManager.RefreshAdministrationMessages();
            Assert.True(phone.Core.CommunicationManager.AdministrationMessages.Single(m => m.ObjectId == "9002").IsReadByLoggedInResource);
            Func<JObject, JToken> read = s => s["ResourceMessages"].Single(m => (string)m["Id"] == "9002")["ReadBy"];
            // The backend may get the read report after the request returns, so its state is
            // polled until the message's ReadBy list has an entry, for up to five seconds.
            JObject state = await phone.BackendStateWhen(s => read(s).Any());
            Assert.Equal("1001", (string)Assert.Single(read(state)));
        }

        [Fact]
        public async Task AWorkshiftStartedOnThePhoneIsHeldByTheBackend()
        {
            using PhoneOnBackend phone = await PhoneOnBackend.LoggedIn("anna", "Anna!2024");

            StartWorkshiftResponse started = await phone.Core.ProcessRequest<StartWorkshiftRequest, StartWorkshiftResponse>(
                new StartWorkshiftRequest { PlannedWorkshiftId = "7001", Token = phone.Token });
            Assert.Equal(DalviDex.AssistedLiving.TimeAndAttendance.Model.WorkshiftState.Ongoing, started.NewWorkshiftState);
            // The workshift id is read locally before the upload so it can be compared with the
            // backend's copy.
            string workshiftId = phone.Core.TimeAndAttendance.CurrentWorkspace.ActiveWorkshift.ObjectId;
            // The start goes out with the time-and-attendance work of the core's timer tick.
            await phone.Core.TimeAndAttendance.TimerTicked();

            JObject state = await phone.BackendStateWhen(s => s["WorkShifts"].Any());
            JToken held = Assert.Single(state["WorkShifts"]);
            // Both ids are parsed as Guid, so letter case or other formatting of the id strings
            // does not affect the match.
            Assert.Equal(Guid.Parse(workshiftId), Guid.Parse((string)held["Id"]));
            Assert.Equal("1001", (string)held["ResourceId"]);
            Assert.Equal("501", (string)held["DeviceId"]);
            Assert.Equal("7001", (string)held["PlannedWorkShiftId"]);
            // A null EndTime means the backend holds the shift as still running.
            Assert.Equal(JTokenType.Null, held["EndTime"].Type);
        }
    }
}
