// Stands in for the care backend: time and attendance — planning, catalogues, workshifts, client and resource activities, tag reports.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Http;

namespace CareBackend
{
    public static class WorkshiftEndpoints
    {
        class WorkshiftRequest
        {
            public string StartTime { get; set; } = string.Empty;
            public string EndTime { get; set; } = string.Empty;
            public string ResourceId { get; set; } = string.Empty;
            public string DeviceId { get; set; } = string.Empty;
            public string OrganizationId { get; set; } = string.Empty;
            public string PlannedWorkShiftId { get; set; } = string.Empty;
            public string SignedAt { get; set; } = string.Empty;
            public string SignedById { get; set; } = string.Empty;
            public string WorkshiftId { get; set; } = string.Empty;
        }

        class PerformedTask
        {
            public string TaskId { get; set; } = string.Empty;
        }

        class ActivityRequest
        {
            public string StartTime { get; set; } = string.Empty;
            public string StartedAt { get; set; } = string.Empty;
            public string EndTime { get; set; } = string.Empty;
            public string EndedAt { get; set; } = string.Empty;
            public string EditedAt { get; set; } = string.Empty;
            public string ClientId { get; set; } = string.Empty;
            public string OrganizationId { get; set; } = string.Empty;
            public string PlannedActivityId { get; set; } = string.Empty;
            public string LockId { get; set; } = string.Empty;
            public string NFCTagId { get; set; } = string.Empty;
            public string BluetoothTagId { get; set; } = string.Empty;
            public string ClientQRCode { get; set; } = string.Empty;
            public bool DoubleManned { get; set; }
            public List<ActivityNote> Notes { get; set; } = new List<ActivityNote>();
            public List<ProvidedService> ProvidedServices { get; set; } = new List<ProvidedService>();
            public List<SpecifiedTime> SpecifiedTimes { get; set; } = new List<SpecifiedTime>();
            public PerformedTask PerformedTask { get; set; }
        }

        class TagReportRequest
        {
            public string OrganizationId { get; set; } = string.Empty;
            public string ResourceId { get; set; } = string.Empty;
            public string DeviceId { get; set; } = string.Empty;
            public string ClientId { get; set; } = string.Empty;
            public string ArrivedAt { get; set; } = string.Empty;
            public string WentAt { get; set; } = string.Empty;
        }

        private static BackendState S => Api.State;

        /// <summary>A time of the request; DateTime.MinValue (the app's "no time") counts as none.</summary>
        private static DateTime? Time(string text)
        {
            DateTime? time = Times.Parse(text);
            return time == null || time.Value.Year <= 1 ? null : time;
        }

        private static bool Same(DateTime? a, DateTime? b) => a.HasValue && b.HasValue && Math.Abs((a.Value - b.Value).TotalSeconds) < 1;

        private static object ClientActivityJson(PlannedClientActivity a) => new
        {
            a.Id,
            a.Name,
            a.Description,
            a.StartTime,
            a.EndTime,
            a.OrganizationId,
            a.ClientId,
            a.ResourceId,
            PlannedServices = a.PlannedServices.Select(s => new { s.Id, s.ServiceId }),
            a.PlannedActivityComments,
            a.TravelTime,
        };

        private static object PlannedJson(PlannedWorkshift w) => new
        {
            w.Id,
            w.Name,
            w.Description,
            w.StartTime,
            w.EndTime,
            OrganizationId = ClientEndpoints.Number(w.OrganizationId),
            PlannedClientActivities = w.PlannedClientActivities.Select(ClientActivityJson),
            PlannedResourceActivities = w.PlannedResourceActivities.Select(a => new { a.Id, a.Name, a.Description, a.StartTime, a.EndTime, a.OrganizationId }),
        };

        private static bool PlannedShiftDone(PlannedWorkshift planned) =>
            S.WorkShifts.Any(w => w.PlannedWorkShiftId == planned.Id && w.EndTime != null);

        private static bool PlannedActivityDone(string plannedId) =>
            S.WorkShifts.Any(w => w.ClientActivities.Any(a => a.PlannedActivityId == plannedId && a.EndTime != null));

        /// <summary>Whether two ids name the same thing: Guids as Guids (the app sends one in its "D" or its "N" form), other ids as text in any case.</summary>
        private static bool SameId(string a, string b) =>
            Guid.TryParse(a, out Guid x) && Guid.TryParse(b, out Guid y) ? x == y : string.Equals(a, b, StringComparison.OrdinalIgnoreCase);

        private static WorkShift OwnWorkshift(HttpContext ctx, string id) =>
            S.WorkShifts.FirstOrDefault(w => SameId(w.Id, id) && w.ResourceId == ctx.Caller().Resource.Id);

        private static void CheckDetails(List<string> failures, ActivityRequest r)
        {
            foreach (ActivityNote note in r.Notes ?? new List<ActivityNote>())
            {
                if (string.IsNullOrWhiteSpace(note.Text)) failures.Add("A note has no text");
                if (note.NoteTypeId != 0 && S.NoteTypes.All(t => t.Id != note.NoteTypeId.ToString())) failures.Add($"Unknown note type {note.NoteTypeId}");
                if (Times.Parse(note.WrittenAt) == null) failures.Add("A note's WrittenAt is not a time");
            }
            foreach (ProvidedService service in r.ProvidedServices ?? new List<ProvidedService>())
            {
                if (S.Services.All(s => s.Id != service.ServiceId)) failures.Add($"Unknown service {service.ServiceId}");
                if (service.Quantity < 0 || service.EstimatedTime < 0) failures.Add($"Service {service.ServiceId} has a negative quantity or time");
            }
            foreach (SpecifiedTime time in r.SpecifiedTimes ?? new List<SpecifiedTime>())
            {
                if (S.SpecifiedTimeCategories.All(c => c.Id != time.SpecifiedTimeCategoryId)) failures.Add($"Unknown specified time category {time.SpecifiedTimeCategoryId}");
                if (time.Duration < 0) failures.Add("A specified time has a negative duration");
            }
        }

        private static void CheckReceipt(List<string> failures, ActivityRequest r, Client client)
        {
            if (!string.IsNullOrEmpty(r.LockId) && S.Lock(r.LockId) == null) failures.Add($"Unknown lock {r.LockId}");
            if (!string.IsNullOrEmpty(r.NFCTagId) && S.NfcTags.All(t => t.Id != r.NFCTagId && t.Identifier != r.NFCTagId)) failures.Add($"Unknown NFC tag {r.NFCTagId}");
            if (!string.IsNullOrEmpty(r.BluetoothTagId) && S.BluetoothTags.All(t => t.Id != r.BluetoothTagId)) failures.Add($"Unknown Bluetooth tag {r.BluetoothTagId}");
            if (!string.IsNullOrEmpty(r.ClientQRCode) && client != null && r.ClientQRCode != client.QRCode) failures.Add("The QR code is not the client's");
        }

        private static Receipt ReceiptOf(ActivityRequest r) => new Receipt { LockId = r.LockId, NFCTagId = r.NFCTagId, BluetoothTagId = r.BluetoothTagId, ClientQRCode = r.ClientQRCode };

        /// <summary>The activity with this id among a workshift's activities; null without a workshift.</summary>
        private static T ActivityById<T>(List<T> activities, string id) where T : class, IPerformedActivity =>
            activities == null ? null : activities.FirstOrDefault(x => SameId(x.Id, id));

        /// <summary>An activity's StartTime: a time, not before its workshift began.</summary>
        private static DateTime? CheckStart(List<string> failures, ActivityRequest r, WorkShift workshift)
        {
            DateTime? start = Time(r.StartTime);
            if (start == null) failures.Add("StartTime is missing or not a time");
            else if (start.Value < workshift.StartTime.AddMinutes(-1)) failures.Add("The activity starts before its workshift");
            return start;
        }

        /// <summary>An activity's EndTime: a time, not before the activity's start.</summary>
        private static DateTime? CheckEnd(List<string> failures, ActivityRequest r, DateTime startTime)
        {
            DateTime? end = Time(r.EndTime);
            if (end == null) failures.Add("EndTime is missing or not a time");
            else if (end.Value < startTime) failures.Add("EndTime is before the activity's start");
            return end;
        }

        /// <summary>The StartTime and EndTime of an edit: both times, the end not before the start.</summary>
        private static void CheckTimes(List<string> failures, ActivityRequest r, out DateTime? start, out DateTime? end)
        {
            start = Time(r.StartTime);
            end = Time(r.EndTime);
            if (start == null || end == null) failures.Add("StartTime and EndTime must be times");
            else if (end.Value < start.Value) failures.Add("EndTime is before StartTime");
        }

        /// <summary>The performed task of a resource activity: none, or a known task.</summary>
        private static string CheckTask(List<string> failures, ActivityRequest r)
        {
            string taskId = r.PerformedTask?.TaskId ?? string.Empty;
            if (!string.IsNullOrEmpty(taskId) && S.Tasks.All(t => t.Id != taskId)) failures.Add($"Unknown task {taskId}");
            return taskId;
        }

        /// <summary>What a client visit reports when it ends or is edited: double manning, notes, services and specified times.</summary>
        private static void SetDetails(PerformedClientActivity activity, ActivityRequest r)
        {
            activity.DoubleManned = r.DoubleManned;
            activity.Notes = r.Notes ?? new List<ActivityNote>();
            activity.ProvidedServices = r.ProvidedServices ?? new List<ProvidedService>();
            activity.SpecifiedTimes = r.SpecifiedTimes ?? new List<SpecifiedTime>();
        }

        /// <summary>Removes an activity ("client" or "resource") of one of the caller's workshifts that is not signed.</summary>
        private static IResult DeleteActivity<T>(HttpContext ctx, string w, string a, string kind, Func<WorkShift, List<T>> activitiesOf) where T : class, IPerformedActivity
        {
            lock (S.Gate)
            {
                WorkShift workshift = OwnWorkshift(ctx, w);
                T activity = ActivityById(workshift == null ? null : activitiesOf(workshift), a);
                if (activity == null) return Api.NotFound($"Unknown {kind} activity {a} in workshift {w}");
                if (workshift.SignedAt != null) return Api.Conflict("Workshift " + w + " is signed");
                activitiesOf(workshift).Remove(activity);
                return Api.Ok(new { Deleted = activity.Id });
            }
        }

        public static void Map(Routes routes)
        {
            // ------------------------------------------------------------ planning and catalogues

            routes.Session.MapGet("/NFCTags", (HttpContext ctx) =>
            {
                lock (S.Gate)
                {
                    List<string> scope = ClientEndpoints.Scope(ctx);
                    var tags = S.NfcTags.Where(t => scope.Contains(t.OrganizationId) || ClientEndpoints.Visible(S.Client(t.ClientId), scope));
                    return Api.Ok(new { NFCTags = tags.Select(t => new { t.Id, t.Identifier, t.ClientId }) });
                }
            });

            routes.Session.MapGet("/PlannedWorkshifts", (HttpContext ctx) =>
            {
                string resourceId = ctx.Query("resourceId");
                lock (S.Gate)
                {
                    if (S.Resource(resourceId) == null)
                    {
                        return Api.NotFound("Unknown resource " + resourceId);
                    }
                    if (resourceId != ctx.Caller().Resource.Id)
                    {
                        return Api.Error(403, "Forbidden", "A resource reads only its own planning");
                    }
                    List<string> scope = ClientEndpoints.Scope(ctx);
                    DateTime from = DateTime.UtcNow.AddDays(-1);
                    var planned = S.PlannedWorkshifts
                        .Where(p => p.ResourceId == resourceId && scope.Contains(p.OrganizationId) && p.EndTime > from && !PlannedShiftDone(p))
                        .OrderBy(p => p.StartTime);
                    return Api.Ok(new { PlannedWorkShifts = planned.Select(PlannedJson) });
                }
            });

            routes.Session.MapGet("/PlannedWorkShifts/{id}", (HttpContext ctx, string id) =>
            {
                lock (S.Gate)
                {
                    List<string> scope = ClientEndpoints.Scope(ctx);
                    PlannedWorkshift planned = S.PlannedWorkshifts.FirstOrDefault(p => p.Id == id && scope.Contains(p.OrganizationId));
                    return planned == null ? Api.NotFound("Unknown planned workshift " + id) : Api.Ok(new { PlannedWorkShift = PlannedJson(planned) });
                }
            });

            routes.Session.MapGet("/Clients/{id}/PlannedActivities", (HttpContext ctx, string id) =>
            {
                lock (S.Gate)
                {
                    List<string> scope = ClientEndpoints.Scope(ctx);
                    Client client = S.Client(id);
                    if (!ClientEndpoints.Visible(client, scope))
                    {
                        return Api.NotFound("Unknown client " + id);
                    }
                    DateTime from = DateTime.UtcNow.Date;
                    var activities = S.PlannedWorkshifts
                        .Where(p => scope.Contains(p.OrganizationId))
                        .SelectMany(p => p.PlannedClientActivities)
                        .Where(a => a.ClientId == id && a.EndTime >= from && !PlannedActivityDone(a.Id))
                        .OrderBy(a => a.StartTime);
                    return Api.Ok(new { PlannedClientActivities = activities.Select(ClientActivityJson) });
                }
            });

            routes.Session.MapGet("/Clients/{id}/Associations/Services", (HttpContext ctx, string id) =>
            {
                lock (S.Gate)
                {
                    Client client = S.Client(id);
                    if (!ClientEndpoints.Visible(client, ClientEndpoints.Scope(ctx)))
                    {
                        return Api.NotFound("Unknown client " + id);
                    }
                    return Api.Ok(new { Services = client.OrderedServiceIds.Where(s => S.Services.Any(x => x.Id == s)).Select(s => new { Id = s }) });
                }
            });

            routes.Session.MapGet("/SpecifiedTimeCategories", () => { lock (S.Gate) { return Api.Ok(new { S.SpecifiedTimeCategories }); } });
            routes.Session.MapGet("/Services", () => { lock (S.Gate) { return Api.Ok(new { S.Services }); } });
            routes.Session.MapGet("/ServiceCategories", () => { lock (S.Gate) { return Api.Ok(new { S.ServiceCategories }); } });
            routes.Session.MapGet("/Tasks", () => { lock (S.Gate) { return Api.Ok(new { S.Tasks }); } });
            routes.Session.MapGet("/TaskCategories", () => { lock (S.Gate) { return Api.Ok(new { S.TaskCategories }); } });
            routes.Session.MapGet("/NoteTypes", () => { lock (S.Gate) { return Api.Ok(new { S.NoteTypes }); } });

            // ------------------------------------------------------------ workshifts

            routes.Session.MapPut("/WorkShifts/{id}/Start", async (HttpContext ctx, string id) =>
            {
                WorkshiftRequest r = await Api.Body<WorkshiftRequest>(ctx);
                Caller caller = ctx.Caller();
                lock (S.Gate)
                {
                    var failures = new List<string>();
                    DateTime? start = Time(r.StartTime);
                    PlannedWorkshift planned = string.IsNullOrEmpty(r.PlannedWorkShiftId) ? null : S.PlannedWorkshifts.FirstOrDefault(p => p.Id == r.PlannedWorkShiftId);
                    if (start == null) failures.Add("StartTime is missing or not a time");
                    else if (start.Value > DateTime.UtcNow.AddMinutes(5)) failures.Add("StartTime is in the future");
                    if (r.ResourceId != caller.Resource.Id) failures.Add("A workshift is started by the logged-in resource");
                    if (!string.IsNullOrEmpty(r.DeviceId) && r.DeviceId != caller.Device.Id) failures.Add("DeviceId is not the calling phone");
                    if (!S.ResourceInOrganization(caller.Resource, r.OrganizationId)) failures.Add($"The resource has no role in organization {r.OrganizationId}");
                    if (!string.IsNullOrEmpty(r.PlannedWorkShiftId) && (planned == null || planned.ResourceId != caller.Resource.Id)) failures.Add($"Unknown planned workshift {r.PlannedWorkShiftId}");
                    if (failures.Count > 0) return Api.Invalid(failures.ToArray());

                    WorkShift existing = S.WorkShifts.FirstOrDefault(w => SameId(w.Id, id));
                    if (existing != null)
                    {
                        // The same start sent again (a retried report) is accepted; anything else conflicts.
                        return existing.ResourceId == caller.Resource.Id && Same(existing.StartTime, start) && existing.PlannedWorkShiftId == (r.PlannedWorkShiftId ?? string.Empty)
                            ? Api.Ok(existing)
                            : Api.Conflict("Workshift " + id + " was already started with other data");
                    }
                    if (planned != null && S.WorkShifts.Any(w => w.PlannedWorkShiftId == planned.Id))
                    {
                        return Api.Conflict("The planned workshift " + planned.Id + " has already been started");
                    }
                    var workshift = new WorkShift
                    {
                        Id = id,
                        ResourceId = caller.Resource.Id,
                        DeviceId = caller.Device.Id,
                        OrganizationId = r.OrganizationId,
                        PlannedWorkShiftId = r.PlannedWorkShiftId ?? string.Empty,
                        StartTime = start.Value,
                    };
                    S.WorkShifts.Add(workshift);
                    return Api.Ok(workshift);
                }
            });

            routes.Session.MapPut("/WorkShifts/{id}/End", async (HttpContext ctx, string id) =>
            {
                WorkshiftRequest r = await Api.Body<WorkshiftRequest>(ctx);
                lock (S.Gate)
                {
                    WorkShift workshift = OwnWorkshift(ctx, id);
                    if (workshift == null) return Api.NotFound("Unknown workshift " + id);
                    DateTime? end = Time(r.EndTime);
                    if (end == null) return Api.Invalid("EndTime is missing or not a time");
                    if (end.Value < workshift.StartTime) return Api.Invalid("EndTime is before the workshift's start");
                    if (workshift.EndTime != null)
                    {
                        return Same(workshift.EndTime, end) ? Api.Ok(workshift) : Api.Conflict("Workshift " + id + " has already ended");
                    }
                    workshift.EndTime = end.Value;
                    return Api.Ok(workshift);
                }
            });

            routes.Session.MapPut("/WorkShifts/{id}/Sign", async (HttpContext ctx, string id) =>
            {
                WorkshiftRequest r = await Api.Body<WorkshiftRequest>(ctx);
                lock (S.Gate)
                {
                    WorkShift workshift = OwnWorkshift(ctx, id);
                    if (workshift == null) return Api.NotFound("Unknown workshift " + id);
                    DateTime? signedAt = Time(r.SignedAt);
                    var failures = new List<string>();
                    if (signedAt == null) failures.Add("SignedAt is missing or not a time");
                    if (S.Resource(r.SignedById) == null) failures.Add($"Unknown signer {r.SignedById}");
                    if (failures.Count > 0) return Api.Invalid(failures.ToArray());
                    if (workshift.EndTime == null)
                    {
                        // A Sign of an open workshift ends it at the signing time.
                        if (signedAt.Value < workshift.StartTime) return Api.Invalid("SignedAt is before the workshift's start");
                        workshift.EndTime = signedAt.Value;
                    }
                    if (workshift.SignedAt != null)
                    {
                        return workshift.SignedById == r.SignedById ? Api.Ok(workshift) : Api.Conflict("Workshift " + id + " is already signed");
                    }
                    workshift.SignedAt = signedAt.Value;
                    workshift.SignedById = r.SignedById;
                    return Api.Ok(workshift);
                }
            });

            routes.Session.MapDelete("/WorkShifts/{id}", async (HttpContext ctx, string id) =>
            {
                WorkshiftRequest r = await Api.Body<WorkshiftRequest>(ctx);
                lock (S.Gate)
                {
                    WorkShift workshift = OwnWorkshift(ctx, id);
                    if (workshift == null) return Api.NotFound("Unknown workshift " + id);
                    if (!string.IsNullOrEmpty(r.WorkshiftId) && !SameId(r.WorkshiftId, id)) return Api.Invalid("WorkshiftId differs from the workshift in the path");
                    if (workshift.SignedAt != null) return Api.Conflict("Workshift " + id + " is signed and cannot be removed");
                    S.WorkShifts.Remove(workshift);
                    return Api.Ok(new { Deleted = workshift.Id });
                }
            });

            // ------------------------------------------------------------ client activities

            routes.Session.MapPut("/WorkShifts/{w}/ClientActivities/{a}/Start", async (HttpContext ctx, string w, string a) =>
            {
                ActivityRequest r = await Api.Body<ActivityRequest>(ctx);
                lock (S.Gate)
                {
                    WorkShift workshift = OwnWorkshift(ctx, w);
                    if (workshift == null) return Api.NotFound("Unknown workshift " + w);
                    var failures = new List<string>();
                    Client client = S.Client(r.ClientId);
                    DateTime? start = CheckStart(failures, r, workshift);
                    if (client == null) failures.Add($"Unknown client {r.ClientId}");
                    if (!string.IsNullOrEmpty(r.PlannedActivityId) && !S.PlannedWorkshifts.SelectMany(p => p.PlannedClientActivities).Any(p => p.Id == r.PlannedActivityId))
                        failures.Add($"Unknown planned activity {r.PlannedActivityId}");
                    CheckReceipt(failures, r, client);
                    if (failures.Count > 0) return Api.Invalid(failures.ToArray());
                    if (workshift.EndTime != null) return Api.Conflict("Workshift " + w + " has ended");
                    PerformedClientActivity existing = ActivityById(workshift.ClientActivities, a);
                    if (existing != null)
                    {
                        return existing.ClientId == r.ClientId && Same(existing.StartTime, start) ? Api.Ok(existing) : Api.Conflict("Client activity " + a + " was already started with other data");
                    }
                    var activity = new PerformedClientActivity
                    {
                        Id = a,
                        ClientId = client.Id,
                        OrganizationId = string.IsNullOrEmpty(r.OrganizationId) ? workshift.OrganizationId : r.OrganizationId,
                        PlannedActivityId = r.PlannedActivityId ?? string.Empty,
                        StartTime = start.Value,
                        StartReceipt = ReceiptOf(r),
                    };
                    workshift.ClientActivities.Add(activity);
                    return Api.Ok(activity);
                }
            });

            routes.Session.MapPut("/WorkShifts/{w}/ClientActivities/{a}/End", async (HttpContext ctx, string w, string a) =>
            {
                ActivityRequest r = await Api.Body<ActivityRequest>(ctx);
                lock (S.Gate)
                {
                    PerformedClientActivity activity = ActivityById(OwnWorkshift(ctx, w)?.ClientActivities, a);
                    if (activity == null) return Api.NotFound($"Unknown client activity {a} in workshift {w}");
                    var failures = new List<string>();
                    DateTime? end = CheckEnd(failures, r, activity.StartTime);
                    CheckReceipt(failures, r, S.Client(activity.ClientId));
                    CheckDetails(failures, r);
                    if (failures.Count > 0) return Api.Invalid(failures.ToArray());
                    if (activity.EndTime != null)
                    {
                        return Same(activity.EndTime, end) ? Api.Ok(activity) : Api.Conflict("Client activity " + a + " has already ended");
                    }
                    activity.EndTime = end.Value;
                    activity.EndReceipt = ReceiptOf(r);
                    SetDetails(activity, r);
                    return Api.Ok(activity);
                }
            });

            routes.Session.MapPut("/WorkShifts/{w}/ClientActivities/{a}/Edit", async (HttpContext ctx, string w, string a) =>
            {
                ActivityRequest r = await Api.Body<ActivityRequest>(ctx);
                lock (S.Gate)
                {
                    WorkShift workshift = OwnWorkshift(ctx, w);
                    PerformedClientActivity activity = ActivityById(workshift?.ClientActivities, a);
                    if (activity == null) return Api.NotFound($"Unknown client activity {a} in workshift {w}");
                    var failures = new List<string>();
                    CheckTimes(failures, r, out DateTime? start, out DateTime? end);
                    CheckDetails(failures, r);
                    if (failures.Count > 0) return Api.Invalid(failures.ToArray());
                    if (activity.EndTime == null) return Api.Conflict("Client activity " + a + " has not ended");
                    if (workshift.SignedAt != null) return Api.Conflict("Workshift " + w + " is signed");
                    activity.StartTime = start.Value;
                    activity.EndTime = end.Value;
                    activity.EditedAt = Time(r.EditedAt) ?? DateTime.UtcNow;
                    SetDetails(activity, r);
                    return Api.Ok(activity);
                }
            });

            routes.Session.MapDelete("/WorkShifts/{w}/ClientActivities/{a}", (HttpContext ctx, string w, string a) =>
                DeleteActivity(ctx, w, a, "client", workshift => workshift.ClientActivities));

            // ------------------------------------------------------------ resource activities

            routes.Session.MapPut("/WorkShifts/{w}/ResourceActivities/{a}/Start", async (HttpContext ctx, string w, string a) =>
            {
                ActivityRequest r = await Api.Body<ActivityRequest>(ctx);
                lock (S.Gate)
                {
                    WorkShift workshift = OwnWorkshift(ctx, w);
                    if (workshift == null) return Api.NotFound("Unknown workshift " + w);
                    var failures = new List<string>();
                    DateTime? start = CheckStart(failures, r, workshift);
                    if (!string.IsNullOrEmpty(r.PlannedActivityId) && !S.PlannedWorkshifts.SelectMany(p => p.PlannedResourceActivities).Any(p => p.Id == r.PlannedActivityId))
                        failures.Add($"Unknown planned resource activity {r.PlannedActivityId}");
                    if (failures.Count > 0) return Api.Invalid(failures.ToArray());
                    if (workshift.EndTime != null) return Api.Conflict("Workshift " + w + " has ended");
                    PerformedResourceActivity existing = ActivityById(workshift.ResourceActivities, a);
                    if (existing != null)
                    {
                        return Same(existing.StartTime, start) ? Api.Ok(existing) : Api.Conflict("Resource activity " + a + " was already started with other data");
                    }
                    var activity = new PerformedResourceActivity
                    {
                        Id = a,
                        OrganizationId = string.IsNullOrEmpty(r.OrganizationId) ? workshift.OrganizationId : r.OrganizationId,
                        PlannedActivityId = r.PlannedActivityId ?? string.Empty,
                        StartTime = start.Value,
                    };
                    workshift.ResourceActivities.Add(activity);
                    return Api.Ok(activity);
                }
            });

            routes.Session.MapPut("/WorkShifts/{w}/ResourceActivities/{a}/End", async (HttpContext ctx, string w, string a) =>
            {
                ActivityRequest r = await Api.Body<ActivityRequest>(ctx);
                lock (S.Gate)
                {
                    PerformedResourceActivity activity = ActivityById(OwnWorkshift(ctx, w)?.ResourceActivities, a);
                    if (activity == null) return Api.NotFound($"Unknown resource activity {a} in workshift {w}");
                    var failures = new List<string>();
                    DateTime? end = CheckEnd(failures, r, activity.StartTime);
                    string taskId = CheckTask(failures, r);
                    if (failures.Count > 0) return Api.Invalid(failures.ToArray());
                    if (activity.EndTime != null)
                    {
                        return Same(activity.EndTime, end) ? Api.Ok(activity) : Api.Conflict("Resource activity " + a + " has already ended");
                    }
                    activity.EndTime = end.Value;
                    activity.TaskId = taskId;
                    return Api.Ok(activity);
                }
            });

            routes.Session.MapPut("/WorkShifts/{w}/ResourceActivities/{a}/Edit", async (HttpContext ctx, string w, string a) =>
            {
                ActivityRequest r = await Api.Body<ActivityRequest>(ctx);
                lock (S.Gate)
                {
                    WorkShift workshift = OwnWorkshift(ctx, w);
                    PerformedResourceActivity activity = ActivityById(workshift?.ResourceActivities, a);
                    if (activity == null) return Api.NotFound($"Unknown resource activity {a} in workshift {w}");
                    var failures = new List<string>();
                    CheckTimes(failures, r, out DateTime? start, out DateTime? end);
                    string taskId = CheckTask(failures, r);
                    if (failures.Count > 0) return Api.Invalid(failures.ToArray());
                    if (activity.EndTime == null) return Api.Conflict("Resource activity " + a + " has not ended");
                    if (workshift.SignedAt != null) return Api.Conflict("Workshift " + w + " is signed");
                    activity.StartTime = start.Value;
                    activity.EndTime = end.Value;
                    activity.TaskId = taskId;
                    activity.EditedAt = Time(r.EditedAt) ?? DateTime.UtcNow;
                    return Api.Ok(activity);
                }
            });

            routes.Session.MapDelete("/WorkShifts/{w}/ResourceActivities/{a}", (HttpContext ctx, string w, string a) =>
                DeleteActivity(ctx, w, a, "resource", workshift => workshift.ResourceActivities));

            // ------------------------------------------------------------ tag reports

            foreach (string tagType in new[] { "NFCTags", "BluetoothTags" })
            {
                foreach (string kind in new[] { "Arrived", "Went" })
                {
                    routes.Session.MapPost($"/{tagType}/{{id}}/Report{kind}", async (HttpContext ctx, string id) =>
                    {
                        TagReportRequest r = await Api.Body<TagReportRequest>(ctx);
                        Caller caller = ctx.Caller();
                        lock (S.Gate)
                        {
                            string tagClient = tagType == "NFCTags"
                                ? S.NfcTags.FirstOrDefault(t => t.Id == id)?.ClientId
                                : S.BluetoothTags.FirstOrDefault(t => t.Id == id)?.ClientId;
                            if (tagClient == null) return Api.NotFound($"Unknown {(tagType == "NFCTags" ? "NFC" : "Bluetooth")} tag {id}");
                            DateTime? at = Time(kind == "Arrived" ? r.ArrivedAt : r.WentAt);
                            var failures = new List<string>();
                            if (at == null) failures.Add($"{kind}At is missing or not a time");
                            if (!string.IsNullOrEmpty(r.ClientId) && r.ClientId != tagClient) failures.Add($"Tag {id} does not belong to client {r.ClientId}");
                            if (r.ResourceId != caller.Resource.Id) failures.Add("The report is made by the logged-in resource");
                            if (failures.Count > 0) return Api.Invalid(failures.ToArray());
                            var report = new TagReport
                            {
                                TagType = tagType == "NFCTags" ? "NFC" : "Bluetooth",
                                TagId = id,
                                Kind = kind,
                                OrganizationId = r.OrganizationId,
                                ResourceId = caller.Resource.Id,
                                DeviceId = caller.Device.Id,
                                ClientId = tagClient,
                                At = at.Value,
                            };
                            S.TagReports.Add(report);
                            return Api.Ok(report);
                        }
                    });
                }
            }
        }
    }
}
