// Stand-in for Xamarin.Forms.Platform.Android: Forms.Init and the Android platform services (main thread, timers, sizes, resources).
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.IsolatedStorage;
using System.Net.Http;
using System.Reflection;
using System.Security.Cryptography;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using Android.Content;
using Android.OS;
using Xamarin.Forms.Internals;

namespace Xamarin.Forms
{
    public static class Forms
    {
        public static bool IsInitialized { get; private set; }

        /// <summary>
        /// Sets up Forms for the activity: the platform services (main thread queue, timers, named
        /// sizes and colours), the device info and idiom, and the system resources provider.
        /// </summary>
        public static void Init(Context activity, Bundle bundle)
        {
            Device.PlatformServices = new Platform.Android.AndroidPlatformServices(activity);
            // Idiom and flow direction are fixed here. Xamarin.Forms picks Tablet on devices whose
            // smallest screen width is at least 600 dp, and takes the layout direction from the
            // device configuration.
            Device.SetIdiom(TargetIdiom.Phone);
            Device.SetFlowDirection(FlowDirection.LeftToRight);
            if (Device.info == null)
                Device.Info = new Platform.Android.AndroidDeviceInfo();
            if (!IsInitialized)
            {
                DependencyService.Register<ISystemResourcesProvider, Platform.Android.ResourcesProvider>();
                Registrar.RegisterAll(new Type[0]);
            }
            IsInitialized = true;
        }
    }
}

namespace Xamarin.Forms.Platform.Android
{
    /// <summary>A phone screen of 411 x 891 dp at 2.625 pixels per dp (1080 x 2340 pixels), held upright.</summary>
    internal sealed class AndroidDeviceInfo : DeviceInfo
    {
        public AndroidDeviceInfo()
        {
            this.CurrentOrientation = DeviceOrientation.Portrait;
        }

        /// <summary>
        /// Fixed sizes and a fixed portrait orientation. Xamarin.Forms reads these from the display
        /// metrics and updates the orientation when the device rotates.
        /// </summary>
        public override Size PixelScreenSize => new Size(1080, 2340);

        public override Size ScaledScreenSize => new Size(1080 / 2.625, 2340 / 2.625);

        public override double ScalingFactor => 2.625;
    }

    /// <summary>Device.PlatformServices on the stand-in Android: the main thread is Android's main looper.</summary>
    internal sealed class AndroidPlatformServices : IPlatformServices
    {
        private static readonly HttpClient Http = new HttpClient();

        private readonly Context context;

        public AndroidPlatformServices(Context context)
        {
            this.context = context;
        }

        public bool IsInvokeRequired => !Looper.MainLooper.IsCurrentThread;

        /// <summary>
        /// Always Light. Xamarin.Forms on Android reports Dark when the configuration's night mode
        /// is on.
        /// </summary>
        public OSAppTheme RequestedTheme => OSAppTheme.Light;

        public string RuntimePlatform => Device.Android;

        public void BeginInvokeOnMainThread(Action action)
        {
            new Handler(Looper.MainLooper).Post(action);
        }

        public Ticker CreateTicker()
        {
            return new StandInTicker();
        }

        public Assembly[] GetAssemblies()
        {
            return AppDomain.CurrentDomain.GetAssemblies();
        }

        public string GetHash(string input)
        {
            return this.GetMD5Hash(input);
        }

        public string GetMD5Hash(string input)
        {
            byte[] bytes = MD5.HashData(Encoding.UTF8.GetBytes(input));
            return Convert.ToHexString(bytes).ToLowerInvariant();
        }

        /// <summary>The sizes (sp) Forms uses on Android.</summary>
        public double GetNamedSize(NamedSize size, Type targetElementType, bool useOldSizes)
        {
            switch (size)
            {
                case NamedSize.Default:
                    if (typeof(Entry).IsAssignableFrom(targetElementType) || typeof(Editor).IsAssignableFrom(targetElementType) || typeof(SearchBar).IsAssignableFrom(targetElementType))
                        return 18;
                    return 14;
                case NamedSize.Micro:
                    return 10;
                case NamedSize.Small:
                    return 14;
                case NamedSize.Medium:
                    return 17;
                case NamedSize.Large:
                    return 22;
                case NamedSize.Body:
                    return 16;
                case NamedSize.Caption:
                    return 12;
                case NamedSize.Header:
                    return 96;
                case NamedSize.Subtitle:
                    return 16;
                case NamedSize.Title:
                    return 24;
                default:
                    throw new ArgumentOutOfRangeException(nameof(size));
            }
        }

        /// <summary>Android's named system colours; other names give Color.Default.</summary>
        public Color GetNamedColor(string name)
        {
            switch (name)
            {
                case NamedPlatformColor.BackgroundDark:
                case NamedPlatformColor.Black:
                    return Color.FromHex("#FF000000");
                case NamedPlatformColor.BackgroundLight:
                case NamedPlatformColor.White:
                    return Color.FromHex("#FFFFFFFF");
                case NamedPlatformColor.DarkerGray:
                    return Color.FromHex("#FFAAAAAA");
                case NamedPlatformColor.HoloBlueBright:
                    return Color.FromHex("#FF00DDFF");
                case NamedPlatformColor.HoloBlueDark:
                    return Color.FromHex("#FF0099CC");
                case NamedPlatformColor.HoloBlueLight:
                    return Color.FromHex("#FF33B5E5");
                case NamedPlatformColor.HoloGreenDark:
                    return Color.FromHex("#FF669900");
                case NamedPlatformColor.HoloGreenLight:
                    return Color.FromHex("#FF99CC00");
                case NamedPlatformColor.HoloOrangeDark:
                    return Color.FromHex("#FFFF8800");
                case NamedPlatformColor.HoloOrangeLight:
                    return Color.FromHex("#FFFFBB33");
                case NamedPlatformColor.HoloPurple:
                    return Color.FromHex("#FFAA66CC");
                case NamedPlatformColor.HoloRedDark:
                    return Color.FromHex("#FFCC0000");
                case NamedPlatformColor.HoloRedLight:
                    return Color.FromHex("#FFFF4444");
                case NamedPlatformColor.Transparent:
                    return Color.Transparent;
                default:
                    return Color.Default;
            }
        }

        public async Task<Stream> GetStreamAsync(Uri uri, CancellationToken cancellationToken)
        {
            HttpResponseMessage response = await Http.GetAsync(uri, cancellationToken).ConfigureAwait(false);
            if (!response.IsSuccessStatusCode)
            {
                Log.Warning("HTTP Request", $"Could not retrieve {uri}, status code {response.StatusCode}");
                return null;
            }
            return await response.Content.ReadAsStreamAsync().ConfigureAwait(false);
        }

        public IIsolatedStorageFile GetUserStoreForApplication()
        {
            return new IsolatedStorageFileWrapper(IsolatedStorageFile.GetUserStoreForApplication());
        }

        /// <summary>Asks Android to open the address: an ACTION_VIEW intent, recorded in IntentLog.</summary>
        public void OpenUriAction(Uri uri)
        {
            Intent intent = new Intent(Intent.ActionView, global::Android.Net.Uri.Parse(uri.AbsoluteUri));
            intent.SetFlags(ActivityFlags.ClearTop | ActivityFlags.NewTask);
            this.context.StartActivity(intent);
        }

        /// <summary>Runs the callback on the main thread after each interval for as long as it returns true.</summary>
        public void StartTimer(TimeSpan interval, Func<bool> callback)
        {
            Handler handler = new Handler(Looper.MainLooper);
            handler.PostDelayed(() =>
            {
                if (callback())
                    this.StartTimer(interval, callback);
            }, (long)interval.TotalMilliseconds);
        }

        /// <summary>Forms on Android does not quit the app; it only warns.</summary>
        public void QuitApplication()
        {
            Log.Warning(nameof(AndroidPlatformServices), "Platform doesn't implement QuitApp");
        }

        /// <summary>There are no native views: a text view is measured as its characters at half the font size wide and 1.2 lines high.</summary>
        public SizeRequest GetNativeSize(VisualElement view, double widthConstraint, double heightConstraint)
        {
            string text = null;
            double fontSize = 14;
            switch (view)
            {
                case Label label:
                    text = label.Text;
                    fontSize = label.FontSize;
                    break;
                case Button button:
                    text = button.Text;
                    fontSize = button.FontSize;
                    break;
                case Entry entry:
                    text = string.IsNullOrEmpty(entry.Text) ? entry.Placeholder : entry.Text;
                    fontSize = entry.FontSize;
                    break;
                case Editor editor:
                    text = editor.Text;
                    fontSize = editor.FontSize;
                    break;
            }
            if (text == null)
                return new SizeRequest(new Size(0, 0));
            double width = text.Length * fontSize * 0.5;
            double height = fontSize * 1.2;
            if (!double.IsInfinity(widthConstraint) && widthConstraint > 0 && width > widthConstraint)
            {
                height *= Math.Ceiling(width / widthConstraint);
                width = widthConstraint;
            }
            return new SizeRequest(new Size(width, height));
        }

        private sealed class IsolatedStorageFileWrapper : IIsolatedStorageFile
        {
            private readonly IsolatedStorageFile store;

            public IsolatedStorageFileWrapper(IsolatedStorageFile store)
            {
                this.store = store;
            }

            public Task CreateDirectoryAsync(string path)
            {
                this.store.CreateDirectory(path);
                return Task.FromResult(true);
            }

            public Task<bool> GetDirectoryExistsAsync(string path) => Task.FromResult(this.store.DirectoryExists(path));

            public Task<bool> GetFileExistsAsync(string path) => Task.FromResult(this.store.FileExists(path));

            public Task<DateTimeOffset> GetLastWriteTimeAsync(string path) => Task.FromResult(this.store.GetLastWriteTime(path));

            public Task<Stream> OpenFileAsync(string path, FileMode mode, FileAccess access)
            {
                Stream stream = this.store.OpenFile(path, mode, access);
                return Task.FromResult(stream);
            }

            public Task<Stream> OpenFileAsync(string path, FileMode mode, FileAccess access, FileShare share)
            {
                Stream stream = this.store.OpenFile(path, mode, access, share);
                return Task.FromResult(stream);
            }
        }
    }

    /// <summary>Animation frames: about 60 a second while Forms wants them, delivered on the main thread.</summary>
    internal sealed class StandInTicker : Ticker
    {
        private Timer timer;
        private int pending;

        protected override void EnableTimer()
        {
            this.timer?.Dispose();
            // Xamarin.Forms drives frames from a ValueAnimator tied to the display. This stub uses
            // a 16 ms thread-pool timer instead. The pending flag skips a tick while the previous
            // frame is still queued on the main looper, so at most one SendSignals call waits
            // there at a time.
            this.timer = new Timer(_ =>
            {
                if (Interlocked.Exchange(ref this.pending, 1) == 1)
                    return;
                new Handler(Looper.MainLooper).Post(() =>
                {
                    Interlocked.Exchange(ref this.pending, 0);
                    this.SendSignals();
                });
            }, null, 16, 16);
        }

        protected override void DisableTimer()
        {
            this.timer?.Dispose();
            this.timer = null;
        }
    }

    /// <summary>The device styles (Device.Styles keys) from Android's text appearances.</summary>
    internal sealed class ResourcesProvider : ISystemResourcesProvider
    {
        private ResourceDictionary dictionary;

        public IResourceDictionary GetSystemResources()
        {
            if (this.dictionary == null)
            {
                this.dictionary = new ResourceDictionary
                {
                    [Device.Styles.TitleStyleKey] = LabelStyle(22),
                    [Device.Styles.SubtitleStyleKey] = LabelStyle(18),
                    [Device.Styles.BodyStyleKey] = LabelStyle(14),
                    [Device.Styles.CaptionStyleKey] = LabelStyle(12),
                    [Device.Styles.ListItemTextStyleKey] = LabelStyle(16),
                    [Device.Styles.ListItemDetailTextStyleKey] = LabelStyle(14)
                };
            }
            return this.dictionary;
        }

        private static Style LabelStyle(double fontSize)
        {
            Style style = new Style(typeof(Label));
            style.Setters.Add(new Setter { Property = Label.FontSizeProperty, Value = fontSize });
            return style;
        }
    }
}
