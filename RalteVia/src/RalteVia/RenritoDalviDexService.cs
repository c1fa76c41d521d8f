/*
 * Runs a foreground Android service that shows its notification as soon as it is created and asks
 * the system to restart it after it is killed. The notification opens MainActivity when tapped,
 * and its channel id is the notification title. When the app's task is removed, the service stops
 * itself, waits one second and exits the whole process. Binding returns a binder that only keeps
 * the service reference and logs the bind.
 */
using System;
using System.Diagnostics;
using Android.App;
using Android.Content;
using Android.OS;
using SharedCore.Logging;
using Java.Lang;
using SharedCore.Helpers;

namespace RalteVia
{
    /// <summary>
    /// The used DalviDex Service for the Renrito Android Device App.
    /// Implements The Android OS Service and implements a Service Binder for logging and debugging.
    /// </summary>
    [Service(IsolatedProcess = false, Exported = false)]
    [System.Security.SecuritySafeCritical]
    class RenritoDalviDexService : Service
    {
        private const string DEBUG_TAG = "RenritoDalviDexService";

        /// <summary>
        /// Fixed id that OnCreate passes to StartForeground for the service's notification.
        /// </summary>
        private static readonly int notificationID = 1337;

        public override void OnCreate()
        {
            base.OnCreate();

            Logger.Info(DEBUG_TAG, "OnCreate", "OnCreate");

            Notification notification = this.CreateNotification("Renrito Home Care Service");
            // Promoting the service to the foreground inside OnCreate means the notification is up
            // before any other work runs.
            this.StartForeground(notificationID, notification);
        }

        public override StartCommandResult OnStartCommand(Intent intent, StartCommandFlags flags, int startId)
        {
            Logger.Info(DEBUG_TAG, "Service started", "OnStartCommand");

            // Sticky asks the system to recreate the service after it is killed and call
            // OnStartCommand again, possibly with a null intent.
            return StartCommandResult.Sticky;
        }

        public override void OnTaskRemoved(Intent rootIntent)
        {
            base.OnTaskRemoved(rootIntent);

            Logger.Info(DEBUG_TAG, "OnTaskRemoved Action: " + rootIntent?.Action + " Type: " + rootIntent?.Type, "OnTaskRemoved");

            Logger.Info(DEBUG_TAG, "Attempting to stopp RenritoDalviDexService", "OnTaskRemoved");
            var intent = new Intent(Application.Context, typeof(RenritoDalviDexService));
            // Stops this service through the application context, sleeps one second, then ends the
            // process with status 0, so the app process goes away together with the removed task.
            Application.Context.StopService(intent);

            System.Threading.Thread.Sleep(1000);
            JavaSystem.Exit(0);
        }

        public override void OnDestroy()
        {
            Logger.Debug(DEBUG_TAG, "Service stopped", "OnDestroy");

            base.OnDestroy();

            Logger.Debug(DEBUG_TAG, "Service stopped", "OnDestroy");
        }

        public override IBinder OnBind(Intent intent)
        {
            return new RenritoDalviDexServiceBinder(this);
        }

        private Notification CreateNotification(string title)
        {
            // Create an intent to open the MainActivity
            Intent notificationIntent = new Intent(Application.Context, typeof(MainActivity));

            // Create a PendingIntent with the appropriate flags
            PendingIntent contentIntent = PendingIntent.GetActivity(Application.Context, 0, notificationIntent, PendingIntentFlags.UpdateCurrent | PendingIntentFlags.Immutable);

            // The title also serves as the channel id, so the channel created below must use the
            // same string.
            Notification.Builder nbuilder = new Notification.Builder(Application.Context, title)
                .SetContentTitle(title)
                .SetContentText(string.Empty)
                .SetSmallIcon(Resource.Drawable.logo_love)
                .SetContentIntent(contentIntent)
                .SetOnlyAlertOnce(true)
                .SetNumber(0);

            NotificationManager notificationManager = GetSystemService(Context.NotificationService) as NotificationManager;

            if (notificationManager != null)
            {
                NotificationChannel notificationChannel = new NotificationChannel(title,
                    "Renrito DalviDex",
                    NotificationImportance.Default);
                notificationChannel.SetShowBadge(false);

                // Creating a channel that already exists keeps its user settings, so running this
                // on every creation is harmless.
                notificationManager.CreateNotificationChannel(notificationChannel);
            }

#pragma warning disable CA1416 // This call site is reachable on all platforms, // 'Notification.Builder.SetForegroundServiceBehavior(int)' is unsupported on: 'android' 21.0 and later
            if (Build.VERSION.SdkInt >= BuildVersionCodes.S)
            {
                // From API level S on, this asks the system to show the foreground notification
                // right away instead of possibly delaying it.
                nbuilder.SetForegroundServiceBehavior(Notification.ForegroundServiceImmediate);
            }
#pragma warning restore CA1416

            return nbuilder.Build();
        }
    }

    /// <summary>
    /// Binder returned by OnBind; it holds the service reference and logs the type of the bound
    /// service.
    /// </summary>
    class RenritoDalviDexServiceBinder : Binder
    {
        readonly RenritoDalviDexService service;

        public RenritoDalviDexServiceBinder(RenritoDalviDexService service)
        {
            this.service = service;
            Logger.Developer("RenritoDalviDexService", $"Bound service {this.service.GetType()}", ".ctor");
        }
    }

}
