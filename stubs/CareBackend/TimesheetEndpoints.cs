// Stands in for the care backend: personal assistance timesheets (list, items, create, edit, delete, sign by password or BankID).
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Http;

namespace CareBackend
{
    public static class TimesheetEndpoints
    {
        class TimesheetRequest
        {
            public int Year { get; set; }
            public int Month { get; set; }
            public string ResourceId { get; set; } = string.Empty;
            public string ClientId { get; set; } = string.Empty;
            public string SessionId { get; set; } = string.Empty;
            public List<AssistanceTime> AssistanceTimesheetItems { get; set; } = new List<AssistanceTime>();
        }

        private const int Unsigned = 0, Signed = 1, Cosigned = 2, Rejected = 3, Pending = 5, Awaiting = 6;

        private static BackendState S => Api.State;

        private static object BaseJson(Timesheet t) => new
        {
            t.InternalId,
            ClientId = ClientEndpoints.Number(t.ClientId),
            t.Year,
            t.Month,
            t.UnapprovedClientActivities,
        };

        private static object ItemJson(AssistanceTime i) => new { i.Day, i.From, i.To, i.Type };

        private static Timesheet Own(HttpContext ctx, string id) =>
            S.Timesheets.FirstOrDefault(t => string.Equals(t.InternalId, id, StringComparison.OrdinalIgnoreCase) && t.ResourceId == ctx.Caller().Resource.Id);

        private static List<string> CheckItems(int year, int month, List<AssistanceTime> items)
        {
            var failures = new List<string>();
            int days = month >= 1 && month <= 12 && year > 0 ? DateTime.DaysInMonth(year, month) : 31;
            foreach (AssistanceTime item in items ?? new List<AssistanceTime>())
            {
                if (item.Day < 1 || item.Day > days) failures.Add($"Day {item.Day} is not in {year}-{month:00}");
                if (item.To <= item.From) failures.Add($"Day {item.Day}: To must be after From");
                if (item.From < TimeSpan.Zero || item.To > TimeSpan.FromDays(1)) failures.Add($"Day {item.Day}: times must lie within the day");
                if (item.Type != 0 && item.Type != 1) failures.Add($"Day {item.Day}: unknown assistance type {item.Type}");
            }
            return failures;
        }

        /// <summary>The month's assistance the resource gave the client: the ended client visits of its workshifts, and seeded items.</summary>
        private static IEnumerable<AssistanceTime> Worked(string resourceId, string clientId, int year, int month)
        {
            var visits = S.WorkShifts.Where(w => w.ResourceId == resourceId)
                .SelectMany(w => w.ClientActivities)
                .Where(a => a.ClientId == clientId && a.EndTime != null)
                .Select(a => (Start: a.StartTime.ToLocalTime(), End: a.EndTime.Value.ToLocalTime()))
                .Where(v => v.Start.Year == year && v.Start.Month == month)
                .Select(v => new AssistanceTime { Day = v.Start.Day, From = v.Start.TimeOfDay, To = v.End.Date == v.Start.Date ? v.End.TimeOfDay : TimeSpan.FromDays(1), Type = 0 });
            var seeded = S.AssistanceItems.Where(i => i.ResourceId == resourceId && i.ClientId == clientId && i.Year == year && i.Month == month);
            return seeded.Concat(visits).OrderBy(i => i.Day).ThenBy(i => i.From);
        }

        /// <summary>The months the resource gave a client assistance (ended visits, seeded items) that have no timesheet yet, oldest first.</summary>
        private static IEnumerable<object> AwaitingMonths(string resourceId, List<Timesheet> mine)
        {
            var visits = S.WorkShifts.Where(w => w.ResourceId == resourceId)
                .SelectMany(w => w.ClientActivities)
                .Where(a => a.EndTime != null)
                .Select(a => (a.ClientId, a.StartTime.ToLocalTime().Year, a.StartTime.ToLocalTime().Month));
            var seeded = S.AssistanceItems.Where(i => i.ResourceId == resourceId).Select(i => (i.ClientId, Year: i.Year.Value, Month: i.Month.Value));
            return seeded.Concat(visits).Distinct()
                .Where(m => !mine.Any(t => t.ClientId == m.ClientId && t.Year == m.Year && t.Month == m.Month))
                .OrderBy(m => m.Year).ThenBy(m => m.Month)
                .Select(m => new { InternalId = string.Empty, ClientId = ClientEndpoints.Number(m.ClientId), m.Year, m.Month, UnapprovedClientActivities = false });
        }

        /// <summary>Answers a resource's list of its own timesheets (resourceId), oldest month first, grouped as <paramref name="answer"/> says.</summary>
        private static IResult OwnTimesheets(HttpContext ctx, Func<List<Timesheet>, object> answer)
        {
            string resourceId = ctx.Query("resourceId");
            lock (S.Gate)
            {
                if (S.Resource(resourceId) == null) return Api.NotFound("Unknown resource " + resourceId);
                if (resourceId != ctx.Caller().Resource.Id) return Api.Error(403, "Forbidden", "A resource reads only its own timesheets");
                var mine = S.Timesheets.Where(t => t.ResourceId == resourceId).OrderBy(t => t.Year).ThenBy(t => t.Month).ToList();
                return Api.Ok(answer(mine));
            }
        }

        public static void Map(Routes routes)
        {
            routes.Session.MapGet("/AssistanceTimesheets/Todo", (HttpContext ctx) => OwnTimesheets(ctx, mine => new
            {
                Rejected = mine.Where(t => t.Status == Rejected).Select(BaseJson),
                Unsigned = mine.Where(t => t.Status == Unsigned).Select(BaseJson),
                Pending = mine.Where(t => t.Status == Pending).Select(BaseJson),
                Awaiting = mine.Where(t => t.Status == Awaiting).Select(BaseJson).Concat(AwaitingMonths(ctx.Query("resourceId"), mine)),
            }));

            routes.Session.MapGet("/AssistanceTimesheets/Done", (HttpContext ctx) => OwnTimesheets(ctx, mine => new
            {
                Signed = mine.Where(t => t.Status == Signed).Select(BaseJson),
                Cosigned = mine.Where(t => t.Status == Cosigned).Select(BaseJson),
            }));

            routes.Session.MapGet("/AssistanceTimesheets/Items", (HttpContext ctx) =>
            {
                string resourceId = ctx.Query("resourceId");
                string clientId = ctx.Query("clientId");
                if (!int.TryParse(ctx.Query("year"), out int year) || !int.TryParse(ctx.Query("month"), out int month) || month < 1 || month > 12)
                {
                    return Api.Invalid("year and month must be a year and a month (1-12)");
                }
                lock (S.Gate)
                {
                    if (S.Resource(resourceId) == null) return Api.NotFound("Unknown resource " + resourceId);
                    if (S.Client(clientId) == null) return Api.NotFound("Unknown client " + clientId);
                    return Api.Ok(new { AssistanceTimesheetItems = Worked(resourceId, clientId, year, month).Select(ItemJson) });
                }
            });

            routes.Session.MapGet("/AssistanceTimesheets/{id}", (HttpContext ctx, string id) =>
            {
                lock (S.Gate)
                {
                    Timesheet t = Own(ctx, id);
                    if (t == null) return Api.NotFound("Unknown timesheet " + id);
                    return Api.Ok(new
                    {
                        t.InternalId,
                        ClientId = ClientEndpoints.Number(t.ClientId),
                        t.Year,
                        t.Month,
                        t.UnapprovedClientActivities,
                        ResourceId = ClientEndpoints.Number(t.ResourceId),
                        t.Status,
                        AssistanceTimesheetItems = t.AssistanceTimesheetItems.Select(ItemJson),
                    });
                }
            });

            routes.Session.MapPost("/AssistanceTimesheets/{id}/Create", async (HttpContext ctx, string id) =>
            {
                TimesheetRequest r = await Api.Body<TimesheetRequest>(ctx);
                Caller caller = ctx.Caller();
                lock (S.Gate)
                {
                    var failures = new List<string>();
                    if (r.ResourceId != caller.Resource.Id) failures.Add("A timesheet is created by the logged-in resource");
                    if (S.Client(r.ClientId) == null) failures.Add($"Unknown client {r.ClientId}");
                    if (r.Month < 1 || r.Month > 12 || r.Year < 2000) failures.Add("Year and Month must be a month");
                    failures.AddRange(CheckItems(r.Year, r.Month, r.AssistanceTimesheetItems));
                    if (failures.Count > 0) return Api.Invalid(failures.ToArray());
                    if (S.Timesheets.Any(t => string.Equals(t.InternalId, id, StringComparison.OrdinalIgnoreCase))) return Api.Conflict("Timesheet " + id + " already exists");
                    if (S.Timesheets.Any(t => t.ResourceId == r.ResourceId && t.ClientId == r.ClientId && t.Year == r.Year && t.Month == r.Month))
                    {
                        return Api.Invalid($"There is already a timesheet for client {r.ClientId} in {r.Year}-{r.Month:00}");
                    }
                    var timesheet = new Timesheet { InternalId = id, ResourceId = r.ResourceId, ClientId = r.ClientId, Year = r.Year, Month = r.Month, Status = Unsigned, AssistanceTimesheetItems = r.AssistanceTimesheetItems ?? new List<AssistanceTime>() };
                    S.Timesheets.Add(timesheet);
                    return Api.Ok(timesheet);
                }
            });

            routes.Session.MapPut("/AssistanceTimesheets/{id}/Edit", async (HttpContext ctx, string id) =>
            {
                TimesheetRequest r = await Api.Body<TimesheetRequest>(ctx);
                lock (S.Gate)
                {
                    Timesheet t = Own(ctx, id);
                    if (t == null) return Api.NotFound("Unknown timesheet " + id);
                    List<string> failures = CheckItems(t.Year, t.Month, r.AssistanceTimesheetItems);
                    if (failures.Count > 0) return Api.Invalid(failures.ToArray());
                    if (t.Status != Unsigned && t.Status != Rejected) return Api.Invalid("A signed timesheet cannot be changed");
                    t.AssistanceTimesheetItems = r.AssistanceTimesheetItems ?? new List<AssistanceTime>();
                    t.Status = Unsigned;
                    return Api.Ok(t);
                }
            });

            routes.Session.MapDelete("/AssistanceTimesheets/{id}", (HttpContext ctx, string id) =>
            {
                lock (S.Gate)
                {
                    Timesheet t = Own(ctx, id);
                    if (t == null) return Api.NotFound("Unknown timesheet " + id);
                    if (t.Status != Unsigned && t.Status != Rejected) return Api.Conflict("A signed timesheet cannot be removed");
                    S.Timesheets.Remove(t);
                    return Api.Ok(new { Deleted = t.InternalId });
                }
            });

            routes.Session.MapPut("/AssistanceTimesheets/{id}/Sign/Basic", async (HttpContext ctx, string id) =>
            {
                TimesheetRequest r = await Api.Body<TimesheetRequest>(ctx);
                lock (S.Gate)
                {
                    Timesheet t = Own(ctx, id);
                    if (t == null) return Api.NotFound("Unknown timesheet " + id);
                    string failure = CheckSigning(t, r.ResourceId);
                    if (failure != null) return Api.Invalid(failure);
                    if (S.Resource(r.ResourceId).AssistanceSigningMethod != 1) return Api.Invalid("This resource signs timesheets with BankID");
                    t.Status = Signed;
                    t.SignedAt = DateTime.UtcNow;
                    return Api.Ok(t);
                }
            });

            routes.Session.MapPut("/AssistanceTimesheets/{id}/Sign/MobiltBankID/BeginSession", async (HttpContext ctx, string id) =>
            {
                TimesheetRequest r = await Api.Body<TimesheetRequest>(ctx);
                Caller caller = ctx.Caller();
                lock (S.Gate)
                {
                    Timesheet t = Own(ctx, id);
                    if (t == null) return Api.NotFound("Unknown timesheet " + id);
                    string failure = CheckSigning(t, r.ResourceId);
                    if (failure != null) return Api.Invalid(failure);
                    var session = new SignInSession { Id = Guid.NewGuid().ToString(), Kind = "BankID", DeviceId = caller.Device.Id, ResourceId = r.ResourceId, TimesheetId = t.InternalId, CreatedAt = DateTime.UtcNow };
                    S.SignInSessions.Add(session);
                    return Api.Ok(new { SessionId = session.Id, QRCode = BankIdQrCode(session) });
                }
            });

            routes.Session.MapPut("/AssistanceTimesheets/{id}/Sign/MobiltBankID/Status", async (HttpContext ctx, string id) =>
            {
                TimesheetRequest r = await Api.Body<TimesheetRequest>(ctx);
                lock (S.Gate)
                {
                    Timesheet t = Own(ctx, id);
                    if (t == null) return Api.NotFound("Unknown timesheet " + id);
                    SignInSession session = LicenseAndSignIn.Current(r.SessionId, "BankID");
                    if (session == null || session.TimesheetId != t.InternalId || session.ResourceId != r.ResourceId)
                    {
                        return Api.Invalid("Unknown BankID signing " + r.SessionId);
                    }
                    // 0 Pending, 1 Done, 2 Failed
                    int signingStatus = 0;
                    if (session.Status == "Approved" || session.Status == "Used")
                    {
                        if (session.Status == "Approved")
                        {
                            session.Status = "Used";
                            t.Status = Signed;
                            t.SignedAt = DateTime.UtcNow;
                        }
                        signingStatus = 1;
                    }
                    else if (session.Status != "Pending")
                    {
                        signingStatus = 2;
                    }
                    return Api.Ok(new { SigningStatus = signingStatus, QRCode = signingStatus == 0 ? BankIdQrCode(session) : string.Empty });
                }
            });
        }

        private static string CheckSigning(Timesheet t, string resourceId)
        {
            if (resourceId != t.ResourceId) return "The timesheet is signed by its own resource";
            if (t.Status != Unsigned && t.Status != Rejected) return "The timesheet is already signed";
            if (t.AssistanceTimesheetItems.Count == 0) return "An empty timesheet cannot be signed";
            return null;
        }

        /// <summary>The animated BankID QR code as the app shows it: a base64 SVG whose text changes every second.</summary>
        private static string BankIdQrCode(SignInSession session)
        {
            int seconds = (int)(DateTime.UtcNow - session.CreatedAt).TotalSeconds;
            string code = $"bankid.{session.Id}.{seconds}.{Secrets.Hmac(session.Id, seconds.ToString()).Substring(0, 16)}";
            string svg = $"<svg xmlns=\"http://www.w3.org/2000/svg\" width=\"200\" height=\"200\"><rect width=\"200\" height=\"200\" fill=\"white\"/><text x=\"4\" y=\"100\" font-size=\"6\">{code}</text></svg>";
            return Convert.ToBase64String(Encoding.UTF8.GetBytes(svg));
        }
    }
}
