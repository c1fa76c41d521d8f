/*
 * Hosts the Android entry activity. On creation it initializes Xamarin.Forms and its plugins,
 * reads the app configuration, sets up logging, crash hooks, App Center and NFC dispatch, and then
 * hands the UI to LoadApplication. The core, the UI and the ApplicationCreated flag are static, so
 * they are built once per process and a recreated activity reuses them. Later intents arrive
 * through OnNewIntent, which sends view links to HandleDeepLink, main-action local notifications
 * to the core's workspace, and NFC tag intents to the native NFC manager. NFC foreground dispatch
 * is turned on in OnResume and off in OnPause, and OnActivityResult completes pending Bluetooth
 * and uninstall waits by request code.
 */
using SharedCore.Device;
using SharedCore.Logging;
using SharedCore.Helpers;
using Android.Content;
using Android.Content.PM;
using Android.OS;
using Android.Runtime;
using RalriTra;
using RalriTra.ApplicationConfiguration;
using Xamarin.Essentials;
using Xamarin.Forms;
using QuabeLio;
using SharedCore.Response;
using TellaRen;
using TellaRen.Analytics;
using TellaRen.Configuration;
using TellaRen.Request;
using RalriTra.Helpers;
using System;
using SharedCore.ApplicationConfiguration;
using System.Threading.Tasks;
using Android.Provider;
using Android.App;
using RalriTra.Device;
using Android.Webkit;
using System.Collections.Generic;
using SharedCore.Notifications;
using Rg.Plugins.Popup;
using Xamarin.Forms.Platform.Android;
using DalviDex.Bluetooth.Android;
using FFImageLoading.Forms.Platform;
using Android.Gms.Common;
using Microsoft.AppCenter;
using Microsoft.AppCenter.Crashes;
using Microsoft.AppCenter.Analytics;
using AndroidX.LocalBroadcastManager.Content;
using System.Diagnostics;
using Plugin.CurrentActivity;
using RalriTra.Nfc;
using Android.Nfc;

namespace RalteVia
{
    /// <summary>
    /// This is our Main Entry of the Renrito Device App, it loads the necessary cores to give the user a nice User interface.
    /// QuabeLio is the actual User interface that aims to be easy and slick to use for the End-Customers needs in the care sector.
    /// TellaRen is the actual buisness logic, and code that handles all the necessary API calls towards our backend.
    /// SharedCore is a library that has the propose of distributing deeper logic of the DalviDex solution, however it has also very central configuration models for our app.
    /// RalriTra Acts as a bridge between the Native OS and the cores, mostly handling concurrency and other platform specific code that the cores lack.
    /// 
    /// NLog is our logging framework.
    /// </summary>
    [IntentFilter(new[] { Intent.ActionView },
        AutoVerify = true,
        DataScheme = "https",
        DataHosts = new[] { "apps.dev.carelink.example", "apps.prod.carelink.example" },
            // deep link URL path as provided by Merchant
        DataPaths = new[] { "/homecare/client/locks", "/client/locks" },
        DataPathPrefix = "/*",
        Categories = new[] { Intent.CategoryDefault, Intent.CategoryBrowsable }
    )]
    [IntentFilter(new[] { Intent.ActionView },
        Categories = new[] { Intent.CategoryBrowsable, Intent.CategoryDefault },
        DataScheme = "dalvidex",
            // deep link URL path as provided by Merchant
        AutoVerify = true)]
    public class MainActivity : FormsAppCompatActivity
    {
        // Request code that OnActivityResult matches; a result with this code completes
        // BluetoothManager's pending discoverable wait with true unless the user canceled.
        private const int EnableBluetoothDiscoverableRequestCode = 40;

        private readonly string DEBUG_TAG = nameof(MainActivity);

        // Set to true at the end of OnCreate and never reset here. Logging setup and
        // exception-hook registration therefore run only on the first creation in a process, and
        // later activity instances do not attach a second set of handlers.
        internal static bool ApplicationCreated { get; set; } = false;

        // Assigned in OnCreate to the most recently created instance; nothing here clears it when
        // the activity is destroyed.
        internal static MainActivity CurrentActivity { get; private set; }

        // Static so it outlives a single activity instance; OnCreate builds it only when null.
        // OnNewIntent, OnActivityResult and HandleDeepLink treat it as possibly null.
        internal static RenritoPhoneCoreApi RenritoCore { get; private set; } = null;

        // Built from RenritoCore in OnCreate only when null and then passed to LoadApplication;
        // its DeepLinkManager receives both launch-time links and links that arrive later.
        internal static HomeCareUI RenritoUI { get; private set; } = null;

        // Stays null when no adapter is obtained, and OnPause and OnResume check for null before
        // toggling foreground dispatch.
        private NfcAdapter NFCDevice = null;
        // Fetched once per activity instance in OnCreate; OnNewIntent hands scanned tags to it.
        private  NativeNfcManager NFCManager;
        // OnCreate builds these filters and the pending intent together, and OnResume passes both
        // to EnableForegroundDispatch so that tag scans return to this activity through
        // OnNewIntent.
        private Android.Content.IntentFilter[]? nfcIntentFiltersArray;
        private PendingIntent? nfcPendingIntent;

        protected override void OnCreate(Bundle savedInstanceState)
        {
            // These layout resources are set before any Forms setup, so the toolbar and tab
            // layouts are known when the Forms application is loaded.
            ToolbarResource = Resource.Layout.toolbar;
            TabLayoutResource = Resource.Layout.tabs;

            base.OnCreate(savedInstanceState);
            // Forms and Essentials are initialized before the plugin, configuration and UI code
            // below, which relies on them.
            Xamarin.Forms.Forms.Init(this, savedInstanceState);
            Xamarin.Essentials.Platform.Init(this, savedInstanceState);

            Logger.Info(nameof(MainActivity), "OnCreate called, App is being created.");

            CurrentActivity = this;

            CrossCurrentActivity.Current.Init(this, savedInstanceState);
            Popup.Init(this);
            VersionTracking.Track();
            SharedEssentials.RegisterEssentials();

            /// Pre bind Android Bluetooth device support to the BP SDK.
            // This is needed to be able to call downstream BP capable code
            BluetoothManager.Register();

            // Read the application configuration from the android assets folder
            ConfigurationManager<DalviDexConfiguration> configManager = new ConfigurationManager<DalviDexConfiguration>(new AndroidConfigurationStreamProviderFactory(() => this));
            // The configuration is read on every OnCreate, including recreations, because logging,
            // App Center, Firebase and core creation all take values from it. configManager itself
            // is also handed to a new RenritoCore.
            DalviDexConfiguration configuration = ConfigurationReader.ReadAppConfig<DalviDexConfiguration>(configManager);

            

            // Only the first creation in a process sets up NLog and attaches the global exception
            // handlers. Without this guard, each recreated activity would add another set of
            // handlers that log and shut down NLog.
            if (!ApplicationCreated)
            {
                // The custom target type is registered under the name Lighthouse before
                // Logger.Setup runs, so NLog already knows that name.
                NLog.Config.ConfigurationItemFactory.Default.Targets.RegisterDefinition("Lighthouse", typeof(SharedCore.Logging.Lighthouse.LighthouseNLogTarget));

                SharedCore.Logging.Logger.Setup();

                // When this setting is on, messages the shared logger hands to ExternalLogger are
                // also written to the console.
                if (configuration.Logging.UseExternalLogger)
                {
                    SharedCore.Logging.Logger.ExternalLogger = new Action<string>((string message) =>
                    {
                        System.Console.WriteLine(message);
                    });
                }

                // Together these three handlers cover exceptions on managed threads, exceptions
                // raised through the Android runtime, and faulted tasks whose exceptions were
                // never observed.
                AppDomain.CurrentDomain.UnhandledException += CurrentDomain_UnhandledException;
                AndroidEnvironment.UnhandledExceptionRaiser += AndroidEnvironment_UnhandledExceptionRaiser;
                TaskScheduler.UnobservedTaskException += TaskScheduler_UnobservedTaskException;

                Logger.Info(DEBUG_TAG, $"Start logging to: {LogFiles.GetLogFilePath(LogFileType.Normal)}");
            }

            // App Center is started with the Analytics and Crashes services and then switched on
            // or off by the configured flag. SetEnabledAsync is not awaited, so OnCreate continues
            // before the switch finishes.
            AppCenter.Start(configuration.AppCenter.ApiKey, typeof(Analytics), typeof(Crashes));
            AppCenter.SetEnabledAsync(configuration.AppCenter.Enabled);
            NativeAnalyticsHelper.AttachErrorLogsCallback();

            /*
 * Get application version information and use it to build the app id
 */
            string _applicationVersion = string.Empty;
            // The version name and long version code default to an empty string and zero when the
            // package manager, package name or package info is missing. They are later joined into
            // the app id: name 2.4.1 and code 2041 give 2.4.1.2041, while the defaults give .0.
            long _buildVersion = 0L;
            Context context = Android.App.Application.Context;
            PackageManager? packageManager = context?.PackageManager;
            if (packageManager != null)
            {
                String? packageName = context?.PackageName;
                if (packageName != null)
                {
                    PackageInfo? packageInfo = packageManager?.GetPackageInfo(packageName, 0);
                    if (packageInfo != null)
                    {
                        _applicationVersion = packageInfo?.VersionName ?? string.Empty;
                        _buildVersion = (long)packageInfo?.LongVersionCode;
                    }
                }
            }

            // The NFC manager and the adapter are fetched only when this instance does not hold
            // them yet.
            if (NFCManager == null)
            {
                    NFCManager = NativeNfcHelper.GetNativeNfcManager();
            }

            if (NFCDevice == null)
            {
                    NFCDevice = NativeNfcHelper.GetNfcAdapter(Application);
                    nfcIntentFiltersArray = NativeNfcHelper.GetNfcIntentFiltersArray();

                    // SingleTop and BroughtToFront make a tag intent reuse the running activity,
                    // so scans reach OnNewIntent instead of starting a new instance.
                    Intent? nfcIntent = new Intent(this, GetType()).AddFlags(ActivityFlags.SingleTop | ActivityFlags.BroughtToFront);


                    PendingIntentFlags pendingFlags = default;
                    // Above API level R, a pending intent must state its mutability. Mutable lets
                    // the system add the tag extras that OnNewIntent reads, and on older versions
                    // no flag is set.
                    if (Build.VERSION.SdkInt > BuildVersionCodes.R)
                        pendingFlags |= PendingIntentFlags.Mutable;

                    nfcPendingIntent = PendingIntent.GetActivity(this, 0, nfcIntent, pendingFlags);
            }


            CachedImageRenderer.Init(false);

            var dalvidexBroadCastReceiver = new DalviDexBroadcastReceiver();

            // A single receiver instance is registered through the local broadcast manager for
            // both the service start and the service stop request actions.
            LocalBroadcastManager.GetInstance(this).RegisterReceiver(dalvidexBroadCastReceiver, new Android.Content.IntentFilter(DalviDexBroadcastReceiverContract.REQUEST_SERVICE_START));
            LocalBroadcastManager.GetInstance(this).RegisterReceiver(dalvidexBroadCastReceiver, new Android.Content.IntentFilter(DalviDexBroadcastReceiverContract.REQUEST_SERVICE_STOP));
            FirebaseHelper.RegisterFirebase(configuration); //Register Google Firebase (Cloud Messaging) for normal push notifications

            // The core is created only when none exists. Its app id joins version name and build
            // code with a dot, and the same id is passed to the analytics object.
            if (RenritoCore == null)
            {
                Logger.Info(nameof(MainActivity), $"OnCreate called, No Renrito Core found, creating new");
                string appId = string.Format("{0}.{1}", _applicationVersion, _buildVersion);
                RenritoCore = new RenritoPhoneCoreApi(appId, new DalviDexAnalytics(appId), configManager, true);
            }
            else
                Logger.Info(nameof(MainActivity), $"OnCreate called, Renrito Core was found, reusing old");

            if (RenritoUI == null)
            {
                Logger.Info(nameof(MainActivity), $"OnCreate called, No Renrito UI found, creating new");
                // The UI is tied to whichever core exists at this point, so the core must already
                // be set.
                RenritoUI = new HomeCareUI(RenritoCore);
            }
            else
                Logger.Info(nameof(MainActivity), $"OnCreate called, Renrito UI was found, reusing old");

            // This call needs the core's analytics, so it comes after RenritoCore is guaranteed to
            // be set.
            NativeAnalyticsHelper.TrackShutdownReason(this, RenritoCore.Analytics);
            /** Check if we have been given permission, and if not request it. */
#pragma warning disable 
            if (Build.VERSION.SdkInt >= BuildVersionCodes.Tiramisu)
            {
                // From Tiramisu on, the notification permission is requested at runtime. The
                // returned task is not awaited, so OnCreate does not wait for the user's answer.
                DevicePermissions.CheckAndRequestNotificationPermissionAsync(true);
            }
#pragma warning restore

#pragma warning disable
            // Cannot check null of the intent, since it is not set in all situations or changed during OnNewIntent
            if (Intent?.Data != null)
            {
                // A link that launched the activity is stored as pending in the UI's deep link
                // manager before LoadApplication runs; links that arrive while the activity is
                // running go through OnNewIntent instead.
                RenritoUI.DeepLinkManager.SetPendingDeepLink(new Uri(Intent?.Data.ToString()));
            }
#pragma warning restore

            Logger.Info(nameof(MainActivity), $"OnCreate called, Calling LoadApplication.");
            // The flag is set before LoadApplication, so a later OnCreate skips the one-time setup
            // even if loading throws.
            ApplicationCreated = true;
            LoadApplication(RenritoUI);
        }

        /// <summary>
        /// Checks whether Google Play Services is available on this device.
        /// </summary>
        /// <returns></returns>
        public bool IsPlayServicesAvailable()
        {
            // Any result other than Success returns false. The log separates a user-resolvable
            // problem, written with the service's own error text, from an unsupported device.
            int resultCode = GoogleApiAvailability.Instance.IsGooglePlayServicesAvailable(this);
            if (resultCode != ConnectionResult.Success)
            {
                if (GoogleApiAvailability.Instance.IsUserResolvableError(resultCode))
                    Logger.Warn(DEBUG_TAG, GoogleApiAvailability.Instance.GetErrorString(resultCode));
                else
                {
                    Logger.Warn(DEBUG_TAG, "This device is not supported");
                }
                return false;
            }
            else
            {
                Logger.Info(DEBUG_TAG, "Google Play Services is available.");
                return true;
            }
        }
        private void AndroidEnvironment_UnhandledExceptionRaiser(object sender, Android.Runtime.RaiseThrowableEventArgs e)
        {
            // Logs the fatal exception, then flushes and shuts down NLog so buffered entries reach
            // their targets before the process ends; nothing is logged after Shutdown.
            Logger.LogFatal(DEBUG_TAG, $"Unhandled Exception: { e.Exception}", e.Exception);
            NLog.LogManager.Flush();
            NLog.LogManager.Shutdown();
        }
        private void CurrentDomain_UnhandledException(object sender, UnhandledExceptionEventArgs e)
        {
            // Works like the Android runtime handler. ExceptionObject is converted with as, so an
            // object that is not an Exception is logged as null.
            Logger.LogFatal(DEBUG_TAG, $"Unhandled Exception: { e.ExceptionObject as Exception}", e.ExceptionObject as Exception);
            NLog.LogManager.Flush();
            NLog.LogManager.Shutdown();
        }

        private void TaskScheduler_UnobservedTaskException(object? sender, UnobservedTaskExceptionEventArgs e)
        {
            // Every unobserved task exception is logged and flushed. Only the cases matched below
            // are marked observed, and all others stay unobserved.
            Logger.Error(DEBUG_TAG, $"TaskScheduler_UnobservedTaskException: {e.Exception.Message}", e.Exception);
            NLog.LogManager.Flush();
            // Cancelled tasks and failures mentioning MobileAuthenticatedStream are marked
            // observed. Logging stays open either way, because the process keeps running after
            // an unobserved exception.
            if (e.Exception.GetBaseException() is TaskCanceledException ||
                e.Exception.GetBaseException() is OperationCanceledException ||
                e.Exception.ToString().Contains("MobileAuthenticatedStream"))
            {
                e.SetObserved();
            }
        }

        public override void OnRequestPermissionsResult(int requestCode, string[] permissions, [GeneratedEnum] Permission[] grantResults)
        {
            // Forwards permission results to Essentials so that permission requests made through
            // Essentials can complete.
            Xamarin.Essentials.Platform.OnRequestPermissionsResult(requestCode, permissions, grantResults);

        }

        protected override void OnStart()
        {
            base.OnStart();
            Logger.Info(nameof(MainActivity), $"OnStart called, App is starting.");
        }

        protected override void OnDestroy()
        {
            base.OnDestroy();
            Logger.Info(nameof(MainActivity), $"OnDestroy called, App is destroyed.");
        }

        protected override void OnPause()
        {
            base.OnPause();
            Logger.Info(nameof(MainActivity), $"OnPause called, App is pausing.");
            // Foreground dispatch is released while the activity is paused, and OnResume enables
            // it again.
            if (NFCDevice != null) NFCDevice.DisableForegroundDispatch(this);
        }

        protected override void OnResume()
        {
            base.OnResume();
            Logger.Info(nameof(MainActivity), $"OnResume called, App is resuming.");
            // Enabled on every resume with the filters and pending intent from OnCreate, so tags
            // scanned in the foreground come to this activity first; the null tech list applies no
            // tech filtering.
            if (NFCDevice != null) NFCDevice.EnableForegroundDispatch(this, nfcPendingIntent, nfcIntentFiltersArray, null);
        }

        protected override void OnStop()
        {
            base.OnStop();
            Logger.Info(nameof(MainActivity), $"OnStop called, App is stopping. Prepare to be killed");
        }

        protected override void OnRestart()
        {
            base.OnRestart();
            Logger.Info(nameof(MainActivity), $"OnRestart called, App is restarting.");
        }

        protected override void OnNewIntent(Intent intent)
        {
            base.OnNewIntent(intent);

            Logger.Info(nameof(MainActivity), $"OnNewIntent called, Processing Intent {intent.Action}");

            if (intent.Action == Intent.ActionView)
            {
                Android.Net.Uri? data = intent.Data;
                if (data != null)
                {
                    string? url = data.ToString();
                    if (url != null)
                    {
                        // View intents go to HandleDeepLink without awaiting it; ForgetOrThrow
                        // receives the task and a label naming its origin.
                        HandleDeepLink(new Uri(url)).ForgetOrThrow("OnNewIntent");
                    }
                }
            }

            //Handle Background user service termination replies
            if (intent.Action == Intent.ActionMain && intent.Extras != null)
            {
                // Only main-action intents with the isLocalNotification extra are read as a local
                // notification. A missing DirectNotification payload becomes an empty string,
                // which deserializes to null and is then skipped.
                if (intent.Extras.GetBoolean("isLocalNotification"))
                {
                    string receivedDirectMessage = intent.GetStringExtra("DirectNotification") ?? string.Empty;

                    // Handle the received message or perform any other actions
                    LocalNotification? localNotification = Newtonsoft.Json.JsonConvert.DeserializeObject<SharedCore.Notifications.LocalNotification>(receivedDirectMessage);
                    // Only the SWITCH_USER_DIRECT content type is acted on; its title and message
                    // go to the current workspace's planned workshift change.
                    if (localNotification != null && localNotification.ContentType == NotificationContentType.SWITCH_USER_DIRECT)
                    {
                        RenritoCore?.TimeAndAttendance.CurrentWorkspace.OnPlannedWorkshiftChanged(localNotification.Title, localNotification.Message);
                    }
                }
            }
            else if (intent.Action == NfcAdapter.ActionNdefDiscovered ||
                     intent.Action == NfcAdapter.ActionTechDiscovered ||
                     intent.Action == NfcAdapter.ActionTagDiscovered)
            {
                // NFC actions are checked only when the intent was not a main-action intent with
                // extras. Errors from reading the tag or from the manager are logged and not
                // rethrown.
                try
                {
                    if (NFCManager != null)
                    {
                        Tag? nfcTag = intent.GetParcelableExtra(NfcAdapter.ExtraTag) as Tag;
                        if (nfcTag is not null)
                        {
                            // BitConverter.ToString turns the tag id into dash-separated hex
                            // pairs, which MaskWithStars masks before the id is logged.
                            Logger.Debug(DEBUG_TAG, $"OnNewIntent called, NFCTag Id: {System.BitConverter.ToString(nfcTag.GetId()).MaskWithStars()} Scanned with code ");
                            NFCManager.OnNewIntent(nfcTag);
                        }
                    }
                }
                catch (Exception e)
                {
                    Logger.Error(nameof(MainActivity), $"OnNewIntent called, NFCTag Scan Exception: {e}", e);

                }
            }
        }

        protected override void OnActivityResult(int requestCode, [GeneratedEnum] Android.App.Result resultCode, Intent data)
        {
            Logger.Info(nameof(MainActivity), "OnActivityResult: " + requestCode.ToString() + " --> " + resultCode.ToString());

            base.OnActivityResult(requestCode, resultCode, data);

            // The request code decides the action. The Bluetooth code completes the discoverable
            // wait with true unless the result is Canceled, and the uninstall code releases the
            // UninstallOldApp core blocker.
            if (requestCode == EnableBluetoothDiscoverableRequestCode)
            {
                BluetoothManager.WaitForEnableBluetoothDiscoverableResponse?.SetResult(resultCode != Android.App.Result.Canceled);
            }
            else if (requestCode == (int)RalriTra.Device.NativeImplementations.IntentRequestCodes.UNINSTALL_REQUEST_CODE)
            {
                // The report carries the result enum's name, for example Ok or Canceled, under
                // UninstallResult.
                Dictionary<string, string> Report = new Dictionary<string, string>
                    {
                        {"UninstallResult",  resultCode.ToString() }
                    };
                RenritoCore?.Coreblockers.ReleaseCoreBlocker("UninstallOldApp", Report);
            }
        }

        public override void OnBackPressed()
        {
            // The back press goes to the popup plugin first, and the callback runs the normal back
            // behaviour when the plugin passes it on.
            Popup.SendBackPressed(() => base.OnBackPressed());
        }

        // Called from OnNewIntent. A verified https link is handled by the UI and the method
        // returns; every other link is sent to the core as a parse request, and nothing happens
        // when the core is null. The response is not used here.
        private async Task HandleDeepLink(Uri uri)
        {
            // HTTPS links the UI verifies are handled there; anything else, including dalvidex links,
            // falls through to the core as an inter-app URL.
            if (uri.Scheme == Uri.UriSchemeHttps)
            {
                if (RenritoUI != null && RenritoUI.DeepLinkManager.VerifyDeepLink(uri))
                {
                    await RenritoUI.DeepLinkManager.HandleDeepLink(uri);
                    return;
                }
            }

            string? interAppUrl = uri.ToString();
            if (interAppUrl != null)
            {
                if (RenritoCore != null)
                {
                    var response = await RenritoCore.ProcessRequest<ExtendedParseInterAppCommUrlRequest, ParseInterAppCommUrlResponse>(
                            new ExtendedParseInterAppCommUrlRequest() { InterAppUrl = interAppUrl });
                }
            }
        }
    }
}
