/*
 * Exercises the time-and-attendance module through the core's request pipeline, each test in a
 * fresh core from TimeAndAttendanceTestCore.Run with the test user logged in offline. Most tests
 * keep the backend stopped while state is created and check what was stored or queued. They then
 * start the backend, drive timer ticks and read the recorded calls to see what was sent and how
 * stored states moved to their reported forms. The cases are workshift start reporting, a visit
 * ended at a tag, an edit made mid-send, a planned workshift with no end, and the rules on when a
 * visit may start.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using DalviDex.AssistedLiving.DigitalKey.Model;
using DalviDex.AssistedLiving.TimeAndAttendance.Exceptions;
using DalviDex.AssistedLiving.TimeAndAttendance.Model;
using DalviDex.AssistedLiving.TimeAndAttendance.Model.Reports;
using DalviDex.AssistedLiving.TimeAndAttendance.Request;
using DalviDex.AssistedLiving.TimeAndAttendance.ResourcePermissions;
using DalviDex.AssistedLiving.TimeAndAttendance.Response;
using Newtonsoft.Json.Linq;
using SharedCore.Helpers;
using SharedCore.ResourcePermissions.Model;
using Xunit;

namespace RalteVia.Tests.TimeAndAttendance
{
    /// <summary>
    /// Tests in the same xUnit collection never run in parallel with one another.
    /// </summary>
    [Collection("AssistedLiving")]
    public class WorkshiftAndVisitTests
    {
        [Fact]
        public async Task AStartedWorkshiftIsStoredAndItsStartIsReportedOnceTheServerAnswers()
        {
            await TimeAndAttendanceTestCore.Run(async (core, backend) =>
            {
                await core.LogIn();
                StartWorkshiftResponse started = await core.ProcessRequest<StartWorkshiftRequest, StartWorkshiftResponse>(new StartWorkshiftRequest());
                Assert.Equal(WorkshiftState.Ongoing, started.NewWorkshiftState);
                // The workspace's active workshift supplies the id used for every later lookup and
                // for the expected request path.
                string workshiftId = core.TimeAndAttendance.CurrentWorkspace.ActiveWorkshift.ObjectId;

                // Offline the tick keeps the start queued: stored, not reported.
                await core.TimeAndAttendance.TimerTicked();
                PerformedWorkshift stored = await core.TimeAndAttendance.Model.GetWorkshiftById(workshiftId);
                Assert.Equal(WorkshiftState.Ongoing, stored.State);
                Assert.Equal("7", stored.ResourceId);
                Assert.False(stored.StartReported);
                Assert.Contains(await core.TimeAndAttendance.Model.GetWorkshiftsNotFullyReported(), w => w.ObjectId == workshiftId);

                // The backend comes up, and the next tick can send the queued start.
                backend.Start();
                await core.TimeAndAttendance.TimerTicked();
                // The workspace takes in the reported start, so the next tick sends no second one.
                Assert.NotNull(await TimeAndAttendanceTestCore.Eventually(() => Task.FromResult(
                    core.TimeAndAttendance.CurrentWorkspace.ActiveWorkshift.StartReported ? core.TimeAndAttendance.CurrentWorkspace.ActiveWorkshift : null)));
                // This third tick comes after the reported flag is set; the single recorded call
                // below shows that it sent no duplicate start.
                await core.TimeAndAttendance.TimerTicked();

                // Reported once, to the workshift's own address, with who started it from which device.
                var start = Assert.Single(backend.Calls);
                Assert.Equal("PUT", start.Method);
                // Guid.Parse plus interpolation renders the id in lowercase hyphenated form, so
                // the expected path matches however the stored id string is written.
                Assert.Equal($"/AssistedLiving/V2/WorkShifts/{Guid.Parse(workshiftId)}/Start", start.Path);
                JObject body = JObject.Parse(start.Body);
                Assert.Equal("7", (string)body["ResourceId"]);
                Assert.Equal("17", (string)body["DeviceId"]);
                stored = await core.TimeAndAttendance.Model.GetWorkshiftById(workshiftId);
                Assert.True(stored.StartReported);
                // The stored record follows the workspace: the reported flag is set and the state
                // has moved from Ongoing to OngoingReported.
                Assert.Equal(WorkshiftState.OngoingReported, stored.State);
            });
        }

        [Fact]
        public async Task AnEndedVisitKeepsItsReceiptAndReportsTheDepartureAtTheTag()
        {
            await TimeAndAttendanceTestCore.Run(async (core, backend) =>
            {
                await core.LogIn();
                await core.ProcessRequest<StartWorkshiftRequest, StartWorkshiftResponse>(new StartWorkshiftRequest());
                // The start carries no receipt, so only the end brings one.
                await core.ProcessRequest<StartClientActivityRequest, StartActivityResponse>(new StartClientActivityRequest { ClientId = "42", RecieptType = RenritoObjectType.None });
                // The request does not await the setting of the active visit, so the test polls
                // for it.
                PerformedClientActivity visit = await TimeAndAttendanceTestCore.Eventually(() => Task.FromResult(core.TimeAndAttendance.CurrentWorkspace.ActiveClientActivity));
                Assert.NotNull(visit);

                // The visit ends with an NFC receipt while the backend is still unreachable.
                await core.ProcessRequest<EndClientActivityRequest, EndActivityResponse>(new EndClientActivityRequest { ClientActivityId = visit.ObjectId, RecieptType = RenritoObjectType.NFC, RecieptIdentifier = "tag-9" });

                PerformedClientActivity ended = await core.TimeAndAttendance.Model.GetPerformedClientActivityById(visit.ObjectId);
                Assert.Equal(ActivityState.Ended, ended.CurrentState);
                Assert.NotNull(ended.EndTime);
                Assert.Equal(RenritoObjectType.NFC, ended.EndActivityReceiptType);
                // The tag identifier is kept as the end receipt's device id.
                Assert.Equal("tag-9", ended.EndActivityReceiptDeviceId);
                // Offline, the departure at the tag waits in the report queue.
                WentNfcReport queued = await TimeAndAttendanceTestCore.Eventually(async () =>
                    (await core.TimeAndAttendance.Model.GetAllUnsubmittedReports()).OfType<WentNfcReport>().SingleOrDefault());
                Assert.NotNull(queued);
                Assert.Equal("42", queued.ClientId);
                Assert.Equal("7", queued.ResourceId);

                backend.Start();
                // A single tick with the backend up is enough to send both the visit's end and the
                // departure report.
                await core.TimeAndAttendance.TimerTicked();

                // The call is matched by the tail of its path, with the visit id in Guid form as
                // in the workshift test; the tag goes in the body as NFCTagId.
                var end = Assert.Single(backend.Calls, c => c.Path.EndsWith($"/ClientActivities/{Guid.Parse(visit.ObjectId)}/End"));
                Assert.Equal("tag-9", (string)JObject.Parse(end.Body)["NFCTagId"]);
                var went = Assert.Single(backend.Calls, c => c.Path == "/AssistedLiving/V2/NFCTags/tag-9/ReportWent");
                Assert.Equal("42", (string)JObject.Parse(went.Body)["ClientId"]);
                // After both sends the report queue is empty and the visit has reached
                // EndedReported.
                Assert.Empty(await core.TimeAndAttendance.Model.GetAllUnsubmittedReports());
                Assert.Equal(ActivityState.EndedReported, (await core.TimeAndAttendance.Model.GetPerformedClientActivityById(visit.ObjectId)).CurrentState);
            });
        }

        [Fact]
        public async Task AnEditMadeWhileTheLastEditIsBeingSentIsSentToo()
        {
            await TimeAndAttendanceTestCore.Run(async (core, backend) =>
            {
                await core.LogIn();
                await core.ProcessRequest<StartWorkshiftRequest, StartWorkshiftResponse>(new StartWorkshiftRequest());
                await core.ProcessRequest<StartClientActivityRequest, StartActivityResponse>(new StartClientActivityRequest { ClientId = "42", RecieptType = RenritoObjectType.None });
                PerformedClientActivity visit = await TimeAndAttendanceTestCore.Eventually(() => Task.FromResult(core.TimeAndAttendance.CurrentWorkspace.ActiveClientActivity));
                await core.ProcessRequest<EndClientActivityRequest, EndActivityResponse>(new EndClientActivityRequest { ClientActivityId = visit.ObjectId, RecieptType = RenritoObjectType.None });
                DateTime start = (await core.TimeAndAttendance.Model.GetPerformedClientActivityById(visit.ObjectId)).StartTime.Value;
                // The first edit moves the start ten minutes earlier and is stored while offline.
                await core.ProcessRequest<EditClientActivityRequest, EditActivityResponse>(new EditClientActivityRequest { ClientActivityId = visit.ObjectId, NewStartTime = start.AddMinutes(-10) });

                // The worker corrects the start again while the first edit is on its way.
                string editPath = $"/ClientActivities/{Guid.Parse(visit.ObjectId)}/Edit";
                bool editedAgain = false;
                // Answer runs on the backend's serving task while the core waits for the reply to
                // the first edit. The second edit, twenty minutes earlier, is therefore stored
                // mid-send, and GetResult blocks until it is done before the 200 goes back. The
                // editedAgain flag keeps the second edit's own request from starting a third edit.
                backend.Answer = call =>
                {
                    if (call.Path.EndsWith(editPath) && !editedAgain)
                    {
                        editedAgain = true;
                        core.ProcessRequest<EditClientActivityRequest, EditActivityResponse>(new EditClientActivityRequest { ClientActivityId = visit.ObjectId, NewStartTime = start.AddMinutes(-20) }).GetAwaiter().GetResult();
                    }
                    return (200, "{}");
                };
                backend.Start();
                // Two ticks give the core a second pass in which the edit stored mid-send can go
                // out.
                await core.TimeAndAttendance.TimerTicked();
                await core.TimeAndAttendance.TimerTicked();

                var edits = backend.Calls.Where(c => c.Path.EndsWith(editPath)).ToList();
                // Exactly two edit requests: the one in flight and the later correction, with no
                // repeat of either.
                Assert.Equal(2, edits.Count);
                // The second request must carry the later correction, twenty minutes before the
                // original start, as an ISO 8601 UTC string.
                Assert.Contains($"\"StartTime\":\"{DateTimeHandler.GetISO8601UTCString(start.AddMinutes(-20))}\"", edits[1].Body);
                // With both edits acknowledged, the visit ends up EndedReported.
                Assert.Equal(ActivityState.EndedReported, (await core.TimeAndAttendance.Model.GetPerformedClientActivityById(visit.ObjectId)).CurrentState);
            });
        }

        [Fact]
        public async Task APlannedWorkshiftWithoutAnEndIsStoredOpenEnded()
        {
            await TimeAndAttendanceTestCore.Run(async (core, backend) =>
            {
                // Resource 7 may see its planning in organization 1.
                var permissions = core.AssistedLivingManager.Permissions;
                // The permission is granted through a role rather than directly. The permission, a
                // role holding it, and the resource's role in the organization are each set
                // separately.
                await permissions.SetPermissions(new ResourcePermissionCollection { TimeAndAttendancePermissionType.PlannedTimeAndAttendance },
                    new RoleTypeCollection { new RoleType { ObjectId = "worker", Name = "Worker" } },
                    new RoleTypePermissionMappingCollection { new RoleTypePermissionMapping { RoleTypeId = "worker", PermissionId = TimeAndAttendancePermissionType.PlannedTimeAndAttendance.ObjectId } });
                await permissions.SetResourceRoleTypeMappings(new ResourceOrganizationRoleTypeMappingCollection { new ResourceOrganizationRoleTypeMapping { ResourceId = "7", OrganizationId = "1", RoleTypeId = "worker" } });
                await core.LogIn();
                // Only the planned-workshift list gets a real reply; its single entry has an empty
                // EndTime string.
                backend.Answer = call => call.Path == "/AssistedLiving/V2/PlannedWorkshifts"
                    ? (200, "{\"PlannedWorkShifts\":[{\"Id\":\"7001\",\"Name\":\"Dagpass\",\"StartTime\":\"2026-11-02T07:00:00.000Z\",\"EndTime\":\"\",\"OrganizationId\":1}]}")
                    : (200, "{}");
                backend.Start();

                // The sync reports true when it succeeds.
                Assert.True(await core.TimeAndAttendance.Cache.SyncPlannedWorkshifts());

                PlannedWorkshift planned = await core.TimeAndAttendance.Model.GetPlannedWorkshiftsById("7001");
                // The start is read as a UTC instant.
                Assert.Equal(new DateTime(2026, 11, 2, 7, 0, 0, DateTimeKind.Utc), planned.StartTime);
                // The empty EndTime string is stored as a null end.
                Assert.Null(planned.EndTime);
            });
        }

        [Fact]
        public async Task AVisitStartsOnlyInsideTheActiveWorkshiftAndOneAtATime()
        {
            await TimeAndAttendanceTestCore.Run(async (core, backend) =>
            {
                await core.LogIn();
                // Before any workshift has started, a visit start is refused with an exception
                // rather than a response.
                var outside = await Assert.ThrowsAsync<TimeAndAttendanceException>(() =>
                    core.ProcessRequest<StartClientActivityRequest, StartActivityResponse>(new StartClientActivityRequest { ClientId = "42" }));
                Assert.Equal(TimeAndAttendanceErrorCode.WorkshiftNotStarted, outside.GetEnumErrorCode());

                await core.ProcessRequest<StartWorkshiftRequest, StartWorkshiftResponse>(new StartWorkshiftRequest());
                await core.ProcessRequest<StartClientActivityRequest, StartActivityResponse>(new StartClientActivityRequest { ClientId = "42" });
                // This waits until the first visit is active, so the second start below meets an
                // ongoing visit.
                await TimeAndAttendanceTestCore.Eventually(() => Task.FromResult(core.TimeAndAttendance.CurrentWorkspace.ActiveClientActivity));

                // A second visit, even for a different client, is refused while the first is
                // running.
                var second = await Assert.ThrowsAsync<TimeAndAttendanceException>(() =>
                    core.ProcessRequest<StartClientActivityRequest, StartActivityResponse>(new StartClientActivityRequest { ClientId = "43" }));
                Assert.Equal(TimeAndAttendanceErrorCode.ClientActivityAlreadyStarted, second.GetEnumErrorCode());
                // Nor does the workshift end around an ongoing visit.
                var end = await Assert.ThrowsAsync<TimeAndAttendanceException>(() =>
                    core.ProcessRequest<EndWorkshiftRequest, EndWorkshiftResponse>(new EndWorkshiftRequest()));
                Assert.Equal(TimeAndAttendanceErrorCode.WorkshiftContainsOngoingClientActivites, end.GetEnumErrorCode());
                // The refused requests left only the one visit stored under the workshift.
                Assert.Single(await core.TimeAndAttendance.Model.GetPerformedClientActivitiesByWorkshiftId(core.TimeAndAttendance.CurrentWorkspace.ActiveWorkshift.ObjectId));
            });
        }
    }
}
