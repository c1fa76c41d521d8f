// Stands in for the care backend (and, under /License, the licence server): an ASP.NET Core minimal API on 127.0.0.1.
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Security.Cryptography;
using System.Text;
using System.Text.Json;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Hosting;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Routing;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.Logging;

namespace CareBackend
{
    public static class Program
    {
        public const string DefaultUrl = "http://127.0.0.1:5080";

        public static void Main(string[] args)
        {
            WebApplicationBuilder builder = WebApplication.CreateBuilder(args);
            // --urls or ASPNETCORE_URLS choose the address; CAREBACKEND_URL or the default otherwise.
            if (string.IsNullOrEmpty(builder.Configuration["urls"]))
            {
                builder.WebHost.UseUrls(Environment.GetEnvironmentVariable("CAREBACKEND_URL") ?? DefaultUrl);
            }
            builder.Logging.ClearProviders();
            builder.Logging.AddSimpleConsole(o => o.SingleLine = true);
            builder.Logging.SetMinimumLevel(LogLevel.Warning);
            builder.Logging.AddFilter("Microsoft.Hosting.Lifetime", LogLevel.Information);
            builder.Logging.AddFilter("CareBackend", LogLevel.Information);

            string seedPath = builder.Configuration["seed"] ?? Environment.GetEnvironmentVariable("CAREBACKEND_SEED") ?? Path.Combine(AppContext.BaseDirectory, "seed.json");
            Api.SeedPath = seedPath;
            Api.State = BackendState.Load(seedPath);

            WebApplication app = builder.Build();
            ILogger log = app.Services.GetService(typeof(ILoggerFactory)) is ILoggerFactory factory ? factory.CreateLogger("CareBackend") : null;

            app.Use(async (context, next) =>
            {
                // The app puts the backend behind "<root>/AssistedLiving/<version>" (V1, V2 for GetLocks, or an
                // empty segment); every version is answered alike and the rest of the path is routed.
                context.Items[Api.OriginalUrlKey] = $"{context.Request.Scheme}://{context.Request.Host}{context.Request.PathBase}{context.Request.Path}{context.Request.QueryString}";
                string path = context.Request.Path.Value ?? string.Empty;
                const string prefix = "/AssistedLiving/";
                if (path.StartsWith(prefix, StringComparison.OrdinalIgnoreCase))
                {
                    string rest = path.Substring(prefix.Length);
                    int slash = rest.IndexOf('/');
                    string version = slash < 0 ? rest : rest.Substring(0, slash);
                    context.Items[Api.VersionKey] = version;
                    context.Request.Path = slash < 0 ? "/" : rest.Substring(slash);
                }
                context.Request.EnableBuffering();
                try
                {
                    await next();
                }
                catch (BodyException e)
                {
                    if (!context.Response.HasStarted)
                    {
                        await Api.Invalid(e.Message).ExecuteAsync(context);
                    }
                }
                log?.LogInformation("{Method} {Url} -> {Status}", context.Request.Method, context.Items[Api.OriginalUrlKey], context.Response.StatusCode);
            });
            app.UseRouting();

            var care = app.MapGroup(string.Empty).AddEndpointFilter(async (invocation, next) =>
                invocation.HttpContext.Items.ContainsKey(Api.VersionKey) ? await next(invocation) : Results.NotFound());
            var routes = new Routes
            {
                Root = app,
                Open = care.MapGroup(string.Empty).AddEndpointFilter(Api.Require(Access.ApiKey)),
                Device = care.MapGroup(string.Empty).AddEndpointFilter(Api.Require(Access.Device)),
                Session = care.MapGroup(string.Empty).AddEndpointFilter(Api.Require(Access.Session)),
            };

            AuthEndpoints.Map(routes);
            ClientEndpoints.Map(routes);
            WorkshiftEndpoints.Map(routes);
            MessageEndpoints.Map(routes);
            DigitalKeyEndpoints.Map(routes);
            TimesheetEndpoints.Map(routes);
            LicenseAndSignIn.Map(routes);

            // For tests and the host: read the whole state, or start again from the seed.
            app.MapGet("/Admin/State", () => { lock (Api.State.Gate) { return Results.Text(JsonSerializer.Serialize(Api.State, Json.Options), "application/json"); } });
            app.MapPost("/Admin/Reset", () => { Api.State = BackendState.Load(Api.SeedPath); return Results.Ok(); });
            // Lets a test end the sessions (all, or one phone's) as if they had expired.
            app.MapPost("/Admin/ExpireSessions", (HttpContext ctx) =>
            {
                string deviceId = ctx.Query("deviceId");
                lock (Api.State.Gate)
                {
                    DateTime now = DateTime.UtcNow;
                    var expired = Api.State.Sessions.Where(s => s.EndedAt == null && s.ExpiresAt > now && (deviceId.Length == 0 || s.DeviceId == deviceId)).ToList();
                    expired.ForEach(s => s.ExpiresAt = now);
                    return Api.Ok(new { Expired = expired.Count });
                }
            });

            // For tests and the host: the office deletes a planned workshift; the phone learns of it by a push or its next sync.
            app.MapDelete("/Admin/PlannedWorkshifts/{id}", (string id) =>
            {
                lock (Api.State.Gate)
                {
                    return Api.State.PlannedWorkshifts.RemoveAll(p => p.Id == id) > 0 ? Api.Ok(new { Deleted = id }) : Api.NotFound("Unknown planned workshift " + id);
                }
            });

            // --parent-pid: the stand-in ends with the process that started it, also when that one is killed.
            if (int.TryParse(builder.Configuration["parent-pid"], out int parentId))
            {
                _ = EndWithParent(parentId);
            }

            app.Run();
        }

        private static async Task EndWithParent(int parentId)
        {
            try
            {
                using Process parent = Process.GetProcessById(parentId);
                await parent.WaitForExitAsync();
            }
            catch (ArgumentException)
            {
                // Already gone.
            }
            Environment.Exit(0);
        }
    }

    public class Routes
    {
        /// <summary>Outside /AssistedLiving: heartbeat, licence server, sign-in services, Lighthouse Drive.</summary>
        public IEndpointRouteBuilder Root { get; set; }
        /// <summary>Api-Key only: calls a phone makes before it is registered.</summary>
        public RouteGroupBuilder Open { get; set; }
        /// <summary>Api-Key and a registered phone's App-Token.</summary>
        public RouteGroupBuilder Device { get; set; }
        /// <summary>As Device, plus a live Session-Token of that phone.</summary>
        public RouteGroupBuilder Session { get; set; }
    }

    public enum Access { ApiKey, Device, Session }

    /// <summary>Who is calling: filled by the access filter.</summary>
    public class Caller
    {
        public Device Device { get; set; }
        public Session Session { get; set; }
        public Resource Resource { get; set; }
    }

    public class BodyException : Exception
    {
        public BodyException(string message) : base(message) { }
    }

    public static class Api
    {
        public const string VersionKey = "CareBackend.ApiVersion";
        public const string OriginalUrlKey = "CareBackend.OriginalUrl";
        private const string CallerKey = "CareBackend.Caller";

        public static BackendState State { get; set; }
        public static string SeedPath { get; set; }

        public static IResult Ok(object value) => Results.Text(JsonSerializer.Serialize(value, Json.Options), "application/json", Encoding.UTF8, 200);

        public static IResult Error(int status, string error, string message) =>
            Results.Text(JsonSerializer.Serialize(new { Error = error, Message = message }, Json.Options), "application/json", Encoding.UTF8, status);

        public static IResult Unauthorized(string message) => Error(401, "Unauthorized", message);

        public static IResult NotFound(string message) => Error(404, "NotFound", message);

        public static IResult Conflict(string message) => Error(409, "Conflict", message);

        /// <summary>The 400 body the app reads: {"ValidationFailures":[{"Message":…}]}.</summary>
        public static IResult Invalid(params string[] messages) =>
            Results.Text(JsonSerializer.Serialize(new { ValidationFailures = messages.Select(m => new { Message = m }) }, Json.Options), "application/json", Encoding.UTF8, 400);

        public static Caller Caller(this HttpContext context) => context.Items.TryGetValue(CallerKey, out object caller) ? (Caller)caller : new Caller();

        public static string Query(this HttpContext context, string name) => context.Request.Query[name].FirstOrDefault() ?? string.Empty;

        /// <summary>The repeated organizationId parameters.</summary>
        public static List<string> Organizations(this HttpContext context) =>
            context.Request.Query["organizationId"].Where(o => !string.IsNullOrWhiteSpace(o)).Select(o => o.Trim()).ToList();

        /// <summary>Server address as the caller reached it, e.g. "http://127.0.0.1:5080".</summary>
        public static string Root(this HttpContext context) => $"{context.Request.Scheme}://{context.Request.Host}{context.Request.PathBase}";

        /// <summary>Reads the JSON body whatever its content type; an empty body gives a new T.</summary>
        public static async Task<T> Body<T>(HttpContext context) where T : new()
        {
            string text = await ReadBodyText(context);
            if (string.IsNullOrWhiteSpace(text))
            {
                return new T();
            }
            try
            {
                return JsonSerializer.Deserialize<T>(text, Json.Options) ?? new T();
            }
            catch (JsonException e)
            {
                throw new BodyException("The request body is not valid: " + e.Message);
            }
        }

        public static async Task<JsonElement> BodyElement(HttpContext context)
        {
            string text = await ReadBodyText(context);
            if (string.IsNullOrWhiteSpace(text))
            {
                return JsonSerializer.SerializeToElement(new { });
            }
            try
            {
                return JsonDocument.Parse(text).RootElement.Clone();
            }
            catch (JsonException e)
            {
                throw new BodyException("The request body is not valid JSON: " + e.Message);
            }
        }

        private static async Task<string> ReadBodyText(HttpContext context)
        {
            context.Request.Body.Position = 0;
            using var reader = new StreamReader(context.Request.Body, Encoding.UTF8, false, 4096, leaveOpen: true);
            string text = await reader.ReadToEndAsync();
            context.Request.Body.Position = 0;
            return text;
        }

        public static Func<EndpointFilterInvocationContext, EndpointFilterDelegate, ValueTask<object>> Require(Access access)
        {
            return async (invocation, next) =>
            {
                IResult refusal = await Authenticate(invocation.HttpContext, access);
                return refusal ?? await next(invocation);
            };
        }

        private static async Task<IResult> Authenticate(HttpContext context, Access access)
        {
            string apiKey = context.Request.Headers["Api-Key"].FirstOrDefault() ?? string.Empty;
            string appToken = context.Request.Headers["App-Token"].FirstOrDefault() ?? string.Empty;
            string sessionToken = context.Request.Headers["Session-Token"].FirstOrDefault() ?? string.Empty;
            string authorization = context.Request.Headers["Authorization"].FirstOrDefault() ?? string.Empty;
            byte[] body = null;
            if (authorization.StartsWith("amx ", StringComparison.OrdinalIgnoreCase))
            {
                using var buffer = new MemoryStream();
                context.Request.Body.Position = 0;
                await context.Request.Body.CopyToAsync(buffer);
                context.Request.Body.Position = 0;
                body = buffer.ToArray();
            }
            var caller = new Caller();
            lock (State.Gate)
            {
                if (!string.IsNullOrEmpty(State.Settings.ApiKey) && apiKey != State.Settings.ApiKey)
                {
                    return Unauthorized("Unknown Api-Key");
                }
                if (access >= Access.Device)
                {
                    caller.Device = State.Devices.FirstOrDefault(d => !string.IsNullOrEmpty(d.AppToken) && d.AppToken == appToken);
                    if (caller.Device == null)
                    {
                        return Unauthorized("Unknown App-Token: the phone is not registered");
                    }
                    if (body != null && !VerifyHmac(context, caller.Device, authorization, body))
                    {
                        return Unauthorized("The request signature is not valid");
                    }
                }
                if (access >= Access.Session)
                {
                    DateTime now = DateTime.UtcNow;
                    caller.Session = State.ActiveSession(sessionToken, now);
                    if (caller.Session == null || caller.Session.DeviceId != caller.Device.Id)
                    {
                        return Unauthorized("Unknown or expired Session-Token");
                    }
                    caller.Session.ExpiresAt = now.AddMinutes(State.Settings.SessionLifetimeMinutes);
                    caller.Resource = State.Resource(caller.Session.ResourceId);
                    if (caller.Resource == null)
                    {
                        return Unauthorized("The session's resource no longer exists");
                    }
                }
            }
            context.Items[CallerKey] = caller;
            return null;
        }

        /// <summary>
        /// Checks an "amx deviceId:signature:nonce:timestamp" header the way HmacSha256Authenticator makes it:
        /// HMAC-SHA256 over DeviceId + METHOD + lower(urlencode(url)) + timestamp + nonce + base64(MD5(body)).
        /// </summary>
        private static bool VerifyHmac(HttpContext context, Device device, string authorization, byte[] body)
        {
            string[] parts = authorization.Substring(4).Split(':');
            if (parts.Length != 4 || parts[0] != device.Id || string.IsNullOrEmpty(device.DataEncryptionKey))
            {
                return false;
            }
            if (!long.TryParse(parts[3], out long seconds) || Math.Abs(DateTimeOffset.UtcNow.ToUnixTimeSeconds() - seconds) > 300 || device.UsedNonces.Contains(parts[2]))
            {
                return false;
            }
            // An empty body may have been sent as no content (empty hash) or as empty content (hash of nothing).
            string prefix = device.Id + context.Request.Method.ToUpperInvariant() + WebUtility.UrlEncode((string)context.Items[OriginalUrlKey]).ToLower() + parts[3] + parts[2];
            string contentHash = Convert.ToBase64String(MD5.HashData(body));
            if (Secrets.Hmac(device.DataEncryptionKey, prefix + contentHash) != parts[1]
                && !(body.Length == 0 && Secrets.Hmac(device.DataEncryptionKey, prefix) == parts[1]))
            {
                return false;
            }
            device.UsedNonces.Add(parts[2]);
            return true;
        }
    }
}
