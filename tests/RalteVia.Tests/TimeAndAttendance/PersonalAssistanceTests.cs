/*
 * In-process tests of the time-and-attendance core, run through `TimeAndAttendanceTestCore.Run`,
 * which hands each test a core and a backend. The first stores services and ordered services in
 * the model, then checks that a personal-assistance workshift only starts with the client's
 * assistance service. The second grants a timesheet permission, scripts the backend's answers by
 * path, and checks that a timesheet moves to signed only after the server accepts the signing.
 */
using System;
using System.Threading.Tasks;
using DalviDex.AssistedLiving.Exceptions;
using DalviDex.AssistedLiving.Model;
using DalviDex.AssistedLiving.PersonalAssistance.Model;
using DalviDex.AssistedLiving.PersonalAssistance.Request;
using DalviDex.AssistedLiving.PersonalAssistance.Response;
using DalviDex.AssistedLiving.PersonalAssistance.ResourcePermissions;
using DalviDex.AssistedLiving.TimeAndAttendance.Exceptions;
using DalviDex.AssistedLiving.TimeAndAttendance.Model;
using DalviDex.AssistedLiving.TimeAndAttendance.Response;
using Newtonsoft.Json.Linq;
using SharedCore.ResourcePermissions.Model;
using Xunit;

namespace RalteVia.Tests.TimeAndAttendance
{
    [Collection("AssistedLiving")]
    public class PersonalAssistanceTests
    {
        [Fact]
        public async Task AnAssistanceWorkshiftStartsTheVisitWithTheClientsAssistanceService()
        {
            await TimeAndAttendanceTestCore.Run(async (core, backend) =>
            {
                await core.LogIn();
                var model = core.TimeAndAttendance.Model;
                // The two services differ only in usage: one is a night watch and the other the
                // assistance service.
                await model.StoreServices(new ServiceCollection
                {
                    new Service { ObjectId = "s-night", Name = "Night watch", Usage = ServiceUsage.AssistanceNightWatch },
                    new Service { ObjectId = "s-assist", Name = "Assistance", Usage = ServiceUsage.AssistanceService },
                });
                // With only the night watch ordered, the start is refused before any shift is started.
                await model.UpdateOrderedServicesForClient("42", new ServiceCollection { await model.GetServiceById("s-night") });
                var refused = await Assert.ThrowsAsync<TimeAndAttendanceException>(() =>
                    core.ProcessRequest<StartPersonalAssistanceWorkshiftRequest, StartWorkshiftResponse>(new StartPersonalAssistanceWorkshiftRequest { ClientId = "42" }));
                // The refusal carries the MissingService code and leaves no active workshift
                // behind.
                Assert.Equal(TimeAndAttendanceErrorCode.MissingService, refused.GetEnumErrorCode());
                Assert.Null(core.TimeAndAttendance.CurrentWorkspace.ActiveWorkshift);

                // Ordering all services now includes the assistance service.
                await model.UpdateOrderedServicesForClient("42", await model.GetAllServices());

                await core.ProcessRequest<StartPersonalAssistanceWorkshiftRequest, StartWorkshiftResponse>(new StartPersonalAssistanceWorkshiftRequest { ClientId = "42" });

                PerformedClientActivity visit = core.TimeAndAttendance.CurrentWorkspace.ActiveClientActivity;
                Assert.Equal("42", visit.ClientId);
                // The visit belongs to the workshift that was just started.
                Assert.Equal(core.TimeAndAttendance.CurrentWorkspace.ActiveWorkshift.ObjectId, visit.WorkshiftId);
                // Even with both services ordered, the visit gets exactly one provided service,
                // the assistance one.
                ProvidedService provided = Assert.Single(await model.GetProvidedServicesByClientActivityId(visit.ObjectId));
                Assert.Equal("s-assist", provided.ServiceId);
            });
        }
    }

    [Collection("AssistedLiving")]
    public class TimesheetSigningTests
    {
        [Fact]
        public async Task ATimesheetIsSignedOnlyWhenTheServerTakesTheSigning()
        {
            await TimeAndAttendanceTestCore.Run(async (core, backend) =>
            {
                // Resource 7 may see its timesheets in organization 1.
                var permissions = core.AssistedLivingManager.Permissions;
                // The permission set, the role and the mapping give the assistant role the
                // timesheet permission.
                await permissions.SetPermissions(new ResourcePermissionCollection { PersonalAssistancePermissionType.PersonalAssistanceTimesheets },
                    new RoleTypeCollection { new RoleType { ObjectId = "assistant", Name = "Assistant" } },
                    new RoleTypePermissionMappingCollection { new RoleTypePermissionMapping { RoleTypeId = "assistant", PermissionId = PersonalAssistancePermissionType.PersonalAssistanceTimesheets.ObjectId } });
                await permissions.SetResourceRoleTypeMappings(new ResourceOrganizationRoleTypeMappingCollection { new ResourceOrganizationRoleTypeMapping { ResourceId = "7", OrganizationId = "1", RoleTypeId = "assistant" } });
                // Logs in with the basic signing method, which sends signing to the `/Sign/Basic`
                // path.
                await core.LogIn(SigningMethod.Basic);

                // Format "N" gives 32 hex digits with no hyphens.
                string timesheetId = Guid.NewGuid().ToString("N");
                bool monthClosed = false;
                backend.Answer = call => call.Path switch
                {
                    "/AssistedLiving/V2/AssistanceTimesheets/Todo" => (200, $"{{\"Unsigned\":[{{\"InternalId\":\"{timesheetId}\",\"ClientId\":42,\"Year\":2026,\"Month\":11}}]}}"),
                    _ when call.Path.EndsWith("/Sign/Basic") && !monthClosed => (400, "{\"ValidationFailures\":[{\"Message\":\"The month is not closed\"}]}"),
                    _ => (200, "{}"),
                };
                backend.Start();
                var timesheets = core.PersonalAssistanceManager.TimesheetManager;
                await timesheets.LoadTimesheets(core.PersonalAssistanceManager.Authorization);
                Timesheet sheet = Assert.Single(timesheets.UnsignedTimesheets);

                var refused = await Assert.ThrowsAsync<AssistedLivingException>(() =>
                    core.ProcessRequest<SignTimesheetRequest, SignTimesheetResponse>(new SignTimesheetRequest { TimesheetId = timesheetId }));
                // The 400 arrives as a validation-failure error whose message carries the server's
                // text.
                Assert.Equal(AssistedLivingErrorCode.ValidationFailureException, refused.GetEnumErrorCode());
                Assert.Contains("The month is not closed", refused.Message);
                // The refused timesheet stays the same object in the unsigned list, and nothing is
                // moved to signed.
                Assert.Same(sheet, Assert.Single(timesheets.UnsignedTimesheets));
                Assert.Empty(timesheets.SignedTimesheets);

                monthClosed = true;
                // With the flag set, the same request is now accepted.
                SignTimesheetResponse signed = await core.ProcessRequest<SignTimesheetRequest, SignTimesheetResponse>(new SignTimesheetRequest { TimesheetId = timesheetId });

                Assert.True(signed.Success);
                Assert.Empty(timesheets.UnsignedTimesheets);
                // On success the timesheet moves to the signed list with status Signed.
                Assert.Equal(TimesheetStatus.Signed, Assert.Single(timesheets.SignedTimesheets).Status);
                // The last call the backend recorded is the signing.
                var signing = backend.Calls[^1];
                // The request path holds the id in Guid's default hyphenated form, even though the
                // id was passed without hyphens.
                Assert.Equal($"/AssistedLiving/V2/AssistanceTimesheets/{Guid.Parse(timesheetId)}/Sign/Basic", signing.Path);
                // The signing body names resource 7, the resource that was mapped to the assistant
                // role above.
                Assert.Equal("7", (string)JObject.Parse(signing.Body)["ResourceId"]);
            });
        }
    }
}
