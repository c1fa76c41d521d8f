using System.Collections.Generic;
using System.Threading.Tasks;
using Android.App;
using Android.Content;
using Android.OS;
using AndroidX.LocalBroadcastManager.Content;
using Java.Lang;
using Plugin.CurrentActivity;
using SharedCore.Device;
using SharedCore.Exceptions;
using SharedCore.Logging;
using Xamarin.Forms;
using Application = Android.App.Application;

[assembly: Dependency(typeof(RalriTra.Device.NativeImplementations))]
namespace RalriTra.Device
{
    /// <summary>
    /// What Android does for the core: installation source and store updates, the operating
    /// system, the background (foreground service) mode, the keyboard and leaving the app.
    /// </summary>
    public class NativeImplementations : INativeImplementations
    {
        private const string DEBUG_TAG = nameof(NativeImplementations);

        private const string GOOGLE_PLAY_INSTALLER = "com.android.vending";
        private const string HUAWEI_INSTALLER = "com.huawei.appmarket";

        /// <summary>
        /// The request codes of the activities the app starts for a result.
        /// </summary>
        public enum IntentRequestCodes
        {
            UNINSTALL_REQUEST_CODE = 1001
        }

        public InstallationSourceType GetInstallationSourceType()
        {
            switch (GetInstallerPackageName())
            {
                case GOOGLE_PLAY_INSTALLER:
                    return InstallationSourceType.GooglePlay;
                case HUAWEI_INSTALLER:
                    return InstallationSourceType.Huawei;
                default:
                    return InstallationSourceType.Unknown;
            }
        }

        public string GetInstallationSourceName()
        {
            return GetInstallerPackageName() ?? "Unknown";
        }

        public OperatingSystemInfo GetOperatingSystem()
        {
            return new OperatingSystemInfo
            {
                ReleaseVer = Build.VERSION.Release,
                Id = Build.Id,
                Incremental = Build.VERSION.Incremental
            };
        }

        /// <summary>
        /// Asks the app's broadcast receiver to start the foreground service.
        /// </summary>
        public Task EnableBackgroundMode()
        {
            Logger.Info(DEBUG_TAG, "Requesting the background service to start");
            LocalBroadcastManager.GetInstance(Application.Context).SendBroadcast(new Intent(DalviDexBroadcastReceiverContract.REQUEST_SERVICE_START));
            return Task.CompletedTask;
        }

        /// <summary>
        /// Asks the app's broadcast receiver to stop the foreground service.
        /// </summary>
        public Task DisableBackgroundMode()
        {
            Logger.Info(DEBUG_TAG, "Requesting the background service to stop");
            LocalBroadcastManager.GetInstance(Application.Context).SendBroadcast(new Intent(DalviDexBroadcastReceiverContract.REQUEST_SERVICE_STOP));
            return Task.CompletedTask;
        }

        /// <summary>
        /// Closes the app's activities and ends the process.
        /// </summary>
        public void ExitApplication()
        {
            Logger.Info(DEBUG_TAG, "Exiting the application");
            NLog.LogManager.Flush();
            CrossCurrentActivity.Current.Activity?.FinishAffinity();
            JavaSystem.Exit(0);
        }

        /// <summary>
        /// Takes the focus from the text field that has it, which closes the soft keyboard.
        /// </summary>
        public void HideKeyboard()
        {
            Xamarin.Forms.Device.BeginInvokeOnMainThread(() =>
            {
                Xamarin.Forms.Application application = Xamarin.Forms.Application.Current;
                if (application?.MainPage == null)
                    return;
                List<Element> roots = new List<Element> { application.MainPage };
                roots.AddRange(application.MainPage.Navigation.ModalStack);
                foreach (Element root in roots)
                    UnfocusInputViews(root);
            });
        }

        /// <summary>
        /// No store can be asked on this device from inside the app, so no newer version is
        /// offered; the installed version is reported.
        /// </summary>
        public Task<SoftwareUpgradeInformation> CheckForSoftwareUpgrade()
        {
            InstallationSourceType source = GetInstallationSourceType();
            Logger.Info(DEBUG_TAG, $"Checking for a newer version from {source} ({GetInstallationSourceName()})");
            return Task.FromResult(new SoftwareUpgradeInformation
            {
                VersionAvailable = false,
                Version = GetInstalledVersion(),
                UpdateType = source
            });
        }

        /// <summary>
        /// Opens the app's page in the store it was installed from.
        /// </summary>
        public Task StartSoftwareUpgrade(SoftwareUpgradeInformation softwareUpgradeInformation)
        {
            string packageName = Application.Context.PackageName;
            string storeUrl;
            switch (softwareUpgradeInformation.UpdateType)
            {
                case InstallationSourceType.GooglePlay:
                    storeUrl = "market://details?id=" + packageName;
                    break;
                case InstallationSourceType.Huawei:
                    storeUrl = "appmarket://details?id=" + packageName;
                    break;
                default:
                    throw new SharedCoreException(SharedCoreErrorCode.GeneralNotSupported, $"No store to upgrade from ({softwareUpgradeInformation.UpdateType})");
            }

            Logger.Info(DEBUG_TAG, $"Opening the store for version {softwareUpgradeInformation.Version}: {storeUrl}");
            Intent intent = new Intent(Intent.ActionView, Android.Net.Uri.Parse(storeUrl));
            intent.AddFlags(ActivityFlags.NewTask);
            Application.Context.StartActivity(intent);
            return Task.CompletedTask;
        }

        private static string GetInstallerPackageName()
        {
            Context context = Application.Context;
            return context.PackageManager.GetInstallerPackageName(context.PackageName);
        }

        private static string GetInstalledVersion()
        {
            Context context = Application.Context;
            return context.PackageManager.GetPackageInfo(context.PackageName, 0)?.VersionName ?? string.Empty;
        }

        private static void UnfocusInputViews(Element element)
        {
            if (element is InputView inputView && inputView.IsFocused)
                inputView.Unfocus();
            foreach (Element child in ((IElementController)element).LogicalChildren)
                UnfocusInputViews(child);
        }
    }
}
