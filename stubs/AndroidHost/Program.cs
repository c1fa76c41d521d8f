// Stands in for Android itself (the device and its launcher): starts the backend stand-in, installs and launches the app, and reads the user's actions from standard input.
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Reflection;
using System.Threading;

namespace AndroidHost
{
    /// <summary>
    /// The host's settings: --port (the backend stand-in's port on 127.0.0.1, default 5080), --data-dir
    /// (the app's data folder; else RALTEVIA_DATA_DIR, else a folder under the temp dir) and
    /// --no-backend (a backend is started elsewhere, or none is wanted) and --registered-device
    /// (the id of a device in the backend's seed whose registration is stored before the app starts).
    /// </summary>
    public sealed class HostOptions
    {
        public const int DefaultPort = 5080;

        public int Port { get; set; } = DefaultPort;

        public string DataDirectory { get; set; }

        public bool StartBackend { get; set; } = true;

        public string RegisteredDeviceId { get; set; }

        /// <summary>--lock-in-range: the id of a lock in the backend's seed that is within Bluetooth range (a simulated lock of its protocol).</summary>
        public string LockInRangeId { get; set; }

        /// <summary>--view: the app is launched with a VIEW intent for this link (a link tapped while the app is not running).</summary>
        public string LaunchUri { get; set; }

        /// <summary>--tag-in-range: the id of a Bluetooth tag in the backend's seed that is within Bluetooth range.</summary>
        public string TagInRangeId { get; set; }

        /// <summary>--peer-phone: the id of a phone in the backend's seed that is in range and needs help (Help a friend).</summary>
        public string PeerPhoneId { get; set; }

        public static HostOptions Parse(string[] args)
        {
            HostOptions options = new HostOptions
            {
                DataDirectory = Environment.GetEnvironmentVariable("RALTEVIA_DATA_DIR")
            };
            for (int i = 0; i < args.Length; i++)
            {
                switch (args[i])
                {
                    case "--port":
                        options.Port = int.Parse(args[++i]);
                        break;
                    case "--data-dir":
                        options.DataDirectory = args[++i];
                        break;
                    case "--no-backend":
                        options.StartBackend = false;
                        break;
                    case "--registered-device":
                        options.RegisteredDeviceId = args[++i];
                        break;
                    case "--lock-in-range":
                        options.LockInRangeId = args[++i];
                        break;
                    case "--view":
                        options.LaunchUri = args[++i];
                        break;
                    case "--tag-in-range":
                        options.TagInRangeId = args[++i];
                        break;
                    case "--peer-phone":
                        options.PeerPhoneId = args[++i];
                        break;
                    default:
                        throw new ArgumentException($"Unknown option {args[i]} (options: --port <port>, --data-dir <folder>, --no-backend, --registered-device <seed device id>, --lock-in-range <seed lock id>, --view <uri>, --tag-in-range <seed Bluetooth tag id>, --peer-phone <seed device id>)");
                }
            }
            if (string.IsNullOrWhiteSpace(options.DataDirectory))
                options.DataDirectory = Path.Combine(Path.GetTempPath(), "RalteVia");
            options.DataDirectory = Path.GetFullPath(options.DataDirectory);
            return options;
        }
    }

    public static class Program
    {
        public const string Usage = "commands: tap <AutomationId or text> | type <AutomationId> <text> | back | flyout | intent <uri> | signin [loginName|cancel] | nfc <tagIdHex> [uri] | qr <text> | push <json> | notifications | notification <n> | result allow|deny | sleep | resume | show | quit";

        public static int Main(string[] args)
        {
            HostOptions options;
            try
            {
                options = HostOptions.Parse(args);
            }
            catch (Exception e) when (e is ArgumentException || e is FormatException || e is IndexOutOfRangeException)
            {
                Console.Error.WriteLine(e.Message);
                return 2;
            }

            Directory.CreateDirectory(options.DataDirectory);
            BackendProcess backend;
            try
            {
                backend = options.StartBackend ? BackendProcess.Start(options.Port, options.DataDirectory) : null;
            }
            catch (Exception e) when (e is IOException || e is InvalidOperationException || e is TimeoutException)
            {
                Console.Error.WriteLine(e.Message);
                return 1;
            }
            using (backend)
            {
                if (options.RegisteredDeviceId != null)
                {
                    try
                    {
                        RegisteredDevice.Store(options.DataDirectory, RegisteredDevice.LoadSeed(BackendProcess.SeedPath), options.RegisteredDeviceId, $"http://127.0.0.1:{options.Port}").GetAwaiter().GetResult();
                    }
                    catch (Exception e) when (e is ArgumentException || e is IOException)
                    {
                        Console.Error.WriteLine(e.Message);
                        return 2;
                    }
                    Console.Error.WriteLine($"Registered device {options.RegisteredDeviceId} of the backend's seed stored in the data folder");
                }
                if (options.LockInRangeId != null)
                {
                    try
                    {
                        Android.Bluetooth.BluetoothAdapter.RegisterDevice(LockPackets.FromSeed(RegisteredDevice.LoadSeed(BackendProcess.SeedPath), options.LockInRangeId));
                    }
                    catch (ArgumentException e)
                    {
                        Console.Error.WriteLine(e.Message);
                        return 2;
                    }
                    Console.Error.WriteLine($"Lock {options.LockInRangeId} of the backend's seed is in Bluetooth range");
                }
                if (options.TagInRangeId != null)
                {
                    try
                    {
                        Android.Bluetooth.BluetoothAdapter.RegisterDevice(SimulatedBluetoothTag.FromSeed(RegisteredDevice.LoadSeed(BackendProcess.SeedPath), options.TagInRangeId));
                    }
                    catch (ArgumentException e)
                    {
                        Console.Error.WriteLine(e.Message);
                        return 2;
                    }
                    Console.Error.WriteLine($"Bluetooth tag {options.TagInRangeId} of the backend's seed is in Bluetooth range");
                }
                if (options.PeerPhoneId != null)
                {
                    try
                    {
                        SimulatedPeerPhone peer = SimulatedPeerPhone.FromSeed(RegisteredDevice.LoadSeed(BackendProcess.SeedPath), options.PeerPhoneId);
                        Android.Bluetooth.BluetoothAdapter.RegisterDevice(peer);
                        peer.Start();
                    }
                    catch (ArgumentException e)
                    {
                        Console.Error.WriteLine(e.Message);
                        return 2;
                    }
                    Console.Error.WriteLine($"Phone {options.PeerPhoneId} of the backend's seed is in range and needs help");
                }
                AppHost host = new AppHost(options);
                Console.Error.WriteLine($"App data folder: {options.DataDirectory}");
                Console.Error.WriteLine(Usage);
                Console.WriteLine(host.Start());
                string line;
                while ((line = Console.ReadLine()) != null)
                {
                    line = line.Trim();
                    if (line.Length == 0)
                        continue;
                    if (line == "quit")
                        break;
                    Console.WriteLine(host.Execute(line));
                }
                host.Stop();
            }
            // Android ends the app's process: threads the app left running (its Bluetooth thread) end with it.
            Environment.Exit(0);
            return 0;
        }
    }

    /// <summary>
    /// The care backend stand-in, run as a child process on 127.0.0.1 (its output goes to
    /// carebackend.log in the data folder). A backend that already answers on the port is used as it is.
    /// </summary>
    public sealed class BackendProcess : IDisposable
    {
        private Process process;

        private BackendProcess()
        {
        }

        /// <summary>The built backend stand-in.</summary>
        public static string DllPath => typeof(BackendProcess).Assembly.GetCustomAttributes<AssemblyMetadataAttribute>().FirstOrDefault(a => a.Key == "CareBackendPath")?.Value;

        /// <summary>The seed beside the built backend stand-in.</summary>
        public static string SeedPath => Path.Combine(Path.GetDirectoryName(DllPath), "seed.json");

        public static BackendProcess Start(int port, string logDirectory)
        {
            BackendProcess backend = new BackendProcess();
            string url = $"http://127.0.0.1:{port}";
            if (Answers(url))
            {
                Console.Error.WriteLine($"Using the backend that already answers on {url}");
                return backend;
            }

            string dll = DllPath;
            if (dll == null || !File.Exists(dll))
                throw new FileNotFoundException($"The backend stand-in is not built (looked for {dll})");

            ProcessStartInfo start = new ProcessStartInfo("dotnet")
            {
                WorkingDirectory = Path.GetDirectoryName(dll),
                RedirectStandardOutput = true,
                RedirectStandardError = true,
                UseShellExecute = false
            };
            start.ArgumentList.Add(dll);
            start.ArgumentList.Add("--urls");
            start.ArgumentList.Add(url);
            backend.process = Process.Start(start);
            StreamWriter log = new StreamWriter(Path.Combine(logDirectory, "carebackend.log"), true) { AutoFlush = true };
            backend.process.OutputDataReceived += (sender, e) => { if (e.Data != null) lock (log) log.WriteLine(e.Data); };
            backend.process.ErrorDataReceived += (sender, e) => { if (e.Data != null) lock (log) log.WriteLine(e.Data); };
            backend.process.BeginOutputReadLine();
            backend.process.BeginErrorReadLine();
            // The app may end the process itself (JavaSystem.Exit): the backend goes with it.
            AppDomain.CurrentDomain.ProcessExit += (sender, e) => backend.Dispose();
            AppDomain.CurrentDomain.UnhandledException += (sender, e) => backend.Dispose();

            Stopwatch waited = Stopwatch.StartNew();
            while (!Answers(url))
            {
                if (backend.process.HasExited)
                    throw new InvalidOperationException($"The backend stand-in ended at start (exit code {backend.process.ExitCode}); see carebackend.log");
                if (waited.Elapsed > TimeSpan.FromSeconds(60))
                    throw new TimeoutException($"The backend stand-in does not answer on {url}");
                Thread.Sleep(200);
            }
            return backend;
        }

        private static bool Answers(string url)
        {
            try
            {
                using (HttpClient client = new HttpClient { Timeout = TimeSpan.FromSeconds(2) })
                    return client.GetAsync(url + "/Heartbeat").Result.IsSuccessStatusCode;
            }
            catch (Exception)
            {
                return false;
            }
        }

        public void Dispose()
        {
            Process running = Interlocked.Exchange(ref this.process, null);
            if (running == null)
                return;
            try
            {
                if (!running.HasExited)
                {
                    running.Kill(true);
                    running.WaitForExit(5000);
                }
            }
            catch (InvalidOperationException)
            {
            }
            running.Dispose();
        }
    }
}
