// Stands in for the care backend: heartbeat, device settings and registration, login, logout and sessions.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.Json;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Http;

namespace CareBackend
{
    public static class AuthEndpoints
    {
        class RegistrationRequest
        {
            public string Identifier { get; set; } = string.Empty;
            public int AppType { get; set; }
            public string DeviceName { get; set; } = string.Empty;
            public string PhoneNumber { get; set; } = string.Empty;
            public string BluetoothAddress { get; set; } = string.Empty;
            public string AppVersion { get; set; } = string.Empty;
            public string ExternalId { get; set; } = string.Empty;
            public string OperatingSystemName { get; set; } = string.Empty;
            public string OperatingSystemVersion { get; set; } = string.Empty;
        }

        class VersionReport
        {
            public string DeviceId { get; set; } = string.Empty;
            public string Version { get; set; } = string.Empty;
            public string UpdatedAt { get; set; } = string.Empty;
            public int AppType { get; set; }
            public string OperatingSystemName { get; set; } = string.Empty;
            public string OperatingSystemVersion { get; set; } = string.Empty;
        }

        class NotificationRegistration
        {
            public int DeviceId { get; set; }
            public string RegistrationIdentifier { get; set; } = string.Empty;
            public int Platform { get; set; }
            public string PushChannel { get; set; } = string.Empty;
        }

        class AccessLog
        {
            public string DeviceId { get; set; } = string.Empty;
            public string OrganizationId { get; set; } = string.Empty;
            public string ResourceId { get; set; } = string.Empty;
            public string ClientId { get; set; } = string.Empty;
            public string AccessedAt { get; set; } = string.Empty;
            public string Path { get; set; } = string.Empty;
        }

        class AccessLogReport
        {
            public List<AccessLog> Logs { get; set; } = new List<AccessLog>();
        }

        class LoginRequest
        {
            public string LoginName { get; set; } = string.Empty;
            public string Password { get; set; } = string.Empty;
            public string YubicoOTP { get; set; } = string.Empty;
            public string SessionId { get; set; } = string.Empty;
            public string SamlToken { get; set; } = string.Empty;
            public string CallbackUrl { get; set; } = string.Empty;
        }

        class OfflineReport
        {
            public string ResourceId { get; set; } = string.Empty;
            public string LoggedInAt { get; set; } = string.Empty;
            public string LoggedOutAt { get; set; } = string.Empty;
        }

        class ChangePassword
        {
            public string NewPassword { get; set; } = string.Empty;
            public string ConfirmedNewPassword { get; set; } = string.Empty;
        }

        private static readonly Regex Modhex = new Regex("^[cbdefghijklnrtuv]{32,64}$");

        public static void Map(Routes routes)
        {
            BackendState S() => Api.State;

            routes.Root.MapGet("/Heartbeat", () =>
            {
                BackendSettings settings = S().Settings;
                return Api.Ok(new { Status = "OK", ServerName = settings.ServerName, ServerVersion = settings.ServerVersion, ServerTime = DateTime.UtcNow });
            });

            routes.Open.MapGet("/App/UnregisteredSettings", (HttpContext ctx) =>
            {
                string identifier = ctx.Query("identifier");
                if (string.IsNullOrWhiteSpace(identifier))
                {
                    return Api.Invalid("identifier is required");
                }
                lock (S().Gate)
                {
                    Device known = S().Devices.FirstOrDefault(d => string.Equals(d.Identifier, identifier, StringComparison.OrdinalIgnoreCase));
                    S().Record(known?.Id ?? string.Empty, "UnregisteredSettings", new { Identifier = identifier });
                    return Api.Ok(new
                    {
                        Settings = new
                        {
                            UsedLockProtocols = S().Settings.UsedLockProtocols,
                            MobilePhone = known == null || string.IsNullOrEmpty(known.BluetoothAddress) ? null : new { BluetoothAddress = known.BluetoothAddress },
                        }
                    });
                }
            });

            // Registering a phone activates a licence; the licence server refuses every activation, so this does too.
            routes.Open.MapPut("/App/Register", async (HttpContext ctx) =>
            {
                RegistrationRequest request = await Api.Body<RegistrationRequest>(ctx);
                lock (S().Gate)
                {
                    S().Record(string.Empty, "RegistrationRefused", request);
                }
                return Api.Error(403, "LicenseNotActivated", "The licence server did not activate a licence for this phone, so it cannot be registered.");
            });

            routes.Device.MapGet("/App/Settings", (HttpContext ctx) =>
            {
                Caller caller = ctx.Caller();
                string deviceId = ctx.Query("deviceId");
                if (deviceId != caller.Device.Id)
                {
                    return Api.Unauthorized("The App-Token does not belong to device " + deviceId);
                }
                string root = ctx.Root();
                lock (S().Gate)
                {
                    var settings = new Dictionary<string, object>();
                    foreach (var pair in S().Settings.AppSettings.Concat(caller.Device.AppSettings))
                    {
                        settings[pair.Key] = pair.Value.ValueKind == JsonValueKind.String ? pair.Value.GetString().Replace("{root}", root) : pair.Value;
                    }
                    return Api.Ok(new { Settings = settings });
                }
            });

            // The Lighthouse log server: holds each log entry a registered device posts.
            routes.Root.MapPost("/Lighthouse/Log", async (HttpContext ctx) =>
            {
                JsonElement entry = await Api.BodyElement(ctx);
                string identifier = entry.TryGetProperty("DeviceIdentifier", out JsonElement id) && id.ValueKind == JsonValueKind.String ? id.GetString() : string.Empty;
                lock (S().Gate)
                {
                    Device device = S().Devices.FirstOrDefault(d => d.Identifier == identifier);
                    if (device == null)
                    {
                        return Api.Invalid("DeviceIdentifier names no registered device");
                    }
                    S().Record(device.Id, "Log", entry);
                    return Api.Ok(new { Received = true });
                }
            });

            routes.Device.MapPut("/App/ReportUpdated", async (HttpContext ctx) => { return await ReportVersion(ctx, ctx.Caller().Device.Id); });
            routes.Device.MapPut("/MobilePhones/{id}/Version", async (HttpContext ctx, string id) => { return await ReportVersion(ctx, id); });

            routes.Session.MapPut("/App/NotificationHub/Register", async (HttpContext ctx) =>
            {
                NotificationRegistration request = await Api.Body<NotificationRegistration>(ctx);
                Caller caller = ctx.Caller();
                if (request.DeviceId.ToString() != caller.Device.Id)
                {
                    return Api.Invalid($"DeviceId {request.DeviceId} is not the calling device");
                }
                if (string.IsNullOrWhiteSpace(request.PushChannel))
                {
                    return Api.Invalid("PushChannel is required");
                }
                lock (S().Gate)
                {
                    caller.Device.PushChannel = request.PushChannel;
                    caller.Device.PushPlatform = request.Platform;
                    caller.Device.RegistrationIdentifier = request.RegistrationIdentifier;
                    return Api.Ok(new { DeviceId = caller.Device.Id, request.PushChannel, request.Platform });
                }
            });

            routes.Device.MapPost("/App/AccessLog/Report", async (HttpContext ctx) =>
            {
                AccessLogReport report = await Api.Body<AccessLogReport>(ctx);
                Caller caller = ctx.Caller();
                lock (S().Gate)
                {
                    var failures = new List<string>();
                    foreach (AccessLog entry in report.Logs)
                    {
                        if (S().Client(entry.ClientId) == null) failures.Add($"Unknown client {entry.ClientId}");
                        if (S().Resource(entry.ResourceId) == null) failures.Add($"Unknown resource {entry.ResourceId}");
                        if (Times.Parse(entry.AccessedAt) == null) failures.Add("AccessedAt is not a time");
                    }
                    if (report.Logs.Count == 0) failures.Add("Logs is empty");
                    if (failures.Count > 0) return Api.Invalid(failures.ToArray());
                    foreach (AccessLog entry in report.Logs)
                    {
                        S().Record(caller.Device.Id, "ClientInformationViewed", entry);
                    }
                    return Api.Ok(new { Received = report.Logs.Count });
                }
            });

            routes.Device.MapPost("/Login", async (HttpContext ctx) =>
            {
                LoginRequest request = await Api.Body<LoginRequest>(ctx);
                Caller caller = ctx.Caller();
                lock (S().Gate)
                {
                    Resource resource = CheckPassword(caller.Device, request.LoginName, request.Password);
                    if (resource == null)
                    {
                        return Refused("Wrong login name or password");
                    }
                    return Api.Ok(StartSession(caller.Device, resource, "Basic", false));
                }
            });

            routes.Device.MapPost("/Login/YubiKey", async (HttpContext ctx) =>
            {
                LoginRequest request = await Api.Body<LoginRequest>(ctx);
                Caller caller = ctx.Caller();
                lock (S().Gate)
                {
                    Resource resource = CheckPassword(caller.Device, request.LoginName, request.Password);
                    // Unlike Yubico's validation service, which decrypts each OTP with the key's
                    // secret and checks its counters, this stub does no cryptographic check. After
                    // trimming and lower-casing, it accepts any 32 to 64 character modhex string
                    // that starts with the resource's YubiKeyId and is not yet in UsedYubicoOtps,
                    // as long as the login name and password also match. So any suffix passes
                    // once.
                    string otp = (request.YubicoOTP ?? string.Empty).Trim().ToLowerInvariant();
                    // The YubiKey validation stand-in: a modhex OTP whose first 12 characters are the key's
                    // public id, accepted once.
                    if (resource == null || string.IsNullOrEmpty(resource.YubiKeyId) || !Modhex.IsMatch(otp)
                        || !otp.StartsWith(resource.YubiKeyId.ToLowerInvariant()) || S().UsedYubicoOtps.Contains(otp))
                    {
                        return Refused("Wrong login name, password or YubiKey one-time password");
                    }
                    S().UsedYubicoOtps.Add(otp);
                    return Api.Ok(StartSession(caller.Device, resource, "YubiKey", false));
                }
            });

            foreach (string kind in new[] { "Siths", "SoftSiths" })
            {
                routes.Device.MapPost($"/Login/{kind}/BeginSession", async (HttpContext ctx) =>
                {
                    LoginRequest request = await Api.Body<LoginRequest>(ctx);
                    if (string.IsNullOrWhiteSpace(request.CallbackUrl))
                    {
                        return Api.Invalid("CallbackUrl is required");
                    }
                    lock (S().Gate)
                    {
                        var session = new SignInSession { Id = Guid.NewGuid().ToString("N"), Kind = kind, DeviceId = ctx.Caller().Device.Id, CallbackUrl = request.CallbackUrl, CreatedAt = DateTime.UtcNow };
                        S().SignInSessions.Add(session);
                        return Api.Ok(new { SessionId = session.Id, RedirectUrl = $"{ctx.Root()}/SignIn/Siths/{session.Id}" });
                    }
                });

                routes.Device.MapPost($"/Login/{kind}", async (HttpContext ctx) =>
                {
                    LoginRequest request = await Api.Body<LoginRequest>(ctx);
                    Caller caller = ctx.Caller();
                    lock (S().Gate)
                    {
                        SignInSession session = LicenseAndSignIn.Current(request.SessionId, kind);
                        if (session == null || session.DeviceId != caller.Device.Id)
                        {
                            return Refused("Unknown SITHS session");
                        }
                        if (session.Status != "Approved")
                        {
                            return Refused($"The SITHS session is {session.Status.ToLowerInvariant()}");
                        }
                        Resource resource = S().Resource(session.ResourceId);
                        if (resource == null || !InDeviceOrganizations(caller.Device, resource))
                        {
                            return Refused("The card holder is not a resource of this phone's organizations");
                        }
                        session.Status = "Used";
                        // The card app's re-login of the signed-in user (the app keeps its session) renews the session the phone holds.
                        return Api.Ok(StartSession(caller.Device, resource, kind, true, ctx.Request.Headers["Session-Token"].FirstOrDefault()));
                    }
                });
            }

            routes.Device.MapPost("/Login/Saml", async (HttpContext ctx) =>
            {
                LoginRequest request = await Api.Body<LoginRequest>(ctx);
                Caller caller = ctx.Caller();
                lock (S().Gate)
                {
                    SignInSession assertion = LicenseAndSignIn.Current(request.SamlToken, "Saml");
                    if (assertion == null || assertion.Status != "Approved")
                    {
                        return Refused("Unknown, used or expired SAML token");
                    }
                    Resource resource = S().Resource(assertion.ResourceId);
                    if (resource == null || !InDeviceOrganizations(caller.Device, resource))
                    {
                        return Refused("The SAML subject is not a resource of this phone's organizations");
                    }
                    assertion.Status = "Used";
                    return Api.Ok(StartSession(caller.Device, resource, "Saml", true));
                }
            });

            routes.Device.MapPost("/Login/ReportLoggedInOffline", async (HttpContext ctx) => { return await OfflineLogReport(ctx, true); });
            routes.Device.MapPost("/Logout/ReportLoggedOutOffline", async (HttpContext ctx) => { return await OfflineLogReport(ctx, false); });

            routes.Session.MapPost("/Logout", (HttpContext ctx) =>
            {
                lock (S().Gate)
                {
                    ctx.Caller().Session.EndedAt = DateTime.UtcNow;
                    return Api.Ok(new { LoggedOut = ctx.Caller().Resource.Id });
                }
            });

            routes.Session.MapPost("/Resources/{resourceId}/ChangePassword", async (HttpContext ctx, string resourceId) =>
            {
                ChangePassword request = await Api.Body<ChangePassword>(ctx);
                Caller caller = ctx.Caller();
                lock (S().Gate)
                {
                    Resource resource = S().Resource(resourceId);
                    if (resource == null)
                    {
                        return Api.NotFound("Unknown resource " + resourceId);
                    }
                    if (resource.Id != caller.Resource.Id)
                    {
                        return Api.Invalid("A resource can only change its own password");
                    }
                    if (request.NewPassword != request.ConfirmedNewPassword)
                    {
                        return Api.Invalid("The new password and its confirmation differ");
                    }
                    if ((request.NewPassword ?? string.Empty).Length < 6)
                    {
                        return Api.Invalid("The new password must be at least 6 characters");
                    }
                    if (resource.Password.Value == Secrets.HashPassword(request.NewPassword, resource.Password.Salt))
                    {
                        return Api.Invalid("The new password must differ from the current one");
                    }
                    string salt = Secrets.NewSalt();
                    resource.Password = new PasswordHash { Mode = resource.Password.Mode, Salt = salt, Value = Secrets.HashPassword(request.NewPassword, salt) };
                    resource.MustChangePassword = false;
                    return Api.Ok(new { ResourceId = resource.Id, Changed = true });
                }
            });
        }

        private static async Task<IResult> ReportVersion(HttpContext ctx, string deviceId)
        {
            VersionReport report = await Api.Body<VersionReport>(ctx);
            Caller caller = ctx.Caller();
            lock (Api.State.Gate)
            {
                if (Api.State.Devices.All(d => d.Id != deviceId))
                {
                    return Api.NotFound("Unknown device " + deviceId);
                }
                if (deviceId != caller.Device.Id || (!string.IsNullOrEmpty(report.DeviceId) && report.DeviceId != caller.Device.Id))
                {
                    return Api.Invalid("A phone can only report its own version");
                }
                if (string.IsNullOrWhiteSpace(report.Version))
                {
                    return Api.Invalid("Version is required");
                }
                caller.Device.AppVersion = report.Version;
                caller.Device.AppType = report.AppType;
                caller.Device.OperatingSystemName = report.OperatingSystemName;
                caller.Device.OperatingSystemVersion = report.OperatingSystemVersion;
                caller.Device.VersionUpdatedAt = Times.Parse(report.UpdatedAt) ?? DateTime.UtcNow;
                return Api.Ok(new { DeviceId = caller.Device.Id, caller.Device.AppVersion });
            }
        }

        private static async Task<IResult> OfflineLogReport(HttpContext ctx, bool loggedIn)
        {
            OfflineReport report = await Api.Body<OfflineReport>(ctx);
            Caller caller = ctx.Caller();
            lock (Api.State.Gate)
            {
                Resource resource = Api.State.Resource(report.ResourceId);
                DateTime? at = Times.Parse(loggedIn ? report.LoggedInAt : report.LoggedOutAt);
                if (resource == null)
                {
                    return Api.Invalid("Unknown resource " + report.ResourceId);
                }
                if (at == null)
                {
                    return Api.Invalid((loggedIn ? "LoggedInAt" : "LoggedOutAt") + " is not a time");
                }
                Api.State.Record(caller.Device.Id, loggedIn ? "ResourceLoggedInOffline" : "ResourceLoggedOutOffline", new { ResourceId = resource.Id, At = at.Value });
                return Api.Ok(new { ResourceId = resource.Id, At = at.Value });
            }
        }

        /// <summary>
        /// A refused sign-in. 403, not 401: the app reads 401 as a dead session (and throws), while a login
        /// the server turns down must come back as "no login response" so the app says the credentials are wrong.
        /// </summary>
        private static IResult Refused(string message) => Api.Error(403, "LoginRefused", message);

        private static bool InDeviceOrganizations(Device device, Resource resource) =>
            resource.OrganizationRoles.Any(r => device.OrganizationIds.Contains(r.OrganizationId));

        /// <summary>The resource of this phone's organizations with that login name and password, or null.</summary>
        private static Resource CheckPassword(Device device, string loginName, string password)
        {
            Resource resource = Api.State.Resources.FirstOrDefault(r => string.Equals(r.LoginName, loginName?.Trim(), StringComparison.OrdinalIgnoreCase));
            if (resource == null || !InDeviceOrganizations(device, resource))
            {
                return null;
            }
            return resource.Password.Value == Secrets.HashPassword(password, resource.Password.Salt) ? resource : null;
        }

        /// <summary>Opens a session of the resource on the phone and answers like JsonLoginResponse (plus ResourceId for the sign-in services).</summary>
        /// <remarks>A live session of the same resource on the phone, named by <paramref name="heldToken"/>, is kept and renewed instead.</remarks>
        private static object StartSession(Device device, Resource resource, string method, bool withResourceId, string heldToken = null)
        {
            DateTime now = DateTime.UtcNow;
            Session session = Api.State.ActiveSession(heldToken ?? string.Empty, now);
            if (session != null && session.DeviceId == device.Id && session.ResourceId == resource.Id)
            {
                session.ExpiresAt = now.AddMinutes(Api.State.Settings.SessionLifetimeMinutes);
            }
            else
            {
                session = new Session
                {
                    Token = Secrets.NewToken(),
                    ResourceId = resource.Id,
                    DeviceId = device.Id,
                    Method = method,
                    CreatedAt = now,
                    ExpiresAt = now.AddMinutes(Api.State.Settings.SessionLifetimeMinutes),
                };
                // A phone holds one session at a time: a new login ends the one before.
                foreach (Session old in Api.State.Sessions.Where(s => s.DeviceId == device.Id && s.EndedAt == null))
                {
                    old.EndedAt = now;
                }
                Api.State.Sessions.Add(session);
            }
            var answer = new Dictionary<string, object>
            {
                ["Session-Token"] = session.Token,
                ["MustChangePassword"] = resource.MustChangePassword,
                ["DataEncryptionKey"] = device.DataEncryptionKey,
            };
            if (withResourceId)
            {
                answer["ResourceId"] = resource.Id;
            }
            return answer;
        }
    }
}
