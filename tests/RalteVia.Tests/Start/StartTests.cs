using System;
using System.Threading;
using System.Collections.Concurrent;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using Xunit;

namespace RalteVia.Tests.Start
{
    /// <summary>
    /// The app as the README starts it: the host program (stubs/AndroidHost) with the backend
    /// stand-in, driven through standard input, on a data folder of the test's own.
    /// </summary>
    [Collection("Host")]
    public class StartTests
    {
        [Fact]
        public void NewDeviceGoesFromTheSplashPageToRegistrationAndTypingChangesThePage()
        {
            using (HostProcess host = new HostProcess())
            {
                string first = host.ReadScreen();
                Assert.Matches("pages shown: .*SplashPage.*RegistrationPage", first);
                Assert.Contains("(RegistrationPage) [com.renrito.Id.RegistrationPage]", first);
                Assert.DoesNotContain("\"Test phone\"", first);

                string typed = host.Send("type com.renrito.Id.PhoneNameEntry Test phone", "typed into Entry [com.renrito.Id.PhoneNameEntry]");
                Assert.Contains("typed into Entry [com.renrito.Id.PhoneNameEntry]", typed);
                Assert.Contains("Entry [com.renrito.Id.PhoneNameEntry] \"Test phone\"", typed);
            }
        }

        [Fact]
        public void RegisteredDeviceLogsInThroughTheLoginPageAndShowsTheSyncedWorkshiftsAndClients()
        {
            using (HostProcess host = new HostProcess("--registered-device", "501"))
            {
                string first = host.ReadScreen();
                Assert.Matches("pages shown: .*SplashPage.*LoginPage", first);
                Assert.DoesNotContain("RegistrationPage", first);

                host.Send("type com.renrito.Id.UsernameInput anna");
                host.Send("type com.renrito.Id.PasswordInput wrong password");
                string refused = host.Send("tap com.renrito.Id.LoginButton", "INVALID_USER_CREDENTIALS");
                Assert.Contains("INVALID_USER_CREDENTIALS", refused);
                Assert.Contains("(LoginPage)", host.Send("tap Close", "(LoginPage)"));

                host.Send("type com.renrito.Id.PasswordInput Anna!2024");
                string main = host.Send("tap com.renrito.Id.LoginButton", "(WorkshiftSelectorPage)");
                Assert.Contains("(WorkshiftSelectorPage)", main);
                Assert.Contains("[com.renrito.Id.PlannedWorkshift_7001]", main);

                string clients = host.Send("tap com.renrito.Id.ClientsPage", "Label \"Elsa Ek\"");
                Assert.Contains("Label \"Elsa Ek\"", clients);
            }
        }

        /// <summary>The built host (same configuration as the tests) in its own process.</summary>
        internal sealed class HostProcess : IDisposable
        {
            private const string EndMarker = "=== end ===";

            /// <summary>The app's loading popup: while it is up, the app's work goes on and the page takes no taps.</summary>
            public const string LoadingPopup = "--- popup LoadingProgressPopupPage";

            private readonly Process process;
            private readonly BlockingCollection<string> lines = new BlockingCollection<string>();
            private readonly string dataDirectory = Path.Combine(Path.GetTempPath(), "raltevia-start-" + Guid.NewGuid().ToString("N"));
            private string lastScreen = string.Empty;

            /// <summary>The port of this host's backend stand-in on 127.0.0.1.</summary>
            public int Port { get; } = FreePort();

            /// <summary>The app's data folder.</summary>
            public string DataDirectory => this.dataDirectory;

            public HostProcess(params string[] hostArguments)
            {
                // The tests run from <repo>/tests/RalteVia.Tests/bin/<configuration>/<framework>/.
                DirectoryInfo output = new DirectoryInfo(AppContext.BaseDirectory.TrimEnd(Path.DirectorySeparatorChar));
                string framework = output.Name;
                string configuration = output.Parent.Name;
                DirectoryInfo root = output;
                while (root != null && !File.Exists(Path.Combine(root.FullName, "RalteVia.sln")))
                    root = root.Parent;
                Assert.NotNull(root);
                string host = Path.Combine(root.FullName, "stubs", "AndroidHost", "bin", configuration, framework, "AndroidHost.dll");
                Assert.True(File.Exists(host), $"The host is not built: {host}");

                ProcessStartInfo start = new ProcessStartInfo("dotnet")
                {
                    RedirectStandardInput = true,
                    RedirectStandardOutput = true,
                    RedirectStandardError = true,
                    UseShellExecute = false,
                    StandardOutputEncoding = Encoding.UTF8
                };
                foreach (string argument in new[] { host, "--data-dir", this.dataDirectory, "--port", this.Port.ToString() }.Concat(hostArguments))
                    start.ArgumentList.Add(argument);
                this.process = Process.Start(start);
                this.process.OutputDataReceived += (sender, e) => { if (e.Data != null) this.lines.Add(e.Data); else this.lines.CompleteAdding(); };
                this.process.ErrorDataReceived += (sender, e) => { };
                this.process.BeginOutputReadLine();
                this.process.BeginErrorReadLine();
            }

            /// <summary>What the host writes up to the end of the next page.</summary>
            public string ReadScreen()
            {
                StringBuilder screen = new StringBuilder();
                Stopwatch waited = Stopwatch.StartNew();
                while (true)
                {
                    TimeSpan left = TimeSpan.FromSeconds(120) - waited.Elapsed;
                    if (left <= TimeSpan.Zero || !this.lines.TryTake(out string line, left))
                        throw new TimeoutException("No page from the host; so far:\n" + screen);
                    screen.AppendLine(line);
                    if (line == EndMarker)
                        return screen.ToString();
                }
            }

            /// <summary>Types the user's name and password on the login page and logs in; answers the screen once it shows <paramref name="awaited"/>.</summary>
            public string LogIn(string loginName, string password, string awaited)
            {
                this.Send("type com.renrito.Id.UsernameInput " + loginName);
                this.Send("type com.renrito.Id.PasswordInput " + password);
                return this.Send("tap com.renrito.Id.LoginButton", awaited);
            }

            /// <summary>
            /// Sends the command and answers the screen. A slow machine may print a page before the app
            /// has finished the last command's work: as a user does, a tap or typing waits until the app's
            /// loading popup has gone, and when the command's target is not yet on screen, this shows the
            /// page again until it is (at most 60 s each) and sends the command once more.
            /// </summary>
            public string Send(string command)
            {
                const string Missing = "error: nothing on screen is \"";
                if (command.StartsWith("tap ") || command.StartsWith("type "))
                    this.ShowUntil(this.lastScreen, page => !page.Contains(LoadingPopup));
                string screen = this.Write(command);
                if (!screen.StartsWith(Missing))
                    return screen;
                string target = screen.Substring(Missing.Length, screen.IndexOf('"', Missing.Length) - Missing.Length);
                return this.ShowUntil(this.Write("show"), page => page.Contains(target)).Contains(target) ? this.Write(command) : screen;
            }

            private string Write(string command)
            {
                this.process.StandardInput.WriteLine(command);
                this.process.StandardInput.Flush();
                return this.lastScreen = this.ReadScreen();
            }

            /// <summary>
            /// Sends the command, then shows the page again until it holds the expected text: a slow
            /// machine may print the page before the app has finished the command's work.
            /// </summary>
            public string Send(string command, string expected)
            {
                return this.ShowUntil(this.Send(command), page => page.Contains(expected));
            }

            /// <summary>Shows the page again every half second until it is <paramref name="done"/> (at most 60 s), and answers it.</summary>
            public string ShowUntil(string screen, Func<string, bool> done)
            {
                Stopwatch waited = Stopwatch.StartNew();
                while (!done(screen) && waited.Elapsed < TimeSpan.FromSeconds(60))
                {
                    Thread.Sleep(500);
                    screen = this.Write("show");
                }
                return screen;
            }

            public void Dispose()
            {
                try
                {
                    this.process.StandardInput.WriteLine("quit");
                    this.process.StandardInput.Flush();
                    if (!this.process.WaitForExit(20000))
                        this.process.Kill(true);
                }
                catch (Exception)
                {
                }
                this.process.Dispose();
                try
                {
                    Directory.Delete(this.dataDirectory, true);
                }
                catch (IOException)
                {
                }
            }

            internal static int FreePort()
            {
                TcpListener listener = new TcpListener(IPAddress.Loopback, 0);
                listener.Start();
                int port = ((IPEndPoint)listener.LocalEndpoint).Port;
                listener.Stop();
                return port;
            }
        }
    }
}
