/*
 * Builds a registered assisted-living core with the time-and-attendance and personal-assistance
 * modules layered on it. Its backend is a local HTTP listener that refuses connections until a
 * test starts it; after that it records every request and replies by the test's rule. Run puts
 * together a fresh temporary folder, a backend and a core, registers and initializes the core, and
 * hands core and backend to the test. LogIn seeds a cached organization and resource so that an
 * offline login succeeds, and Eventually polls for the effects of unawaited work.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading.Tasks;
using DalviDex.AssistedLiving.Model;
using DalviDex.AssistedLiving.PersonalAssistance;
using DalviDex.AssistedLiving.Request;
using DalviDex.AssistedLiving.Response;
using DalviDex.AssistedLiving.TimeAndAttendance;
using RalteVia.Tests.AssistedLiving;
using RalteVia.Tests.SharedCore;
using SharedCore.Analytics;
using SharedCore.Helpers;

namespace RalteVia.Tests.TimeAndAttendance
{
    /// <summary>
    /// The registered assisted-living core with the time-and-attendance and personal-assistance
    /// modules built on it as the app's InitRequest builds them, in a data folder of the test's own.
    /// Its backend is a <see cref="RecordingBackend"/> that answers only once started.
    /// </summary>
    internal sealed class TimeAndAttendanceTestCore : AssistedLivingTestCore, IPersonalAssistanceSupportedCore
    {
        private sealed class LogAnalytics : AbstractAppCenterAnalytics
        {
            public override string AppVersion => "1.0.0";
        }

        private TimeAndAttendanceTestCore() : base(new LogAnalytics())
        {
            // The time-and-attendance manager reuses the assisted-living manager's authorization,
            // permissions, notifications and cache. The personal-assistance manager below takes
            // this manager's cache, so it has to be built second.
            TimeAndAttendance = new TimeAndAttendanceManager(AssistedLivingManager.Authorization, BaseStorage, AssistedLivingManager.Permissions,
                ConnectionStatus, Settings, AssistedLivingManager.NotificationManager, Analytics, AssistedLivingManager.Cache);
            PersonalAssistanceManager = new PersonalAssistanceManager(TimeAndAttendance.Cache, AssistedLivingManager.Authorization, BaseStorage,
                Settings, ConnectionStatus, AssistedLivingManager.Permissions);
        }

        public TimeAndAttendanceManager TimeAndAttendance { get; }

        public PersonalAssistanceManager PersonalAssistanceManager { get; }

        public static async Task Run(Func<TimeAndAttendanceTestCore, RecordingBackend, Task> test)
        {
            // Using declarations dispose in reverse order, so the backend's listener is closed
            // before the temporary folder is disposed; the core itself is never disposed.
            using var folder = new TempDataDirectory();
            using var backend = new RecordingBackend();
            var core = new TimeAndAttendanceTestCore();
            // Registration uses the backend's address before the backend is started, so requests
            // made during registration and initialization find nothing listening. Tests call
            // backend.Start later to bring it up.
            await core.Register(backend.Url);
            await core.TimeAndAttendance.Initialize();
            await core.PersonalAssistanceManager.Initialize();
            await test(core, backend);
        }

        /// <summary>
        /// Logs in "anna" (resource 7 of organization 1) offline, against the cached resource.
        /// </summary>
        public async Task LogIn(SigningMethod signingMethod = SigningMethod.Basic)
        {
            var model = AssistedLivingManager.Model;
            await model.StoreOrganization(new Organization { ObjectId = "1", Name = "Home" });
            // The stored hash is made from the same password and salt as the login below, so the
            // offline check against this cached resource matches.
            await model.StoreResource(new Resource { ObjectId = "7", LoginName = "anna", PasswordSalt = "salt", PasswordValue = HashHelper.HashPassword("secret", "salt"), AssistanceSigningMethod = signingMethod });
            await model.StoreResourceOrganizationMappings(new ResourceOrganizationMappingCollection { new ResourceOrganizationMapping { ResourceId = "7", OrganizationId = "1" } });
            // Online login is turned off, so this login rests on the records stored just above.
            await ProcessRequest<BasicAuthenticateRequest, AuthenticateResponse>(new BasicAuthenticateRequest { Username = "anna", Password = "secret", ShouldAttemptOnlineLogin = false });
        }

        /// <summary>
        /// Waits up to five seconds for work the code starts without awaiting it.
        /// </summary>
        public static async Task<T> Eventually<T>(Func<Task<T>> read) where T : class
        {
            // Fifty attempts 100 ms apart give about five seconds. A null result means "not yet",
            // which is why T is limited to reference types.
            for (int attempt = 0; attempt < 50; attempt++)
            {
                T value = await read();
                if (value != null)
                {
                    return value;
                }
                await Task.Delay(100);
            }
            // After the last attempt null comes back, and the caller has to fail on it through its
            // own assertion.
            return null;
        }
    }

    /// <summary>
    /// The care backend on 127.0.0.1: unreachable until Start, then it records every request and
    /// answers it with Answer (200 and "{}" unless a test says otherwise).
    /// </summary>
    internal sealed class RecordingBackend : IDisposable
    {
        public sealed record Call(string Method, string Path, string Body);

        private readonly HttpListener listener = new HttpListener();
        private readonly ConcurrentQueue<Call> calls = new ConcurrentQueue<Call>();

        public RecordingBackend()
        {
            // Binding to port 0 lets the system choose a free loopback port. The socket is stopped
            // again so that the HTTP listener can take that port number in its prefix.
            var socket = new TcpListener(IPAddress.Loopback, 0);
            socket.Start();
            Port = ((IPEndPoint)socket.LocalEndpoint).Port;
            socket.Stop();
            listener.Prefixes.Add($"http://127.0.0.1:{Port}/");
        }

        public int Port { get; }

        public string Url => $"http://127.0.0.1:{Port}";

        /// <summary>
        /// Tests replace this rule to script replies. It runs on the serving task, once for each
        /// non-heartbeat request, before that request's reply is written.
        /// </summary>
        public Func<Call, (int Status, string Body)> Answer { get; set; } = call => (200, "{}");

        /// <summary>
        /// The calls to the API, without the heartbeats.
        /// </summary>
        public IReadOnlyList<Call> Calls => calls.Where(c => c.Path != "/Heartbeat").ToList();

        public void Start()
        {
            listener.Start();
            // Serving runs on the thread pool without being awaited, so Start returns at once.
            // Requests are then read, answered and closed one at a time, in arrival order.
            Task.Run(Serve);
        }

        private async Task Serve()
        {
            while (listener.IsListening)
            {
                HttpListenerContext context;
                // Once Dispose stops the listener, the pending GetContextAsync throws and the
                // serving loop ends.
                try { context = await listener.GetContextAsync(); }
                catch (Exception) { return; }

                string body = new StreamReader(context.Request.InputStream).ReadToEnd();
                var call = new Call(context.Request.HttpMethod, context.Request.Url.AbsolutePath, body);
                calls.Enqueue(call);
                (int status, string reply) = call.Path == "/Heartbeat" ? (200, string.Empty) : Answer(call);
                context.Response.StatusCode = status;
                byte[] bytes = Encoding.UTF8.GetBytes(reply);
                context.Response.OutputStream.Write(bytes, 0, bytes.Length);
                context.Response.Close();
            }
        }

        public void Dispose()
        {
            // A backend that a test never started is closed without being stopped.
            if (listener.IsListening)
            {
                listener.Stop();
            }
            listener.Close();
        }
    }
}
