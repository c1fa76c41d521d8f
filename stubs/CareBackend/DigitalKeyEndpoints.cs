// Stands in for the care backend: digital key — locations, locks, keys, key files, lock reports (the lock log) — and the Lighthouse Drive firmware store.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.Json;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Http;

namespace CareBackend
{
    public static class DigitalKeyEndpoints
    {
        class ConnectRequest
        {
            public string ConnectedAt { get; set; } = string.Empty;
            public List<int> ClientIds { get; set; } = new List<int>();
            public int LocationId { get; set; }
        }

        private static BackendState S => Api.State;

        private static bool InScope(Lock l, List<string> scope) => l.Backend.OrganizationIds.Intersect(scope).Any();

        private static object LockJson(Lock l) => l with { Backend = null };

        private static object BatteryJson(Lock l) => new { l.Id, l.BatteryStatus, BatteryCriticalSince = l.BatteryCriticalSinceUtc, l.BatteryCriticalSinceUtc };

        /// <summary>Keys of this phone (or of every phone) for the given locks that have not expired.</summary>
        private static IEnumerable<LockKey> KeysFor(Caller caller, IEnumerable<Lock> locks)
        {
            var lockIds = locks.Select(l => l.Id).ToHashSet();
            DateTime now = DateTime.UtcNow;
            return S.LockKeys.Where(k => lockIds.Contains(k.LockId) && (string.IsNullOrEmpty(k.DeviceId) || k.DeviceId == caller.Device.Id) && k.AccessesExpiresAt > now);
        }

        private static object KeyJson(LockKey k) => k with { DeviceId = null };

        /// <summary>Writes what the calling phone reported about or did with a lock to the lock log.</summary>
        private static void Log(Lock l, string report, Caller caller, JsonElement body) =>
            S.LockLog.Add(new LockLogEntry { LockId = l.Id, Report = report, DeviceId = caller.Device.Id, ResourceId = caller.Resource.Id, ReceivedAt = DateTime.UtcNow, Body = body });

        /// <summary>Checks the report's *At times and changes the lock by what the report says.</summary>
        private static string ApplyReport(Lock l, string report, JsonElement body)
        {
            if (body.ValueKind != JsonValueKind.Object)
            {
                return "The report body must be a JSON object";
            }
            foreach (JsonProperty p in body.EnumerateObject())
            {
                if (p.Name.EndsWith("At") && p.Value.ValueKind == JsonValueKind.String && Times.Parse(p.Value.GetString()) == null)
                {
                    return $"{p.Name} is not a time";
                }
                if (p.Name == "ResourceId" && p.Value.ValueKind == JsonValueKind.String && !string.IsNullOrEmpty(p.Value.GetString()) && S.Resource(p.Value.GetString()) == null)
                {
                    return $"Unknown resource {p.Value.GetString()}";
                }
            }
            bool? Flag(params string[] names)
            {
                foreach (string name in names)
                {
                    if (body.TryGetProperty(name, out JsonElement v) && (v.ValueKind == JsonValueKind.True || v.ValueKind == JsonValueKind.False)) return v.GetBoolean();
                }
                return null;
            }
            int? Number(string name) => body.TryGetProperty(name, out JsonElement v) && v.ValueKind == JsonValueKind.Number ? v.GetInt32() : null;
            string Text(string name) => body.TryGetProperty(name, out JsonElement v) ? (v.ValueKind == JsonValueKind.String ? v.GetString() : v.ToString()) : null;
            SoftwareVersion Version() => Text("Major") == null ? null : new SoftwareVersion { Major = Text("Major"), Minor = Text("Minor") ?? string.Empty, Revision = Text("Revision") ?? string.Empty };

            switch (report)
            {
                case "ReportBatteryStatus":
                    int? status = Number("BatteryStatus");
                    // The phone sends the lock's readings (ValueBefore, ValueAfter), which the lock log keeps; a status, when given, is taken.
                    if (status == null) break;
                    l.BatteryStatus = status.Value;
                    l.BatteryCriticalSinceUtc = status.Value >= 2 ? l.BatteryCriticalSinceUtc ?? DateTime.UtcNow : null;
                    break;
                case "ReportBatteryPowered":
                    l.BatteryPowered = Flag("BatteryPowered", "IsBatteryPowered", "Supported") ?? l.BatteryPowered;
                    break;
                case "ReportBatteryChanged":
                    l.BatteryStatus = 0;
                    l.BatteryCriticalSinceUtc = null;
                    break;
                case "ReportLatchbolt":
                    l.Latchbolt = Flag("Latchbolt") ?? l.Latchbolt;
                    break;
                case "ReportSluggishDoor":
                    l.SluggishDoor = Flag("SluggishDoor") ?? l.SluggishDoor;
                    break;
                case "ReportRequiresLiftedDoorHandleBeforeLocking":
                    l.RequiresLiftedDoorHandleBeforeLocking = Flag("RequiresLiftedDoorHandleBeforeLocking") ?? l.RequiresLiftedDoorHandleBeforeLocking;
                    break;
                case "ReportSoftwareVersion":
                    l.SoftwareVersion = Version() ?? l.SoftwareVersion;
                    break;
                case "ReportBootloaderVersion":
                    l.BootloaderVersion = Version() ?? l.BootloaderVersion;
                    break;
                case "ReportHardwareVersion":
                    l.HardwareVersion = Text("HardwareVersion") ?? l.HardwareVersion;
                    break;
                case "ReportBitByBitFirmwareDistributionSupported":
                    l.BitByBitFirmwareDistributionSupported = Flag("Supported") ?? l.BitByBitFirmwareDistributionSupported;
                    break;
                case "ReportBatteryResistorSupported":
                    l.BatteryResistorSupported = Flag("Supported") ?? l.BatteryResistorSupported;
                    break;
                case "ReportMeasuringEnergyCostSupported":
                    l.MeasuringEnergyCostSupported = Flag("Supported") ?? l.MeasuringEnergyCostSupported;
                    break;
                case "ReportTemperatureValue":
                    l.Backend.LastTemperatureCelsius = Number("ValueCelsius") ?? l.Backend.LastTemperatureCelsius;
                    break;
                case "KeyFile/ReportUpdated":
                case "KeyFile/ReportAlreadyUpdated":
                    int? version = Number("InstalledVersion");
                    if (version == null) return "InstalledVersion is required";
                    l.Backend.InstalledKeyFileVersion = version;
                    break;
                case "UploadSeeds":
                case "UploadData":
                case "UploadCounters":
                case "UploadParameters":
                case "UploadLogFile":
                case "LogFile":
                    string content = Text("Seeds") ?? Text("Data") ?? Text("Counters") ?? Text("Parameters") ?? Text("LogFile");
                    if (string.IsNullOrEmpty(content)) return "The upload is empty";
                    l.Backend.Uploads[report] = content;
                    break;
            }
            return null;
        }

        private static readonly string[] PostReports =
        {
            "ReportUnlocked", "ReportLocked", "ReportArrived", "ReportWent", "ReportPassthruUsed", "ReportOfflinePassthruUsed",
            "ReportCommunicationFailed", "ReportRequiresLiftedDoorHandleBeforeLocking", "ReportSluggishDoor",
            "ReportSoftwareUpdateStarted", "ReportSoftwareUpdateEnded", "ReportSoftwareUpdateAborted", "UploadLogFile", "LogFile",
        };

        private static readonly string[] PutReports =
        {
            "UploadSeeds", "UploadData", "UploadCounters", "UploadParameters", "KeyFile/ReportUpdated", "KeyFile/ReportAlreadyUpdated",
            "ReportBatteryStatus", "ReportBatteryPowered", "ReportBatteryChanged", "ReportLatchbolt", "ReportSoftwareVersion",
            "ReportTemperatureValue", "ReportBitByBitFirmwareDistributionSessionEnded", "ReportBitByBitFirmwareDistributionFirmwareApplied",
            "ReportBitByBitFirmwareDistributionSupported", "ReportBootloaderVersion", "ReportBatteryResistorSupported",
            "ReportMeasuringEnergyCostSupported", "ReportFirmwareTransfer", "ReportHardwareVersion",
        };

        public static void Map(Routes routes)
        {
            routes.Session.MapGet("/Locations", (HttpContext ctx) =>
            {
                lock (S.Gate)
                {
                    List<string> scope = ClientEndpoints.Scope(ctx);
                    return Api.Ok(new { Locations = S.Locations.Where(l => l.OrganizationIds.Intersect(scope).Any()).Select(l => l with { OrganizationIds = null }) });
                }
            });

            // V2 (several external ids) and V1 answer alike here; ?disconnected=true lists the locks a locksmith may install.
            routes.Session.MapGet("/Locks", (HttpContext ctx) =>
            {
                bool disconnected = ctx.Query("disconnected") == "true";
                lock (S.Gate)
                {
                    List<string> scope = ClientEndpoints.Scope(ctx);
                    var locks = disconnected ? S.Locks.Where(l => l.Backend.Disconnected) : S.Locks.Where(l => !l.Backend.Disconnected && InScope(l, scope));
                    return Api.Ok(new { Locks = locks.Select(LockJson) });
                }
            });

            routes.Session.MapGet("/Locks/BatteryStatus", (HttpContext ctx) =>
            {
                if (!int.TryParse(ctx.Query("batteryStatus"), out int status))
                {
                    return Api.Invalid("batteryStatus must be a number");
                }
                lock (S.Gate)
                {
                    List<string> scope = ClientEndpoints.Scope(ctx);
                    // The locks at that status or worse, as the phone compares them with its own.
                    return Api.Ok(new { Locks = S.Locks.Where(l => InScope(l, scope) && l.BatteryStatus >= status).Select(BatteryJson) });
                }
            });

            routes.Session.MapGet("/Locks/{id}", (HttpContext ctx, string id) =>
            {
                lock (S.Gate)
                {
                    Lock l = S.Lock(id);
                    return l == null || !(l.Backend.Disconnected || InScope(l, ClientEndpoints.Scope(ctx))) ? Api.NotFound("Unknown lock " + id) : Api.Ok(new { Locks = new[] { LockJson(l) } });
                }
            });

            routes.Session.MapGet("/Locks/{id}/BatteryStatus", (HttpContext ctx, string id) =>
            {
                lock (S.Gate)
                {
                    Lock l = S.Lock(id);
                    return l == null ? Api.NotFound("Unknown lock " + id) : Api.Ok(BatteryJson(l));
                }
            });

            routes.Session.MapGet("/KeySafes", (HttpContext ctx) =>
            {
                lock (S.Gate)
                {
                    List<string> scope = ClientEndpoints.Scope(ctx);
                    return Api.Ok(new { KeySafes = S.KeySafes.Where(k => k.OrganizationIds.Intersect(scope).Any()).Select(k => k with { OrganizationIds = null }) });
                }
            });

            routes.Session.MapGet("/MedicineCabinets", (HttpContext ctx) =>
            {
                lock (S.Gate)
                {
                    List<string> scope = ClientEndpoints.Scope(ctx);
                    return Api.Ok(new { MedicineCabinets = S.MedicineCabinets.Where(k => k.OrganizationIds.Intersect(scope).Any()).Select(k => k with { OrganizationIds = null }) });
                }
            });

            routes.Session.MapGet("/BluetoothTags", (HttpContext ctx) =>
            {
                lock (S.Gate)
                {
                    List<string> scope = ClientEndpoints.Scope(ctx);
                    return Api.Ok(new { BluetoothTags = S.BluetoothTags.Where(t => t.OrganizationIds.Intersect(scope).Any()).Select(t => t with { OrganizationIds = null }) });
                }
            });

            routes.Session.MapGet("/Locks/Parameters", () => { lock (S.Gate) { return Api.Ok(S.LockParameters); } });

            routes.Session.MapGet("/Locks/Restricted", (HttpContext ctx) =>
            {
                lock (S.Gate)
                {
                    List<string> scope = ClientEndpoints.Scope(ctx);
                    return Api.Ok(new { Organizations = S.RestrictedLocks.Where(r => scope.Contains(r.OrganizationId)) });
                }
            });

            routes.Session.MapGet("/Locks/AccessSchedules", (HttpContext ctx) =>
            {
                lock (S.Gate)
                {
                    List<string> scope = ClientEndpoints.Scope(ctx);
                    return Api.Ok(new { Schedules = S.AccessSchedules.Where(s => s.OrganizationId == null || scope.Contains(s.OrganizationId.Value.ToString())) });
                }
            });

            routes.Session.MapGet("/LockKeys", (HttpContext ctx) =>
            {
                bool disconnected = ctx.Query("disconnectedLocks") == "true";
                Caller caller = ctx.Caller();
                lock (S.Gate)
                {
                    List<string> scope = ClientEndpoints.Scope(ctx);
                    var locks = disconnected ? S.Locks.Where(l => l.Backend.Disconnected) : S.Locks.Where(l => !l.Backend.Disconnected && InScope(l, scope));
                    return Api.Ok(new { LockKeys = KeysFor(caller, locks).Select(KeyJson) });
                }
            });

            routes.Session.MapGet("/LockKeys/New", (HttpContext ctx) =>
            {
                DateTime? since = Times.Parse(ctx.Query("upToDate"));
                if (since == null)
                {
                    return Api.Invalid("upToDate is not a time");
                }
                Caller caller = ctx.Caller();
                lock (S.Gate)
                {
                    List<string> scope = ClientEndpoints.Scope(ctx);
                    var locks = S.Locks.Where(l => !l.Backend.Disconnected && InScope(l, scope));
                    return Api.Ok(new { LockKeys = KeysFor(caller, locks).Where(k => k.AccessesCreatedAt > since.Value).Select(KeyJson) });
                }
            });

            routes.Session.MapGet("/Blacklists", (HttpContext ctx) =>
            {
                lock (S.Gate)
                {
                    List<string> scope = ClientEndpoints.Scope(ctx);
                    var locks = S.Locks.Where(l => InScope(l, scope)).Select(l => l.Id).ToHashSet();
                    return Api.Ok(new { Blacklists = S.Blacklists.Where(b => locks.Contains(b.LockId)) });
                }
            });

            routes.Session.MapGet("/Locks/KeyFiles", (HttpContext ctx) =>
            {
                Caller caller = ctx.Caller();
                if (ctx.Query("deviceId") != caller.Device.Id)
                {
                    return Api.Invalid("deviceId is not the calling phone");
                }
                bool disconnected = ctx.Query("disconnected") == "true";
                lock (S.Gate)
                {
                    List<string> scope = ClientEndpoints.Scope(ctx);
                    var locks = (disconnected ? S.Locks.Where(l => l.Backend.Disconnected) : S.Locks.Where(l => !l.Backend.Disconnected && InScope(l, scope))).Select(l => l.Id).ToHashSet();
                    var entries = S.KeyFiles.Where(k => k.DeviceId == caller.Device.Id && locks.Contains(k.LockId));
                    return Api.Ok(new { Locks = entries.Select(k => new { Id = k.LockId, k.KeyFile, k.Passthru }) });
                }
            });

            routes.Session.MapGet("/Locks/{id}/KeyFile", (HttpContext ctx, string id) =>
            {
                Caller caller = ctx.Caller();
                lock (S.Gate)
                {
                    KeyFileEntry entry = S.Lock(id) == null ? null : S.KeyFiles.FirstOrDefault(k => k.LockId == id && k.DeviceId == caller.Device.Id && k.KeyFile != null);
                    return entry == null ? Api.NotFound("No key file of lock " + id + " for this phone") : Api.Ok(new { entry.KeyFile });
                }
            });

            // An online passthru answers the lock's challenge: HMAC of the challenge and the phone with the lock's secret.
            routes.Session.MapGet("/Locks/{id}/Passthru", (HttpContext ctx, string id) =>
            {
                Caller caller = ctx.Caller();
                string challenge = ctx.Query("challengeCode");
                lock (S.Gate)
                {
                    Lock l = S.Lock(id);
                    if (l == null) return Api.NotFound("Unknown lock " + id);
                    if (ctx.Query("deviceId") != caller.Device.Id) return Api.Invalid("deviceId is not the calling phone");
                    if (string.IsNullOrEmpty(challenge)) return Api.Invalid("challengeCode is required");
                    if (!l.Backend.Disconnected && !InScope(l, ClientEndpoints.Scope(ctx))) return Api.Error(403, "Forbidden", "The resource has no access to lock " + id);
                    if (!KeysFor(caller, new[] { l }).Any() && !l.Backend.Disconnected) return Api.Error(403, "Forbidden", "The phone holds no valid key for lock " + id);
                    string passthru = Secrets.Hmac(l.Backend.PassthruSecret, challenge + ":" + caller.Device.Id);
                    Log(l, "PassthruIssued", caller, JsonSerializer.SerializeToElement(new { ChallengeCode = challenge }));
                    return Api.Ok(new { Passthru = passthru });
                }
            });

            foreach ((string method, string name) in PostReports.Select(r => ("POST", r)).Concat(PutReports.Select(r => ("PUT", r))))
            {
                routes.Session.MapMethods($"/Locks/{{id}}/{name}", new[] { method }, async (HttpContext ctx, string id) =>
                {
                    JsonElement body = await Api.BodyElement(ctx);
                    Caller caller = ctx.Caller();
                    lock (S.Gate)
                    {
                        Lock l = S.Lock(id);
                        if (l == null) return Api.NotFound("Unknown lock " + id);
                        string failure = ApplyReport(l, name, body);
                        if (failure != null) return Api.Invalid(failure);
                        Log(l, name, caller, body);
                        return Api.Ok(new { LockId = l.Id, Report = name });
                    }
                });
            }

            foreach (string name in new[] { "ReportUpdated", "ReportAlreadyUpdated" })
            {
                routes.Session.MapPut($"/Locks/{{id}}/Blacklist/{{blacklistId}}/{name}", async (HttpContext ctx, string id, string blacklistId) =>
                {
                    JsonElement body = await Api.BodyElement(ctx);
                    Caller caller = ctx.Caller();
                    lock (S.Gate)
                    {
                        Lock l = S.Lock(id);
                        Blacklist blacklist = S.Blacklists.FirstOrDefault(b => b.Id == blacklistId && b.LockId == id);
                        if (l == null || blacklist == null) return Api.NotFound($"Unknown blacklist {blacklistId} of lock {id}");
                        string failure = ApplyReport(l, "Blacklist/" + name, body);
                        if (failure != null) return Api.Invalid(failure);
                        l.Backend.InstalledBlacklistVersions[blacklist.Id] = body.TryGetProperty("InstalledVersion", out JsonElement v) && v.ValueKind == JsonValueKind.Number ? v.GetInt32() : blacklist.Version;
                        Log(l, "Blacklist/" + name, caller, body);
                        return Api.Ok(new { LockId = l.Id, BlacklistId = blacklist.Id, Version = l.Backend.InstalledBlacklistVersions[blacklist.Id] });
                    }
                });
            }

            routes.Session.MapPut("/Locks/{id}/ConnectClients", async (HttpContext ctx, string id) =>
            {
                ConnectRequest r = await Api.Body<ConnectRequest>(ctx);
                Caller caller = ctx.Caller();
                lock (S.Gate)
                {
                    Lock l = S.Lock(id);
                    if (l == null) return Api.NotFound("Unknown lock " + id);
                    var failures = new List<string>();
                    List<Client> clients = (r.ClientIds ?? new List<int>()).Select(c => S.Client(c.ToString())).ToList();
                    if (Times.Parse(r.ConnectedAt) == null) failures.Add("ConnectedAt is not a time");
                    if (clients.Count == 0) failures.Add("ClientIds is empty");
                    if (clients.Any(c => c == null)) failures.Add("Unknown client among ClientIds");
                    if (failures.Count > 0) return Api.Invalid(failures.ToArray());
                    var ids = clients.Select(c => c.Id).OrderBy(c => c).ToList();
                    if (!l.Backend.Disconnected && (!string.IsNullOrEmpty(l.LocationId) || !l.ClientIds.OrderBy(c => c).SequenceEqual(ids)))
                    {
                        return Api.Conflict("Lock " + id + " is installed elsewhere; disconnect it first");
                    }
                    l.ClientIds = ids;
                    l.LocationId = string.Empty;
                    l.Backend.Disconnected = false;
                    l.Backend.ConnectedAt = Times.Parse(r.ConnectedAt);
                    l.Backend.OrganizationIds = clients.SelectMany(c => c.OrganizationIds).Distinct().ToList();
                    Log(l, "ConnectClients", caller, JsonSerializer.SerializeToElement(r, Json.Options));
                    return Api.Ok(LockJson(l));
                }
            });

            routes.Session.MapPut("/Locks/{id}/ConnectLocation", async (HttpContext ctx, string id) =>
            {
                ConnectRequest r = await Api.Body<ConnectRequest>(ctx);
                Caller caller = ctx.Caller();
                lock (S.Gate)
                {
                    Lock l = S.Lock(id);
                    if (l == null) return Api.NotFound("Unknown lock " + id);
                    Location location = S.Locations.FirstOrDefault(x => x.Id == r.LocationId.ToString());
                    var failures = new List<string>();
                    if (Times.Parse(r.ConnectedAt) == null) failures.Add("ConnectedAt is not a time");
                    if (location == null) failures.Add($"Unknown location {r.LocationId}");
                    if (failures.Count > 0) return Api.Invalid(failures.ToArray());
                    if (!l.Backend.Disconnected && (l.ClientIds.Count > 0 || (!string.IsNullOrEmpty(l.LocationId) && l.LocationId != location.Id)))
                    {
                        return Api.Conflict("Lock " + id + " is installed elsewhere; disconnect it first");
                    }
                    l.LocationId = location.Id;
                    l.ClientIds = new List<string>();
                    l.Backend.Disconnected = false;
                    l.Backend.ConnectedAt = Times.Parse(r.ConnectedAt);
                    l.Backend.OrganizationIds = location.OrganizationIds.ToList();
                    Log(l, "ConnectLocation", caller, JsonSerializer.SerializeToElement(r, Json.Options));
                    return Api.Ok(LockJson(l));
                }
            });

            routes.Session.MapPut("/Locks/{id}/Disconnect", (HttpContext ctx, string id) =>
            {
                Caller caller = ctx.Caller();
                lock (S.Gate)
                {
                    Lock l = S.Lock(id);
                    if (l == null) return Api.NotFound("Unknown lock " + id);
                    l.ClientIds = new List<string>();
                    l.LocationId = string.Empty;
                    l.Backend.Disconnected = true;
                    l.Backend.ConnectedAt = null;
                    Log(l, "Disconnect", caller, JsonSerializer.SerializeToElement(new { }));
                    return Api.Ok(LockJson(l));
                }
            });

            // ------------------------------------------------------------ Lighthouse Drive (firmware files)

            routes.Root.MapGet("/LighthouseDrive/Files", (HttpContext ctx) =>
            {
                IResult refusal = CheckDrive(ctx);
                if (refusal != null) return refusal;
                string category = ctx.Query("categoryId");
                if (string.IsNullOrEmpty(category)) return Api.Invalid("categoryId is required");
                var labels = ctx.Request.Query["LabelName"].Where(x => !string.IsNullOrEmpty(x)).ToList();
                lock (S.Gate)
                {
                    var files = S.FirmwareFiles.Where(f => string.Equals(f.CategoryId, category, StringComparison.OrdinalIgnoreCase)
                        && (labels.Count == 0 || f.Labels.Intersect(labels, StringComparer.OrdinalIgnoreCase).Any()));
                    return Api.Ok(new { Files = files.Select(f => new { f.Id, f.Name, f.Description }) });
                }
            });

            routes.Root.MapGet("/LighthouseDrive/Files/{id}", (HttpContext ctx, string id) =>
            {
                IResult refusal = CheckDrive(ctx);
                if (refusal != null) return refusal;
                lock (S.Gate)
                {
                    FirmwareFile file = S.FirmwareFiles.FirstOrDefault(f => string.Equals(f.Id, id, StringComparison.OrdinalIgnoreCase));
                    if (file == null) return Api.NotFound("Unknown firmware file " + id);
                    int length = Convert.FromBase64String(file.Content).Length;
                    return Api.Ok(new { File = new { file.Content, file.ContentType, ContentLength = length.ToString() } });
                }
            });
        }

        private static IResult CheckDrive(HttpContext ctx)
        {
            string apiKey = ctx.Request.Headers["apikey"].FirstOrDefault() ?? string.Empty;
            string installation = ctx.Request.Headers["Installation-Id"].FirstOrDefault() ?? string.Empty;
            lock (S.Gate)
            {
                if (!string.IsNullOrEmpty(S.Settings.LighthouseDriveApiKey) && apiKey != S.Settings.LighthouseDriveApiKey)
                {
                    return Api.Unauthorized("Unknown Lighthouse Drive api key");
                }
                if (S.Devices.All(d => string.IsNullOrEmpty(d.InstallationId) || d.InstallationId != installation))
                {
                    return Api.Unauthorized("Unknown Installation-Id");
                }
            }
            return null;
        }
    }
}
