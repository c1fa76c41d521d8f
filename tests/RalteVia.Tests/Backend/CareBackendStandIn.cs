/*
 * Starts the CareBackend program from the repository's stubs folder as a child dotnet process on a
 * free loopback port. It runs once per test run through a thread-safe Lazy. It offers its URL, its
 * seed JSON and two admin calls, Reset and State, over one shared HttpClient. The constructor
 * finds the solution root by walking up from the test output folder, picks the build with the same
 * configuration and framework folder names, and blocks until the heartbeat answers. The child is
 * killed when the test process exits.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Net.Http;
using System.Net.Sockets;
using System.Threading;
using System.Threading.Tasks;
using Newtonsoft.Json.Linq;
using Xunit;

namespace RalteVia.Tests.Backend
{
    /// <summary>
    /// The care backend stand-in (stubs/CareBackend, built with the tests) in a process of its own on
    /// 127.0.0.1 and a free port: started once for the tests that need it, it ends with the test run.
    /// Each test starts from the seed (Reset).
    /// </summary>
    internal sealed class CareBackendStandIn
    {
        /// <summary>
        /// ExecutionAndPublication lets only one thread run the constructor, so parallel test
        /// classes share a single backend process.
        /// </summary>
        private static readonly Lazy<CareBackendStandIn> shared = new Lazy<CareBackendStandIn>(() => new CareBackendStandIn(), LazyThreadSafetyMode.ExecutionAndPublication);

        /// <summary>
        /// The ten-second limit bounds each call, including each heartbeat attempt during start.
        /// </summary>
        private readonly HttpClient http = new HttpClient { Timeout = TimeSpan.FromSeconds(10) };
        private readonly Process process;

        private CareBackendStandIn()
        {
            // The tests run from <repo>/tests/RalteVia.Tests/bin/<configuration>/<framework>/.
            DirectoryInfo output = new DirectoryInfo(AppContext.BaseDirectory.TrimEnd(Path.DirectorySeparatorChar));
            DirectoryInfo root = output;
            // Walks up until a folder holds RalteVia.sln; if none does, root ends up null and the
            // assert fails.
            while (root != null && !File.Exists(Path.Combine(root.FullName, "RalteVia.sln")))
                root = root.Parent;
            Assert.NotNull(root);
            // output.Parent.Name and output.Name are the configuration and framework folders, so
            // the backend build is looked up under the same two folder names as the tests' own
            // output.
            string dll = Path.Combine(root.FullName, "stubs", "CareBackend", "bin", output.Parent.Name, output.Name, "CareBackend.dll");
            Assert.True(File.Exists(dll), $"The backend stand-in is not built: {dll}");
            Seed = JObject.Parse(File.ReadAllText(Path.Combine(Path.GetDirectoryName(dll), "seed.json")));

            // Binding to port 0 lets the operating system choose a free port; the number is read
            // and the listener released so the child can bind it.
            TcpListener listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            int port = ((IPEndPoint)listener.LocalEndpoint).Port;
            listener.Stop();
            Url = $"http://127.0.0.1:{port}";

            ProcessStartInfo start = new ProcessStartInfo("dotnet")
            {
                WorkingDirectory = Path.GetDirectoryName(dll),
                RedirectStandardOutput = true,
                RedirectStandardError = true,
                UseShellExecute = false
            };
            foreach (string argument in new[] { dll, "--urls", Url, "--parent-pid", Environment.ProcessId.ToString() })
                start.ArgumentList.Add(argument);
            process = Process.Start(start);
            // The output is read and thrown away so the redirected pipes keep draining and the
            // child never blocks on a full buffer.
            process.OutputDataReceived += (sender, e) => { };
            process.ErrorDataReceived += (sender, e) => { };
            process.BeginOutputReadLine();
            process.BeginErrorReadLine();
            AppDomain.CurrentDomain.ProcessExit += (sender, e) => Stop();

            Stopwatch waited = Stopwatch.StartNew();
            // Polls the heartbeat every 100 ms and fails if the child exits or 60 seconds pass
            // without an answer.
            while (!Answers())
            {
                if (process.HasExited)
                    throw new InvalidOperationException($"The backend stand-in ended at start (exit code {process.ExitCode})");
                if (waited.Elapsed > TimeSpan.FromSeconds(60))
                    throw new TimeoutException($"The backend stand-in does not answer on {Url}");
                Thread.Sleep(100);
            }
        }

        public static CareBackendStandIn Shared => shared.Value;

        public string Url { get; }

        /// <summary>The seed the stand-in started from (seed.json beside it).</summary>
        public JObject Seed { get; }

        /// <summary>Puts the stand-in back to its seed.</summary>
        public async Task Reset()
        {
            (await http.PostAsync(Url + "/Admin/Reset", null)).EnsureSuccessStatusCode();
        }

        /// <summary>The whole state the stand-in holds now.</summary>
        public async Task<JObject> State()
        {
            return JObject.Parse(await http.GetStringAsync(Url + "/Admin/State"));
        }

        private bool Answers()
        {
            try
            {
                // This blocks on the request because its caller is the constructor. Any failure,
                // such as a refused connection while the child starts, counts as no answer.
                return http.GetAsync(Url + "/Heartbeat").Result.IsSuccessStatusCode;
            }
            catch (Exception)
            {
                return false;
            }
        }

        private void Stop()
        {
            try
            {
                if (!process.HasExited)
                {
                    // Kill(true) ends the whole process tree. An InvalidOperationException, as
                    // when the process is already gone, is ignored.
                    process.Kill(true);
                    process.WaitForExit(5000);
                }
            }
            catch (InvalidOperationException)
            {
            }
        }
    }
}
