// Stand-in for Android (Mono.Android): Context, ContextWrapper, PackageManager, AssetManager, ContentResolver.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Android.Content.PM;
using Android.OS;

namespace Android.Content
{
    /// <summary>
    /// The app's view of the device. Every context of the process shares one device: receivers
    /// registered through any context hear broadcasts sent through any other, and services started
    /// through any context are the same running instances.
    /// </summary>
    public abstract class Context : Java.Lang.Object
    {
        public const string BluetoothService = "bluetooth";
        public const string NotificationService = "notification";
        public const string ActivityService = "activity";
        public const string RestrictionsService = "restrictions";

        private static readonly object ReceiverGate = new object();
        private static readonly List<(BroadcastReceiver receiver, IntentFilter filter)> receivers = new List<(BroadcastReceiver, IntentFilter)>();

        public virtual Context ApplicationContext => Android.App.Application.Context;

        public virtual string PackageName => Android.App.Application.Instance.PackageNameValue;

        public virtual PackageManager PackageManager => PackageManager.Instance;

        public virtual Android.Content.Res.AssetManager Assets => Android.Content.Res.AssetManager.Instance;

        public virtual ContentResolver ContentResolver => ContentResolver.Instance;

        /// <summary>The bluetooth, notification, activity and restrictions managers; null for services the stand-in does not have.</summary>
        public virtual Java.Lang.Object GetSystemService(string name)
        {
            switch (name)
            {
                case BluetoothService:
                    return Android.Bluetooth.BluetoothManager.Instance;
                case NotificationService:
                    return Android.App.NotificationManager.Instance;
                case ActivityService:
                    return Android.App.ActivityManager.Instance;
                case RestrictionsService:
                    return RestrictionsManager.Instance;
                default:
                    return null;
            }
        }

        /// <summary>Android shows another app or screen; here the intent is only recorded in <see cref="IntentLog"/>.</summary>
        public virtual void StartActivity(Intent intent)
        {
            IntentLog.ActivityStarted(intent);
        }

        public virtual ComponentName StartService(Intent service)
        {
            return Android.App.Service.Start(this, service, false);
        }

        public virtual ComponentName StartForegroundService(Intent service)
        {
            return Android.App.Service.Start(this, service, true);
        }

        public virtual bool StopService(Intent name)
        {
            return Android.App.Service.Stop(name);
        }

        public virtual Intent RegisterReceiver(BroadcastReceiver receiver, IntentFilter filter)
        {
            if (receiver == null || filter == null)
                return null;
            lock (ReceiverGate)
                receivers.Add((receiver, filter));
            return null;
        }

        public virtual void UnregisterReceiver(BroadcastReceiver receiver)
        {
            lock (ReceiverGate)
            {
                if (receivers.RemoveAll(entry => entry.receiver == receiver) == 0)
                    throw new Java.Lang.IllegalArgumentException("Receiver not registered: " + receiver);
            }
        }

        /// <summary>Delivers the intent on the main thread to every receiver whose filter matches it.</summary>
        public virtual void SendBroadcast(Intent intent)
        {
            IntentLog.BroadcastSent(intent);
            Intent delivered = new Intent(intent);
            List<BroadcastReceiver> targets;
            lock (ReceiverGate)
                targets = receivers.Where(entry => entry.filter.Matches(delivered)).Select(entry => entry.receiver).Distinct().ToList();
            Context context = this.ApplicationContext ?? this;
            Handler main = new Handler(Looper.MainLooper);
            foreach (BroadcastReceiver receiver in targets)
                main.Post(() => receiver.OnReceive(context, delivered));
        }
    }

    public class ContextWrapper : Context
    {
        public ContextWrapper()
        {
        }

        public ContextWrapper(Context @base)
        {
            this.BaseContext = @base;
        }

        public Context BaseContext { get; private set; }
    }

    /// <summary>Only what Settings.Secure needs.</summary>
    public sealed class ContentResolver : Java.Lang.Object
    {
        internal static readonly ContentResolver Instance = new ContentResolver();
    }
}

namespace Android.Content.PM
{
    public enum Permission
    {
        Denied = -1,
        Granted = 0
    }

    [Flags]
    public enum PackageInfoFlags
    {
        Activities = 1,
        Services = 4,
        Signatures = 64,
        MetaData = 128
    }

    public class PackageInfo : Java.Lang.Object
    {
        public string PackageName { get; set; }

        public string VersionName { get; set; }

        public long LongVersionCode { get; set; }
    }

    /// <summary>
    /// The packages on the stand-in device. The app's own package is there from the start (version
    /// 1.0, code 1) until the host installs it with the version of its manifest.
    /// </summary>
    public class PackageManager : Java.Lang.Object
    {
        public const string FeatureBluetooth = "android.hardware.bluetooth";
        public const string FeatureBluetoothLe = "android.hardware.bluetooth_le";
        public const string FeatureNfc = "android.hardware.nfc";

        internal static readonly PackageManager Instance = new PackageManager();

        private static readonly object Gate = new object();
        private static readonly Dictionary<string, PackageInfo> packages = new Dictionary<string, PackageInfo>();
        private static readonly Dictionary<string, string> installers = new Dictionary<string, string>();

        /// <summary>Stand-in: puts a package on the device, replacing one of the same name.</summary>
        public static void InstallPackage(PackageInfo info)
        {
            lock (Gate)
                packages[info.PackageName] = info;
        }

        /// <summary>The stand-in device has Bluetooth (classic and LE) and NFC.</summary>
        public virtual bool HasSystemFeature(string featureName)
        {
            return featureName == FeatureBluetooth || featureName == FeatureBluetoothLe || featureName == FeatureNfc;
        }

        /// <summary>The package that installed the given one; null when it was installed from outside a store (as the host does).</summary>
        public virtual string GetInstallerPackageName(string packageName)
        {
            this.GetPackageInfo(packageName, 0);
            lock (Gate)
                return installers.TryGetValue(packageName, out string installer) ? installer : null;
        }

        /// <summary>Stand-in: the store a package is installed from (for example com.android.vending).</summary>
        public static void SetInstallerPackageName(string packageName, string installerPackageName)
        {
            lock (Gate)
                installers[packageName] = installerPackageName;
        }

        public virtual PackageInfo GetPackageInfo(string packageName, PackageInfoFlags flags)
        {
            lock (Gate)
            {
                if (packages.TryGetValue(packageName, out PackageInfo info))
                    return info;
            }
            if (packageName == Android.App.Application.Instance.PackageNameValue)
                return new PackageInfo { PackageName = packageName, VersionName = "1.0", LongVersionCode = 1 };
            throw new NameNotFoundException(packageName);
        }

        public class NameNotFoundException : Android.Util.AndroidException
        {
            public NameNotFoundException(string name) : base(name)
            {
            }
        }
    }
}

namespace Android.Util
{
    public class AndroidException : Java.Lang.Exception
    {
        public AndroidException(string message) : base(message)
        {
        }
    }
}

namespace Android.Content.Res
{
    /// <summary>
    /// The app's assets. Stand-in: they are the files under <see cref="RootDirectory"/>, by default the
    /// folder "Assets" beside the program.
    /// </summary>
    public sealed class AssetManager : Java.Lang.Object
    {
        internal static readonly AssetManager Instance = new AssetManager();

        public static string RootDirectory { get; set; } = Path.Combine(AppContext.BaseDirectory, "Assets");

        public Stream Open(string fileName)
        {
            string path = Path.Combine(RootDirectory, fileName.Replace('/', Path.DirectorySeparatorChar));
            if (!File.Exists(path))
                throw new Java.IO.FileNotFoundException(fileName);
            return File.OpenRead(path);
        }
    }
}
