// Stand-in for Android (Mono.Android): services, pending intents, notifications and the manifest attributes.
using System;
using System.Collections.Generic;
using System.Linq;
using Android.Content;
using Android.OS;

namespace Android.App
{
    /// <summary>
    /// Imitates Android's services, pending intents, notifications and manifest attributes.
    /// Starting a service queues its creation and OnStartCommand on the main looper.
    /// StartForeground posts to the single NotificationManager, which keeps channels and posted
    /// notifications in memory for the host to read back.
    /// </summary>
    public enum StartCommandResult
    {
        StickyCompatibility = 0,
        Sticky = 1,
        NotSticky = 2,
        RedeliverIntent = 3
    }

    [Flags]
    public enum StartCommandFlags
    {
        Redelivery = 1,
        Retry = 2
    }

    /// <summary>
    /// A service of the app. Starting one (Context.StartService/StartForegroundService) makes its
    /// single instance on the main thread if it is not running, calls OnCreate once and then
    /// OnStartCommand; stopping it calls OnDestroy.
    /// </summary>
    public abstract class Service : ContextWrapper
    {
        private static readonly object Gate = new object();
        private static readonly Dictionary<Type, Service> running = new Dictionary<Type, Service>();
        private static int nextStartId;

        public Application Application => Application.Instance;

        /// <summary>Stand-in: the notification the service runs in the foreground with, or null.</summary>
        public Notification ForegroundNotification { get; private set; }

        /// <summary>Stand-in: the services running now.</summary>
        public static IReadOnlyList<Service> RunningServices
        {
            get
            {
                lock (Gate)
                    return running.Values.ToList();
            }
        }

        public virtual void OnCreate()
        {
        }

        public virtual StartCommandResult OnStartCommand(Intent intent, StartCommandFlags flags, int startId)
        {
            return StartCommandResult.Sticky;
        }

        public abstract IBinder OnBind(Intent intent);

        public virtual void OnDestroy()
        {
        }

        public virtual void OnTaskRemoved(Intent rootIntent)
        {
        }

        public void StartForeground(int id, Notification notification)
        {
            this.ForegroundNotification = notification;
            NotificationManager.Instance.Notify(id, notification);
        }

        /// <summary>
        /// The foreground argument is ignored. Android expects a service started this way to call
        /// StartForeground within a few seconds or it fails, and this stub enforces no such limit.
        /// </summary>
        internal static ComponentName Start(Context context, Intent service, bool foreground)
        {
            IntentLog.ServiceStarted(service);
            Type type = service?.ComponentType;
            if (type == null || !typeof(Service).IsAssignableFrom(type) || type.IsAbstract)
                return null;
            Intent delivered = new Intent(service);
            new Handler(Looper.MainLooper).Post(() =>
            {
                Service instance;
                bool created = false;
                lock (Gate)
                {
                    if (!running.TryGetValue(type, out instance))
                    {
                        instance = (Service)Activator.CreateInstance(type, nonPublic: true);
                        running[type] = instance;
                        created = true;
                    }
                }
                if (created)
                    instance.OnCreate();
                // Start ids come from one counter shared by all services, while Android counts
                // them per service. The returned StartCommandResult is ignored, so nothing is
                // restarted or redelivered as Sticky or RedeliverIntent would cause on Android.
                instance.OnStartCommand(delivered, 0, System.Threading.Interlocked.Increment(ref nextStartId));
            });
            return service.Component;
        }

        internal static bool Stop(Intent name)
        {
            IntentLog.ServiceStopped(name);
            Type type = name?.ComponentType;
            Service instance;
            lock (Gate)
            {
                if (type == null || !running.TryGetValue(type, out instance))
                    return false;
                running.Remove(type);
            }
            new Handler(Looper.MainLooper).Post(() => instance.OnDestroy());
            return true;
        }
    }

    [Flags]
    public enum PendingIntentFlags
    {
        Mutable = 33554432,
        Immutable = 67108864,
        UpdateCurrent = 134217728,
        CancelCurrent = 268435456,
        NoCreate = 536870912,
        OneShot = 1073741824
    }

    /// <summary>An intent given to another party to send later on the app's behalf.</summary>
    public sealed class PendingIntent : Java.Lang.Object, IParcelable
    {
        private PendingIntent(Intent intent, PendingIntentFlags flags)
        {
            this.Intent = new Intent(intent);
            this.Flags = flags;
        }

        /// <summary>Stand-in: a copy of the intent this pending intent sends.</summary>
        public Intent Intent { get; }

        public PendingIntentFlags Flags { get; }

        /// <summary>
        /// requestCode and flags have no effect here, and each call gives a new PendingIntent.
        /// Android instead hands back the existing one for an equal intent and request code, and
        /// gives null with NoCreate when none exists.
        /// </summary>
        public static PendingIntent GetActivity(Context context, int requestCode, Intent intent, PendingIntentFlags flags)
        {
            return new PendingIntent(intent, flags);
        }
    }

    public enum NotificationImportance
    {
        Unspecified = -1000,
        None = 0,
        Min = 1,
        Low = 2,
        Default = 3,
        High = 4,
        Max = 5
    }

    public class NotificationChannel : Java.Lang.Object
    {
        private bool showBadge = true;

        public NotificationChannel(string id, string name, NotificationImportance importance)
        {
            this.Id = id;
            this.Name = name;
            this.Importance = importance;
        }

        public string Id { get; }

        public string Name { get; set; }

        public NotificationImportance Importance { get; set; }

        public void SetShowBadge(bool showBadge)
        {
            this.showBadge = showBadge;
        }

        public bool CanShowBadge()
        {
            return this.showBadge;
        }
    }

    [Flags]
    public enum NotificationFlags
    {
        OnlyAlertOnce = 8,
        AutoCancel = 16,
        ForegroundService = 64
    }

    /// <summary>A notification as a plain record: title and text are in Extras under android.title and android.text, as on Android.</summary>
    public class Notification : Java.Lang.Object, IParcelable
    {
        public const int ForegroundServiceImmediate = 1;
        public const string ExtraTitle = "android.title";
        public const string ExtraText = "android.text";

        public string ChannelId { get; internal set; }

        public Bundle Extras { get; } = new Bundle();

        public int Icon { get; internal set; }

        public PendingIntent ContentIntent { get; internal set; }

        public int Number { get; internal set; }

        public NotificationFlags Flags { get; internal set; }

        public int ForegroundServiceBehavior { get; internal set; }

        public class Builder : Java.Lang.Object
        {
            private readonly Notification notification = new Notification();

            public Builder(Context context, string channelId)
            {
                this.notification.ChannelId = channelId;
            }

            public Builder SetContentTitle(string title)
            {
                this.notification.Extras.PutString(ExtraTitle, title);
                return this;
            }

            public Builder SetContentText(string text)
            {
                this.notification.Extras.PutString(ExtraText, text);
                return this;
            }

            public Builder SetSmallIcon(int icon)
            {
                this.notification.Icon = icon;
                return this;
            }

            public Builder SetContentIntent(PendingIntent intent)
            {
                this.notification.ContentIntent = intent;
                return this;
            }

            public Builder SetOnlyAlertOnce(bool onlyAlertOnce)
            {
                this.SetFlag(NotificationFlags.OnlyAlertOnce, onlyAlertOnce);
                return this;
            }

            public Builder SetNumber(int number)
            {
                this.notification.Number = number;
                return this;
            }

            public Builder SetForegroundServiceBehavior(int behavior)
            {
                this.notification.ForegroundServiceBehavior = behavior;
                return this;
            }

            public Notification Build()
            {
                Notification built = new Notification
                {
                    ChannelId = this.notification.ChannelId,
                    Icon = this.notification.Icon,
                    ContentIntent = this.notification.ContentIntent,
                    Number = this.notification.Number,
                    Flags = this.notification.Flags,
                    ForegroundServiceBehavior = this.notification.ForegroundServiceBehavior
                };
                built.Extras.PutAll(this.notification.Extras);
                return built;
            }

            private void SetFlag(NotificationFlags flag, bool on)
            {
                this.notification.Flags = on ? this.notification.Flags | flag : this.notification.Flags & ~flag;
            }
        }
    }

    /// <summary>
    /// The status bar: channels and the notifications posted now, for the host and tests to read
    /// through GetActiveNotifications.
    /// </summary>
    public class NotificationManager : Java.Lang.Object
    {
        internal static readonly NotificationManager Instance = new NotificationManager();

        private readonly object gate = new object();
        private readonly Dictionary<string, NotificationChannel> channels = new Dictionary<string, NotificationChannel>();
        private readonly List<Android.Service.Notification.StatusBarNotification> active = new List<Android.Service.Notification.StatusBarNotification>();

        /// <summary>Creating a channel that exists only updates its name, as on Android.</summary>
        public void CreateNotificationChannel(NotificationChannel channel)
        {
            lock (this.gate)
            {
                if (this.channels.TryGetValue(channel.Id, out NotificationChannel existing))
                {
                    existing.Name = channel.Name;
                }
                else
                {
                    this.channels[channel.Id] = channel;
                }
            }
        }

        public NotificationChannel GetNotificationChannel(string channelId)
        {
            lock (this.gate)
                return this.channels.TryGetValue(channelId, out NotificationChannel channel) ? channel : null;
        }

        public void Notify(int id, Notification notification)
        {
            this.Notify(null, id, notification);
        }

        /// <summary>Posts the notification, replacing one with the same tag and id.</summary>
        public void Notify(string tag, int id, Notification notification)
        {
            lock (this.gate)
            {
                this.active.RemoveAll(n => n.Id == id && n.Tag == tag);
                // Unlike Android, nothing is checked before posting. Android rejects a
                // notification without a small icon and does not show one whose channel was never
                // created, while here both are added.
                this.active.Add(new Android.Service.Notification.StatusBarNotification(Application.Context.PackageName, tag, id, notification));
            }
        }

        public void Cancel(int id)
        {
            this.Cancel(null, id);
        }

        /// <summary>Removes the posted notification with that tag and id.</summary>
        public void Cancel(string tag, int id)
        {
            lock (this.gate)
                this.active.RemoveAll(n => n.Id == id && n.Tag == tag);
        }

        public Android.Service.Notification.StatusBarNotification[] GetActiveNotifications()
        {
            lock (this.gate)
                return this.active.ToArray();
        }
    }

    [AttributeUsage(AttributeTargets.Class, AllowMultiple = false)]
    public sealed class ActivityAttribute : Attribute
    {
        public string Label { get; set; }
        public string Icon { get; set; }
        public string RoundIcon { get; set; }
        public string Theme { get; set; }
        public string Name { get; set; }
        public bool MainLauncher { get; set; }
        public bool Exported { get; set; }
        public Android.Content.PM.ConfigChanges ConfigurationChanges { get; set; }
        public Android.Content.PM.LaunchMode LaunchMode { get; set; }
        public Android.Content.PM.ScreenOrientation ScreenOrientation { get; set; }
    }

    [AttributeUsage(AttributeTargets.Class, AllowMultiple = false)]
    public sealed class ServiceAttribute : Attribute
    {
        public string Name { get; set; }
        public bool Enabled { get; set; }
        public bool Exported { get; set; }
        public bool IsolatedProcess { get; set; }
        public string Permission { get; set; }
    }

    [AttributeUsage(AttributeTargets.Class, AllowMultiple = false)]
    public sealed class BroadcastReceiverAttribute : Attribute
    {
        public string Name { get; set; }
        public bool Enabled { get; set; }
        public bool Exported { get; set; }
        public string Permission { get; set; }
    }

    /// <summary>An intent filter the manifest gives the component.</summary>
    [AttributeUsage(AttributeTargets.Class, AllowMultiple = true)]
    public sealed class IntentFilterAttribute : Attribute
    {
        public IntentFilterAttribute(string[] actions)
        {
            this.Actions = actions;
        }

        public string[] Actions { get; }
        public string[] Categories { get; set; }
        public string DataScheme { get; set; }
        public string[] DataSchemes { get; set; }
        public string DataHost { get; set; }
        public string[] DataHosts { get; set; }
        public string DataPath { get; set; }
        public string[] DataPaths { get; set; }
        public string DataPathPrefix { get; set; }
        public string[] DataPathPrefixes { get; set; }
        public string DataMimeType { get; set; }
        public bool AutoVerify { get; set; }
        public int Priority { get; set; }
        public string Label { get; set; }
        public string Icon { get; set; }
    }

    [AttributeUsage(AttributeTargets.Assembly | AttributeTargets.Class, AllowMultiple = true)]
    public sealed class MetaDataAttribute : Attribute
    {
        public MetaDataAttribute(string name)
        {
            this.Name = name;
        }

        public string Name { get; }
        public string Value { get; set; }
        public string Resource { get; set; }
    }
}

namespace Android.Content.PM
{
    [Flags]
    public enum ConfigChanges
    {
        Orientation = 128,
        Keyboard = 16,
        KeyboardHidden = 32,
        ScreenLayout = 256,
        UiMode = 512,
        ScreenSize = 1024,
        SmallestScreenSize = 2048,
        Density = 4096,
        Locale = 4,
        LayoutDirection = 8192
    }

    public enum LaunchMode
    {
        Multiple = 0,
        SingleTop = 1,
        SingleTask = 2,
        SingleInstance = 3
    }

    public enum ScreenOrientation
    {
        Unspecified = -1,
        Landscape = 0,
        Portrait = 1,
        User = 2,
        Behind = 3,
        Sensor = 4,
        Nosensor = 5,
        FullSensor = 10,
        Locked = 14
    }
}

namespace Android.Service.Notification
{
    /// <summary>A posted notification with its id, tag and package.</summary>
    public class StatusBarNotification : Java.Lang.Object
    {
        public StatusBarNotification(string packageName, string tag, int id, Android.App.Notification notification)
        {
            this.PackageName = packageName;
            this.Tag = tag;
            this.Id = id;
            this.Notification = notification;
            this.PostTime = Java.Lang.JavaSystem.CurrentTimeMillis();
        }

        public string PackageName { get; }

        public string Tag { get; }

        public int Id { get; }

        public Android.App.Notification Notification { get; }

        public long PostTime { get; }
    }
}
