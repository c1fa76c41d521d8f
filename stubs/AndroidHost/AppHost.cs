// Stands in for Android itself (package installer, activity manager, screen, touch and keyboard): runs the app's launcher activity and shows its Forms pages as text.
using System;
using System.Collections;
using System.Collections.Generic;
using Stopwatch = System.Diagnostics.Stopwatch;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Text;
using System.Text.Json;
using System.Threading;
using System.Xml.Linq;
using Android.App;
using Android.Bluetooth;
using Android.Content;
using Android.Content.PM;
using Android.Nfc;
using Android.OS;
using Firebase.Messaging;
using Xamarin.Forms;
using Xamarin.Forms.Platform.Android;
using Activity = Android.App.Activity;
using Environment = System.Environment;
using Application = Xamarin.Forms.Application;

namespace AndroidHost
{
    /// <summary>
    /// Installs the app from its manifest and assets (beside the program), creates its Application
    /// context and launcher activity, drives the activity's lifecycle, and acts as the screen: Render
    /// shows the current page (title, and each visible view with its AutomationId and text), and
    /// Execute carries out a user action and shows the page again once the app has settled.
    /// </summary>
    public sealed class AppHost
    {
        public const string EndMarker = "=== end ===";

        private const string AndroidNamespace = "http://schemas.android.com/apk/res/android";
        private const string DefaultBackendAddress = "127.0.0.1:5080";

        private static readonly XName AndroidName = XName.Get("name", AndroidNamespace);

        private readonly HostOptions options;
        private readonly Instrumentation instrumentation = new Instrumentation();
        private readonly ConditionalWeakTable<ItemsView, Dictionary<object, View>> itemViews = new ConditionalWeakTable<ItemsView, Dictionary<object, View>>();

        private readonly ConditionalWeakTable<ScrollView, object> scrolling = new ConditionalWeakTable<ScrollView, object>();

        private readonly System.Collections.Concurrent.ConcurrentQueue<string> appeared = new System.Collections.Concurrent.ConcurrentQueue<string>();
        private readonly System.Collections.Concurrent.ConcurrentQueue<Uri> opened = new System.Collections.Concurrent.ConcurrentQueue<Uri>();

        /// <summary>The page the app last opened in another app (a sign-in page), for signin.</summary>
        private Uri lastOpened;

        private Activity activity;
        private string packageName;
        private bool stopped;

        public AppHost(HostOptions options)
        {
            this.options = options;
        }

        /// <summary>The launcher activity the host started.</summary>
        public Activity Activity => this.activity;

        /// <summary>Installs and launches the app (OnCreate, OnStart, OnResume) and returns its first page.</summary>
        public string Start()
        {
            Directory.CreateDirectory(this.options.DataDirectory);
            Environment.SetEnvironmentVariable(Xamarin.Essentials.FileSystem.DataDirectoryVariable, this.options.DataDirectory);

            XDocument manifest = XDocument.Load(Path.Combine(AppContext.BaseDirectory, "AndroidManifest.xml"));
            XElement root = manifest.Root;
            this.packageName = (string)root.Attribute("package");
            Android.Content.Res.AssetManager.RootDirectory = this.InstallAssets();
            Android.App.Application application = new Android.App.Application();
            application.SetPackageName(this.packageName);
            PackageManager.InstallPackage(new PackageInfo
            {
                PackageName = this.packageName,
                VersionName = (string)root.Attribute(XName.Get("versionName", AndroidNamespace)),
                LongVersionCode = (long?)root.Attribute(XName.Get("versionCode", AndroidNamespace)) ?? 1
            });
            this.instrumentation.CallApplicationOnCreate(application);
            Xamarin.Essentials.Launcher.Opened += uri => { this.lastOpened = uri; this.opened.Enqueue(uri); };

            Type activityType = FindLauncherActivity(root);
            // The launch URI goes as a VIEW intent straight to the launcher activity, so the
            // manifest's intent filters are not consulted, unlike Android, which sends an implicit
            // VIEW intent to the activity whose intent filter matches it.
            Intent launch = this.options.LaunchUri == null
                ? new Intent(Intent.ActionMain).AddCategory(Intent.CategoryLauncher)
                : new Intent(Intent.ActionView, Android.Net.Uri.Parse(this.options.LaunchUri)).AddCategory(Intent.CategoryBrowsable);
            launch.ComponentType = activityType;
            launch.Component = new ComponentName(this.packageName, activityType.FullName);
            Instrumentation.RunOnMain(() =>
            {
                this.activity = (Activity)Activator.CreateInstance(activityType);
                this.activity.Intent = launch;
            });
            this.instrumentation.CallActivityOnCreate(this.activity, null);
            Instrumentation.RunOnMain(() =>
            {
                if (Application.Current != null)
                    Application.Current.PageAppearing += (sender, page) => this.appeared.Enqueue(page.GetType().Name);
                Rg.Plugins.Popup.Services.PopupNavigation.Instance.Pushed += (sender, e) =>
                {
                    // As the popup's renderer does: a popup on screen is platform enabled, so its alerts show.
                    e.Page.IsPlatformEnabled = true;
                };
            });
            this.instrumentation.CallActivityOnStart(this.activity);
            this.instrumentation.CallActivityOnResume(this.activity);
            string screen = this.Settle(TimeSpan.FromMilliseconds(1500), TimeSpan.FromSeconds(60));
            return this.Appeared() + screen;
        }

        /// <summary>The user leaves the app: pause, stop and destroy.</summary>
        public void Stop()
        {
            if (this.activity == null || this.activity.IsDestroyed)
                return;
            if (!this.stopped)
            {
                this.instrumentation.CallActivityOnPause(this.activity);
                this.instrumentation.CallActivityOnStop(this.activity);
            }
            this.instrumentation.CallActivityOnDestroy(this.activity);
        }

        /// <summary>Carries out one command and returns what it did followed by the page once the app has settled.</summary>
        public string Execute(string command)
        {
            string verb = command.Split(' ')[0];
            string rest = command.Substring(verb.Length).Trim();
            string result;
            try
            {
                result = this.Run(verb, rest);
            }
            catch (Exception e)
            {
                result = "error: " + (e is TargetInvocationException && e.InnerException != null ? e.InnerException : e).Message;
            }
            string screen = this.Settle(TimeSpan.FromMilliseconds(700), TimeSpan.FromSeconds(30));
            return result + Environment.NewLine + this.Appeared() + MapsOpened() + screen;
        }

        /// <summary>What the maps app was asked to open since the last time, a line each.</summary>
        private static string MapsOpened()
        {
            string lines = string.Empty;
            while (Xamarin.Essentials.Map.Opened.TryDequeue(out string opened))
                lines += "maps app opened: " + opened + Environment.NewLine;
            return lines;
        }

        /// <summary>The pages (and popups) that appeared since the last time, as a line; empty when none did.</summary>
        private string Appeared()
        {
            List<string> pages = new List<string>();
            while (this.appeared.TryDequeue(out string page))
                pages.Add(page);
            StringBuilder text = new StringBuilder();
            while (this.opened.TryDequeue(out Uri uri))
                text.AppendLine("app opened: " + uri);
            while (SimulatedPeerPhone.Told.TryDequeue(out string told))
                text.AppendLine(told);
            return text + (pages.Count == 0 ? string.Empty : "pages shown: " + string.Join(", ", pages) + Environment.NewLine);
        }

        /// <summary>The page on screen now.</summary>
        public string Render()
        {
            return this.OnMain(() => string.Join(Environment.NewLine, this.Screen().Select(n => n.Line)), "(the app's main thread does not answer)");
        }

        private string Run(string verb, string rest)
        {
            switch (verb)
            {
                case "show":
                    return "ok";
                case "tap":
                    return this.OnMain(() => this.Tap(rest), "error: the main thread does not answer");
                case "type":
                    {
                        int space = rest.IndexOf(' ');
                        string target = space < 0 ? rest : rest.Substring(0, space);
                        string text = space < 0 ? string.Empty : rest.Substring(space + 1);
                        return this.OnMain(() => this.Type(target, text), "error: the main thread does not answer");
                    }
                case "back":
                    string dismissed = this.OnMain(() =>
                    {
                        // A dialog is a window above the activity: it takes the back key first.
                        PlatformDialog top = PlatformDialogs.Open.LastOrDefault();
                        top?.Cancel();
                        return top == null ? null : $"back: {top.Kind.ToString().ToLowerInvariant()} dismissed";
                    }, null);
                    if (dismissed != null)
                        return dismissed;
                    this.instrumentation.SendBackPressed(this.activity);
                    return this.activity.IsFinishing ? "back: the activity finished" : "back";
                case "flyout":
                    return this.OnMain(this.OpenFlyout, "error: the main thread does not answer");
                case "intent":
                    return this.DeliverIntent(rest);
                case "signin":
                    return this.SignIn(rest);
                case "nfc":
                    {
                        string[] parts = rest.Split(' ', 2, StringSplitOptions.RemoveEmptyEntries);
                        byte[] id = Convert.FromHexString(parts[0].Replace(":", string.Empty).Replace("-", string.Empty));
                        bool delivered = NfcAdapter.DeliverTag(parts.Length > 1
                            ? new Tag(id, new[] { "android.nfc.tech.NfcA", "android.nfc.tech.Ndef" }, new NdefMessage(new[] { UriRecord(parts[1]) }))
                            : new Tag(id, new[] { "android.nfc.tech.NfcA" }));
                        return delivered ? "tag delivered" : "tag not delivered: no activity has NFC foreground dispatch on";
                    }
                case "qr":
                    ZXing.Mobile.MobileBarcodeScanner.HoldCode(rest);
                    return "QR code held to the camera: the next scan reads it";
                case "notifications":
                    {
                        var posted = this.PostedNotifications();
                        return posted.Length == 0 ? "no notifications" : string.Join(Environment.NewLine, posted.Select((n, i) =>
                            $"Notification {i} \"{n.Notification.Extras.GetString(Notification.ExtraTitle)}\" \"{n.Notification.Extras.GetString(Notification.ExtraText)}\""));
                    }
                case "notification":
                    {
                        // The user taps the notification: the system sends its content intent.
                        var posted = this.PostedNotifications();
                        if (!int.TryParse(rest, out int index) || index < 0 || index >= posted.Length)
                            return $"no notification {rest} (notifications: {posted.Length})";
                        Intent sent = new Intent(posted[index].Notification.ContentIntent?.Intent ?? throw new InvalidOperationException("the notification has no content intent"));
                        // The notification's intent always reaches the running activity through
                        // OnNewIntent, whatever its launch mode or the intent's flags, unlike
                        // Android, which creates a new activity instance for a standard launch
                        // mode unless flags such as single top or clear top say otherwise.
                        this.instrumentation.CallActivityOnNewIntent(this.activity, sent);
                        return "notification tapped: intent delivered";
                    }
                case "result":
                    return this.AnswerActivityRequest(rest == "allow");
                case "push":
                    return FirebaseMessaging.DeliverMessage(BuildMessage(rest)) ? "push delivered" : "push not delivered: the app has no messaging service";
                case "sleep":
                    if (this.stopped)
                        return "already sleeping";
                    this.instrumentation.CallActivityOnPause(this.activity);
                    this.instrumentation.CallActivityOnStop(this.activity);
                    this.stopped = true;
                    return "sleeping";
                case "resume":
                    if (!this.stopped)
                        return "not sleeping";
                    this.stopped = false;
                    this.instrumentation.CallActivityOnRestart(this.activity);
                    this.instrumentation.CallActivityOnStart(this.activity);
                    this.instrumentation.CallActivityOnResume(this.activity);
                    return "resumed";
                default:
                    return "unknown command: " + verb + Environment.NewLine + Program.Usage;
            }
        }

        /// <summary>
        /// The user answers the system's dialog for the app's last request for an activity result: a
        /// request to make the phone discoverable, when allowed, makes it discoverable for the duration
        /// asked, which is the result; other requests are answered Ok or Canceled.
        /// </summary>
        private string AnswerActivityRequest(bool allow)
        {
            KeyValuePair<int, Intent> request = this.activity.PendingActivityResults.LastOrDefault();
            if (request.Value == null)
                return "error: the app waits for no activity result";
            Result result = allow ? Result.Ok : Result.Canceled;
            if (allow && request.Value.Action == BluetoothAdapter.ActionRequestDiscoverable)
            {
                BluetoothAdapter.DefaultAdapter.ScanMode = ScanMode.ConnectableDiscoverable;
                result = (Result)request.Value.GetIntExtra(BluetoothAdapter.ExtraDiscoverableDuration, 120);
            }
            this.instrumentation.CallActivityOnActivityResult(this.activity, request.Key, result, null);
            return $"activity result delivered: {request.Value.Action} -> {(allow ? "allowed" : "denied")}";
        }

        private string DeliverIntent(string uri)
        {
            Intent intent = new Intent(Intent.ActionView, Android.Net.Uri.Parse(uri));
            intent.ComponentType = this.activity.GetType();
            intent.Component = new ComponentName(this.packageName, this.activity.GetType().FullName);
            // The link always reaches the running activity's OnNewIntent, whatever its launch mode
            // or intent filters, unlike Android, which resolves a VIEW intent by the manifest's
            // filters and, for a standard launch mode, creates a new activity instance.
            this.instrumentation.CallActivityOnNewIntent(this.activity, intent);
            return "intent delivered: " + uri;
        }

        /// <summary>
        /// An NFC Forum URI record (well-known type "U"), as a YubiKey sends its one-time password:
        /// the first byte abbreviates "https://" (4) or "http://" (3).
        /// </summary>
        private static NdefRecord UriRecord(string uri)
        {
            byte code = uri.StartsWith("https://") ? (byte)4 : uri.StartsWith("http://") ? (byte)3 : (byte)0;
            string rest = uri.Substring(code == 4 ? 8 : code == 3 ? 7 : 0);
            return new NdefRecord(1, new[] { (byte)'U' }, new byte[0], new[] { code }.Concat(Encoding.UTF8.GetBytes(rest)).ToArray());
        }

        /// <summary>
        /// The user at the sign-in page the app opened (in its web view on screen, else in the other app the
        /// launcher opened): "signin [loginName]" completes it, "signin cancel" cancels it. The page's answer
        /// sends the browser on to the app's callback, which goes back to the web view, or to the app as an intent.
        /// </summary>
        private string SignIn(string rest)
        {
            WebView webView = this.OnMain(() => this.Screen().Select(n => n.Element).OfType<WebView>().FirstOrDefault(w => w.Source is UrlWebViewSource), null);
            string page = webView != null ? ((UrlWebViewSource)webView.Source).Url : this.lastOpened?.ToString();
            if (page == null)
                return "error: the app opened no sign-in page";
            int query = page.IndexOf('?');
            string url = rest == "cancel"
                ? (query < 0 ? page + "/Cancel" : page.Substring(0, query) + "/Cancel" + page.Substring(query))
                : rest.Length == 0 ? page : page + (query < 0 ? "?" : "&") + "loginName=" + Uri.EscapeDataString(rest);
            using (System.Net.Http.HttpClient client = new System.Net.Http.HttpClient(new System.Net.Http.HttpClientHandler { AllowAutoRedirect = false }))
            {
                System.Net.Http.HttpResponseMessage response = client.GetAsync(url).Result;
                string next = response.Headers.Location?.OriginalString;
                if (next == null)
                    return $"sign-in page answered {(int)response.StatusCode}: {response.Content.ReadAsStringAsync().Result}";
                if (webView == null)
                    return this.DeliverIntent(next);
                this.OnMain(() =>
                {
                    ((IWebViewController)webView).SendNavigating(new WebNavigatingEventArgs(WebNavigationEvent.NewPage, webView.Source, next));
                    return true;
                }, false);
                return "web view goes to: " + next;
            }
        }

        private Android.Service.Notification.StatusBarNotification[] PostedNotifications()
        {
            NotificationManager manager = (NotificationManager)Android.App.Application.Context.GetSystemService(Context.NotificationService);
            return manager.GetActiveNotifications();
        }

        // ------------------------------------------------------------------ installing and launching

        /// <summary>
        /// The assets folder beside the program; when the backend runs on another port than the one
        /// the app's configuration names, a copy with that port is installed in the data folder.
        /// </summary>
        private string InstallAssets()
        {
            string assets = Path.Combine(AppContext.BaseDirectory, "Assets");
            string address = "127.0.0.1:" + this.options.Port;
            if (address == DefaultBackendAddress || !Directory.Exists(assets))
                return assets;
            string installed = Path.Combine(this.options.DataDirectory, "installed-assets");
            foreach (string file in Directory.GetFiles(assets, "*", SearchOption.AllDirectories))
            {
                string target = Path.Combine(installed, Path.GetRelativePath(assets, file));
                Directory.CreateDirectory(Path.GetDirectoryName(target));
                if (file.EndsWith(".json", StringComparison.OrdinalIgnoreCase) || file.EndsWith(".xml", StringComparison.OrdinalIgnoreCase))
                    File.WriteAllText(target, File.ReadAllText(file).Replace(DefaultBackendAddress, address));
                else
                    File.Copy(file, target, true);
            }
            return installed;
        }

        /// <summary>The activity whose intent filter takes MAIN with LAUNCHER; "ns.Class" names the type Ns.Class in assembly Ns.</summary>
        private static Type FindLauncherActivity(XElement manifest)
        {
            XElement launcher = manifest.Descendants("activity").FirstOrDefault(a => a.Elements("intent-filter").Any(f =>
                f.Elements("action").Any(x => (string)x.Attribute(AndroidName) == Intent.ActionMain) &&
                f.Elements("category").Any(x => (string)x.Attribute(AndroidName) == Intent.CategoryLauncher)));
            string name = (string)launcher?.Attribute(AndroidName) ?? throw new InvalidOperationException("The manifest names no launcher activity");
            string assemblyName = name.Substring(0, name.LastIndexOf('.'));
            foreach (string file in Directory.GetFiles(AppContext.BaseDirectory, "*.dll"))
            {
                if (!string.Equals(Path.GetFileNameWithoutExtension(file), assemblyName, StringComparison.OrdinalIgnoreCase))
                    continue;
                Type type = Assembly.Load(AssemblyName.GetAssemblyName(file)).GetTypes().FirstOrDefault(t => string.Equals(t.FullName, name, StringComparison.OrdinalIgnoreCase));
                if (type != null)
                    return type;
            }
            throw new InvalidOperationException($"The launcher activity {name} is not in the app");
        }

        private static RemoteMessage BuildMessage(string json)
        {
            RemoteMessage.Builder builder = new RemoteMessage.Builder("fcm");
            using (JsonDocument document = JsonDocument.Parse(json))
            {
                JsonElement root = document.RootElement;
                bool structured = root.TryGetProperty("data", out JsonElement data) | root.TryGetProperty("notification", out JsonElement notification);
                foreach (JsonProperty pair in (structured ? data : root).ValueKind == JsonValueKind.Object ? (structured ? data : root).EnumerateObject() : Enumerable.Empty<JsonProperty>())
                    builder.AddData(pair.Name, pair.Value.ValueKind == JsonValueKind.String ? pair.Value.GetString() : pair.Value.GetRawText());
                if (notification.ValueKind == JsonValueKind.Object)
                    builder.SetNotification(Text(notification, "title"), Text(notification, "body"));
                if (root.TryGetProperty("from", out JsonElement from))
                    builder.SetFrom(from.GetString());
                if (root.TryGetProperty("messageId", out JsonElement messageId))
                    builder.SetMessageId(messageId.GetString());
            }
            return builder.Build();
        }

        private static string Text(JsonElement element, string name)
        {
            return element.TryGetProperty(name, out JsonElement value) ? value.GetString() : null;
        }

        // ------------------------------------------------------------------ main thread

        /// <summary>Runs the function on the app's main thread; if the thread does not get to it in time, gives the fallback.</summary>
        private T OnMain<T>(Func<T> function, T fallback)
        {
            T result = fallback;
            Exception error = null;
            ManualResetEventSlim done = new ManualResetEventSlim(false);
            new Handler(Looper.MainLooper).Post(() =>
            {
                try
                {
                    result = function();
                }
                catch (Exception e)
                {
                    error = e;
                }
                finally
                {
                    done.Set();
                }
            });
            if (!done.Wait(TimeSpan.FromSeconds(15)))
                return fallback;
            if (error != null)
                System.Runtime.ExceptionServices.ExceptionDispatchInfo.Capture(error).Throw();
            return result;
        }

        /// <summary>Waits until the page has stayed the same for the quiet time (at most the limit) and returns it.</summary>
        private string Settle(TimeSpan quiet, TimeSpan limit)
        {
            Stopwatch total = Stopwatch.StartNew();
            Stopwatch unchanged = Stopwatch.StartNew();
            string last = null;
            while (true)
            {
                Thread.Sleep(100);
                string now = this.Render();
                if (now != last)
                {
                    last = now;
                    unchanged.Restart();
                }
                else if (unchanged.Elapsed >= quiet)
                {
                    return now;
                }
                if (total.Elapsed >= limit)
                    return now;
            }
        }

        // ------------------------------------------------------------------ the screen

        private sealed class Node
        {
            public string Line;
            public Element Element;
            public string AutomationId;
            public string Name;
            public string Text;
            public Func<string> Tap;
            public Func<string, string> TypeInto;
        }

        /// <summary>What is on screen: the top modal page or the main page, open popups on top.</summary>
        private List<Node> Screen()
        {
            List<Node> nodes = new List<Node>();
            Application application = Application.Current;
            Page main = application?.MainPage;
            if (main == null)
            {
                nodes.Add(new Node { Line = "=== (no page) ===" });
                nodes.Add(new Node { Line = EndMarker });
                return nodes;
            }
            IReadOnlyList<Page> modals = main.Navigation.ModalStack;
            Page top = modals.Count > 0 ? modals[modals.Count - 1] : main;
            Page shown = Innermost(top);
            nodes.Add(new Node { Line = $"=== {shown.Title ?? string.Empty} ({shown.GetType().Name}{(modals.Count > 0 ? ", modal" : string.Empty)}){Id(shown)} ===" });
            this.AddPage(top, nodes);
            foreach (Rg.Plugins.Popup.Pages.PopupPage popup in Rg.Plugins.Popup.Services.PopupNavigation.Instance.PopupStack)
            {
                nodes.Add(new Node { Line = $"--- popup {popup.GetType().Name} ---" });
                this.Walk(popup, 0, nodes);
            }
            foreach (PlatformDialog dialog in PlatformDialogs.Open)
            {
                PlatformDialog shownDialog = dialog;
                nodes.Add(new Node { Line = $"--- {dialog.Kind.ToString().ToLowerInvariant()} \"{dialog.Title}\" ---" });
                if (!string.IsNullOrEmpty(dialog.Message))
                    nodes.Add(new Node { Line = $"Message \"{dialog.Message.Replace("\n", "\\n")}\"", Text = dialog.Message });
                if (dialog.Kind == PlatformDialogKind.Prompt)
                    nodes.Add(new Node { Line = $"DialogEntry \"{(string.IsNullOrEmpty(dialog.Text) ? $"({dialog.Placeholder})" : dialog.Text)}\"", AutomationId = "DialogEntry", Text = dialog.Text, TypeInto = text => { shownDialog.Text = text; return "typed into the dialog"; } });
                foreach (string button in dialog.Buttons)
                {
                    string pressed = button;
                    nodes.Add(new Node { Line = $"DialogButton \"{button}\"", Text = button, Tap = () => { shownDialog.Press(pressed); return $"pressed \"{pressed}\""; } });
                }
            }
            nodes.Add(new Node { Line = EndMarker });
            return nodes;
        }

        private static Page Innermost(Page page)
        {
            switch (page)
            {
                case NavigationPage navigation when navigation.CurrentPage != null:
                    return Innermost(navigation.CurrentPage);
                case TabbedPage tabbed when tabbed.CurrentPage != null:
                    return Innermost(tabbed.CurrentPage);
                case FlyoutPage flyout when flyout.Detail != null:
                    return Innermost(flyout.Detail);
                case Shell shell when shell.CurrentPage != null:
                    return Innermost(shell.CurrentPage);
                default:
                    return page;
            }
        }

        private void AddPage(Page page, List<Node> nodes)
        {
            switch (page)
            {
                case FlyoutPage flyout:
                    if (flyout.IsPresented && flyout.Flyout != null)
                    {
                        nodes.Add(new Node { Line = "--- flyout ---" });
                        this.Walk(flyout.Flyout, 0, nodes);
                        nodes.Add(new Node { Line = "--- detail ---" });
                    }
                    if (flyout.Detail != null)
                        this.AddPage(flyout.Detail, nodes);
                    return;
                case NavigationPage navigation:
                    if (navigation.Navigation.NavigationStack.Count > 1)
                        nodes.Add(new Node { Line = $"(navigation: {navigation.Navigation.NavigationStack.Count} pages, back goes to {navigation.Navigation.NavigationStack[navigation.Navigation.NavigationStack.Count - 2].GetType().Name})" });
                    this.AddToolbarItems(navigation, nodes);
                    if (navigation.CurrentPage != null)
                        this.AddPage(navigation.CurrentPage, nodes);
                    return;
                case TabbedPage tabbed:
                    foreach (Page child in tabbed.Children)
                    {
                        Page tab = child;
                        string title = child.Title ?? child.GetType().Name;
                        nodes.Add(new Node
                        {
                            Line = $"Tab{Id(child)} \"{title}\"{(tabbed.CurrentPage == child ? " (selected)" : string.Empty)}",
                            Element = child,
                            AutomationId = child.AutomationId,
                            Text = title,
                            Tap = () => { tabbed.CurrentPage = tab; return "tab selected: " + title; }
                        });
                    }
                    if (tabbed.CurrentPage != null)
                        this.AddPage(tabbed.CurrentPage, nodes);
                    return;
                case Shell shell:
                    if (shell.FlyoutIsPresented)
                    {
                        nodes.Add(new Node { Line = "--- flyout ---" });
                        foreach (ShellItem item in shell.Items)
                        {
                            ShellItem target = item;
                            nodes.Add(new Node { Line = $"FlyoutItem{Id(item)} \"{item.Title}\"", Element = item, AutomationId = item.AutomationId, Text = item.Title, Tap = () => { shell.CurrentItem = target; shell.FlyoutIsPresented = false; return "flyout item: " + target.Title; } });
                        }
                        nodes.Add(new Node { Line = "--- detail ---" });
                    }
                    if (shell.CurrentPage != null)
                        this.AddPage(shell.CurrentPage, nodes);
                    return;
                default:
                    this.AddToolbarItems(page, nodes);
                    this.Walk(page, 0, nodes);
                    return;
            }
        }

        private void AddToolbarItems(Page page, List<Node> nodes)
        {
            foreach (ToolbarItem item in page.ToolbarItems)
            {
                ToolbarItem target = item;
                nodes.Add(new Node
                {
                    Line = $"ToolbarItem{Id(item)} \"{item.Text}\"",
                    Element = item,
                    AutomationId = item.AutomationId,
                    Text = item.Text,
                    Tap = () => { ((IMenuItemController)target).Activate(); return "tapped toolbar item " + target.Text; }
                });
            }
        }

        /// <summary>Adds the element (when it shows text, has an AutomationId or can be tapped) and its visible children.</summary>
        private void Walk(Element element, int depth, List<Node> nodes)
        {
            if (element is VisualElement visual && !visual.IsVisible)
                return;
            (string kind, string text) = Describe(element);
            bool tappable = element is View view && view.GestureRecognizers.OfType<TapGestureRecognizer>().Any();
            int childDepth = depth;
            // The accessibility name (Android's content description) is what a screen reader and UI tests find a view by.
            string name = AutomationProperties.GetName(element);
            if (!(element is Page) && (kind != null || !string.IsNullOrEmpty(element.AutomationId) || !string.IsNullOrEmpty(name) || tappable))
            {
                string line = new string(' ', depth * 2) + (kind ?? element.GetType().Name) + Id(element);
                if (!string.IsNullOrEmpty(name))
                    line += $" (name \"{name}\")";
                if (text != null)
                    line += $" \"{text.Replace("\n", "\\n")}\"";
                if (element is VisualElement ve && !ve.IsEnabled)
                    line += " (disabled)";
                if (tappable)
                    line += " (tap)";
                nodes.Add(new Node { Line = line, Element = element, AutomationId = element.AutomationId, Name = name, Text = text });
                childDepth = depth + 1;
            }

            switch (element)
            {
                case ScrollView scrollView when this.scrolling.TryAdd(scrollView, null):
                    // As the renderer does: a requested scroll is carried out and reported finished.
                    scrollView.ScrollToRequested += (sender, e) => ((IScrollViewController)scrollView).SendScrollFinished();
                    break;
                case ListView listView:
                    {
                        ITemplatedItemsList<Cell> cells = ((ITemplatedItemsView<Cell>)listView).TemplatedItems;
                        for (int i = 0; i < cells.Count; i++)
                        {
                            Cell cell = cells[i];
                            int index = i;
                            if (cell is ViewCell viewCell && viewCell.View != null)
                            {
                                nodes.Add(new Node { Line = new string(' ', childDepth * 2) + $"Item {i}", Element = cell, Tap = () => { listView.NotifyRowTapped(index, cell); return $"tapped item {index}"; } });
                                this.Walk(viewCell.View, childDepth + 1, nodes);
                            }
                            else
                            {
                                nodes.Add(new Node { Line = new string(' ', childDepth * 2) + $"Item {i}", Element = cell, Tap = () => { listView.NotifyRowTapped(index, cell); return $"tapped item {index}"; } });
                                this.Walk(cell, childDepth + 1, nodes);
                            }
                        }
                        return;
                    }
                case ItemsView itemsView:
                    {
                        IEnumerable source = itemsView.ItemsSource;
                        List<object> items = source == null ? new List<object>() : source.Cast<object>().ToList();
                        if (items.Count == 0)
                        {
                            if (itemsView.EmptyView is View emptyView)
                                this.Walk(emptyView, childDepth, nodes);
                            else if (itemsView.EmptyView != null)
                                nodes.Add(new Node { Line = new string(' ', childDepth * 2) + $"Empty \"{itemsView.EmptyView}\"", Text = itemsView.EmptyView.ToString() });
                            return;
                        }
                        for (int i = 0; i < items.Count; i++)
                        {
                            object item = items[i];
                            View itemView = this.ItemView(itemsView, item);
                            Func<string> select = SelectItem(itemsView, item, i);
                            nodes.Add(new Node { Line = new string(' ', childDepth * 2) + $"Item {i}{(itemView == null ? $" \"{item}\"" : string.Empty)}", Element = itemView, Text = itemView == null ? item?.ToString() : null, Tap = select });
                            if (itemView != null)
                                this.Walk(itemView, childDepth + 1, nodes);
                        }
                        return;
                    }
                case Picker _:
                case Cell _:
                    return;
            }

            foreach (Element child in element.LogicalChildren.ToList())
                this.Walk(child, childDepth, nodes);
        }

        private static (string kind, string text) Describe(Element element)
        {
            switch (element)
            {
                case Label label:
                    return ("Label", label.FormattedText != null ? string.Concat(label.FormattedText.Spans.Select(s => s.Text)) : label.Text);
                case Button button:
                    // A button that shows only an icon is seen by its icon, as an image button is.
                    return ("Button", string.IsNullOrEmpty(button.Text) && button.ImageSource != null ? Source(button.ImageSource) : button.Text);
                case ImageButton imageButton:
                    return ("ImageButton", Source(imageButton.Source));
                case Entry entry:
                    return ("Entry", entry.IsPassword && !string.IsNullOrEmpty(entry.Text) ? new string('*', entry.Text.Length) : (string.IsNullOrEmpty(entry.Text) ? (string.IsNullOrEmpty(entry.Placeholder) ? string.Empty : $"({entry.Placeholder})") : entry.Text));
                case Editor editor:
                    return ("Editor", editor.Text ?? string.Empty);
                case SearchBar searchBar:
                    return ("SearchBar", searchBar.Text ?? string.Empty);
                case Picker picker:
                    return ("Picker", picker.SelectedIndex >= 0 && picker.SelectedIndex < picker.Items.Count ? picker.Items[picker.SelectedIndex] : $"({picker.Title})");
                case DatePicker datePicker:
                    return ("DatePicker", datePicker.Date.ToString("yyyy-MM-dd"));
                case TimePicker timePicker:
                    return ("TimePicker", timePicker.Time.ToString(@"hh\:mm"));
                case Switch toggle:
                    return ("Switch", toggle.IsToggled ? "on" : "off");
                case CheckBox checkBox:
                    return ("CheckBox", checkBox.IsChecked ? "checked" : "unchecked");
                case RadioButton radio:
                    return ("RadioButton", $"{radio.Content} ({(radio.IsChecked ? "checked" : "unchecked")})");
                case ActivityIndicator indicator when indicator.IsRunning:
                    return ("ActivityIndicator", "running");
                case ProgressBar progress:
                    return ("ProgressBar", progress.Progress.ToString("0.##"));
                case Slider slider:
                    return ("Slider", slider.Value.ToString("0.##"));
                case WebView webView:
                    return ("WebView", webView.Source is UrlWebViewSource url ? url.Url : "(html)");
                case TextCell textCell:
                    return ("Cell", string.IsNullOrEmpty(textCell.Detail) ? textCell.Text : textCell.Text + " / " + textCell.Detail);
                case Image image when !string.IsNullOrEmpty(image.AutomationId) || image.GestureRecognizers.Count > 0:
                    return ("Image", Source(image.Source));
                default:
                    return (null, null);
            }
        }

        private static string Source(ImageSource source)
        {
            switch (source)
            {
                case FileImageSource file:
                    return file.File;
                case UriImageSource uri:
                    return uri.Uri?.ToString();
                case FontImageSource font:
                    return font.Glyph;
                default:
                    return source?.GetType().Name;
            }
        }

        private static string Id(Element element)
        {
            return string.IsNullOrEmpty(element.AutomationId) ? string.Empty : $" [{element.AutomationId}]";
        }

        /// <summary>The view an item of a CollectionView or CarouselView shows, made from its template once and kept.</summary>
        private View ItemView(ItemsView itemsView, object item)
        {
            DataTemplate template = itemsView.ItemTemplate;
            if (template is DataTemplateSelector selector)
                template = selector.SelectTemplate(item, itemsView);
            if (template == null || item == null)
                return null;
            Dictionary<object, View> views = this.itemViews.GetOrCreateValue(itemsView);
            if (!views.TryGetValue(item, out View view))
            {
                object content = template.CreateContent();
                view = content as View ?? (content as ViewCell)?.View;
                if (view == null)
                    return null;
                view.BindingContext = item;
                view.Parent = itemsView;
                views[item] = view;
            }
            return view;
        }

        private static Func<string> SelectItem(ItemsView itemsView, object item, int index)
        {
            return () =>
            {
                switch (itemsView)
                {
                    case SelectableItemsView selectable when selectable.SelectionMode == SelectionMode.Multiple:
                        if (!selectable.SelectedItems.Contains(item))
                            selectable.SelectedItems.Add(item);
                        return $"selected item {index}";
                    case SelectableItemsView selectable when selectable.SelectionMode == SelectionMode.Single:
                        selectable.SelectedItem = item;
                        return $"selected item {index}";
                    case CarouselView carousel:
                        carousel.CurrentItem = item;
                        return $"showing item {index}";
                    default:
                        return $"item {index} cannot be selected";
                }
            };
        }

        private Node Find(string target)
        {
            List<Node> nodes = this.Screen().Where(n => n.Element != null || n.Tap != null || n.TypeInto != null).ToList();
            // While a dialog is open, only the dialog can be touched.
            if (PlatformDialogs.Open.Count > 0)
                nodes = nodes.Where(n => n.Element == null).ToList();
            return nodes.FirstOrDefault(n => n.AutomationId == target)
                ?? nodes.FirstOrDefault(n => n.AutomationId != null && n.AutomationId.EndsWith("." + target, StringComparison.Ordinal))
                ?? nodes.FirstOrDefault(n => n.Name == target)
                ?? nodes.FirstOrDefault(n => n.Name != null && n.Name.EndsWith("." + target, StringComparison.Ordinal))
                ?? nodes.FirstOrDefault(n => n.Text == target)
                ?? nodes.FirstOrDefault(n => n.Text != null && string.Equals(n.Text.Trim(), target.Trim(), StringComparison.OrdinalIgnoreCase))
                ?? nodes.FirstOrDefault(n => n.Text != null && target.Length > 0 && n.Text.IndexOf(target, StringComparison.OrdinalIgnoreCase) >= 0);
        }

        // ------------------------------------------------------------------ touch and keyboard

        /// <summary>Taps the view: the first of it and its parents that takes a tap gets it.</summary>
        private string Tap(string target)
        {
            Node node = this.Find(target) ?? throw new InvalidOperationException($"nothing on screen is \"{target}\"");
            if (node.Tap != null)
                return node.Tap();
            for (Element element = node.Element; element != null; element = element.Parent)
            {
                if (element is VisualElement visual && !visual.IsEnabled)
                    return $"not tapped: {Describe(element).kind ?? element.GetType().Name} is disabled";
                switch (element)
                {
                    case Button button:
                        button.SendClicked();
                        return $"tapped Button \"{Describe(button).text}\"";
                    case ImageButton imageButton:
                        imageButton.SendClicked();
                        return "tapped ImageButton" + Id(imageButton);
                    case Switch toggle:
                        toggle.IsToggled = !toggle.IsToggled;
                        return "switch " + (toggle.IsToggled ? "on" : "off");
                    case CheckBox checkBox:
                        checkBox.IsChecked = !checkBox.IsChecked;
                        return "checkbox " + (checkBox.IsChecked ? "checked" : "unchecked");
                    case RadioButton radio:
                        radio.IsChecked = true;
                        return "radio button checked";
                    case View view when view.GestureRecognizers.OfType<TapGestureRecognizer>().Any():
                        foreach (TapGestureRecognizer recognizer in view.GestureRecognizers.OfType<TapGestureRecognizer>().ToList())
                            recognizer.SendTapped(view);
                        return $"tapped {view.GetType().Name}{Id(view)}";
                    case Cell cell when cell.Parent is ListView listView:
                        {
                            ITemplatedItemsList<Cell> cells = ((ITemplatedItemsView<Cell>)listView).TemplatedItems;
                            for (int i = 0; i < cells.Count; i++)
                            {
                                if (cells[i] == cell)
                                {
                                    listView.NotifyRowTapped(i, cell);
                                    return $"tapped item {i}";
                                }
                            }
                            break;
                        }
                    case View itemView when itemView.Parent is ItemsView itemsView:
                        return SelectItem(itemsView, itemView.BindingContext, -1)();
                }
            }
            return $"nothing takes a tap on \"{target}\"";
        }

        /// <summary>Types into an entry, editor, search bar or picker: the text is set (a picker selects the item with that text) and the input completed.</summary>
        private string Type(string target, string text)
        {
            Node node = this.Find(target) ?? throw new InvalidOperationException($"nothing on screen is \"{target}\"");
            if (node.TypeInto != null)
                return node.TypeInto(text);
            switch (node.Element)
            {
                case Entry entry:
                    entry.Focus();
                    entry.Text = text;
                    entry.SendCompleted();
                    entry.Unfocus();
                    return "typed into Entry" + Id(entry);
                case Editor editor:
                    editor.Focus();
                    editor.Text = text;
                    editor.SendCompleted();
                    editor.Unfocus();
                    return "typed into Editor" + Id(editor);
                case SearchBar searchBar:
                    searchBar.Text = text;
                    searchBar.OnSearchButtonPressed();
                    return "searched " + text;
                case Picker picker:
                    int index = picker.Items.IndexOf(text);
                    if (index < 0)
                        return $"error: the picker has no item \"{text}\" (items: {string.Join(", ", picker.Items)})";
                    picker.SelectedIndex = index;
                    return "picked " + text;
                default:
                    return $"error: \"{target}\" is not a text field";
            }
        }

        private string OpenFlyout()
        {
            Page main = Application.Current?.MainPage;
            for (Page page = main; page != null;)
            {
                switch (page)
                {
                    case FlyoutPage flyout:
                        flyout.IsPresented = true;
                        return "flyout opened";
                    case Shell shell:
                        shell.FlyoutIsPresented = true;
                        return "flyout opened";
                    case NavigationPage navigation:
                        page = navigation.CurrentPage;
                        break;
                    case TabbedPage tabbed:
                        page = tabbed.CurrentPage;
                        break;
                    default:
                        page = null;
                        break;
                }
            }
            return "the page has no flyout";
        }
    }
}
