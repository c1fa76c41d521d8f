/*
 * Connects the core's notification calls to Android. The Firebase push token comes from a Play
 * services task bridged to a TaskCompletionSource. Local notifications go to one high-importance
 * channel, either at once or after a delay posted to the main looper. Each shown notification
 * carries an intent back to the current activity with the notification as JSON in its extras, and
 * is tagged by its Id so that RemoveNotification can cancel it.
 */
using System;
using System.Threading.Tasks;
using Android.App;
using Android.Content;
using Android.OS;
using Firebase.Messaging;
using Newtonsoft.Json;
using Plugin.CurrentActivity;
using SharedCore.Helpers;
using SharedCore.Logging;
using SharedCore.Notifications;
using Xamarin.Forms;
using Application = Android.App.Application;

[assembly: Dependency(typeof(RalriTra.Notifications.NativeNotifications))]
namespace RalriTra.Notifications
{
    /// <summary>
    /// Android's notifications for the core: the Firebase push token of the device, and local
    /// notifications in the status bar. Opening one brings the app's activity back with the
    /// notification in the intent (action MAIN, extras isLocalNotification and DirectNotification).
    /// </summary>
    public class NativeNotifications : INativeNotifications
    {
        private const string DEBUG_TAG = nameof(NativeNotifications);
        private const string CHANNEL_ID = "RenritoNotifications";
        private const string CHANNEL_NAME = "Renrito";
        private const int NOTIFICATION_ID = 0;

        /// <summary>
        /// Static, so a token set through any instance is seen by all; the lock guards reads and
        /// writes that come from different threads.
        /// </summary>
        private static readonly object tokenLock = new object();
        private static string deviceToken = string.Empty;

        public event EventHandler<LocalNotification> OnScheduledNotificationAlarmTriggered;

        /// <summary>
        /// The push token, shared by every instance (the messaging service sets it when Firebase
        /// hands out a new one).
        /// </summary>
        public string DeviceToken
        {
            get
            {
                lock (tokenLock)
                    return deviceToken;
            }
            set
            {
                lock (tokenLock)
                    deviceToken = value ?? string.Empty;
            }
        }

        /// <summary>
        /// Fetches the device's push token from Firebase.
        /// </summary>
        public async Task RegisterForNativeNotifications()
        {
            // RunContinuationsAsynchronously keeps the code after the await from running inside
            // the listener's OnComplete callback.
            TaskCompletionSource<string> token = new TaskCompletionSource<string>(TaskCreationOptions.RunContinuationsAsynchronously);
            FirebaseMessaging.Instance.GetToken().AddOnCompleteListener(new TokenListener(token));
            DeviceToken = await token.Task;
            Logger.Debug(DEBUG_TAG, $"Push token: {DeviceToken.MaskWithStars()}");
        }

        void INativeNotifications.DisplayLocalNotification(LocalNotification notification)
        {
            DisplayLocalNotification(notification);
        }

        /// <summary>
        /// Shows the notification now, or at its ScheduledAt time; a scheduled one also raises
        /// OnScheduledNotificationAlarmTriggered when it is shown.
        /// </summary>
        public void DisplayLocalNotification(LocalNotification notification)
        {
            // An empty Id is replaced because the Id is both the notification's tag and the source
            // of its request code; the caller's object is changed in place.
            if (string.IsNullOrEmpty(notification.Id))
                notification.Id = Guid.NewGuid().ToString("N");

            // No ScheduledAt, or a time already past, gives a zero or negative delay and the
            // notification is shown at once. Example: a ScheduledAt 30 s ahead posts with 30000
            // ms.
            TimeSpan delay = notification.ScheduledAt.HasValue ? notification.ScheduledAt.Value - DateTime.Now : TimeSpan.Zero;
            if (delay <= TimeSpan.Zero)
            {
                Show(notification);
                return;
            }

            Logger.Debug(DEBUG_TAG, $"Notification {notification.Id} scheduled at {notification.ScheduledAt}");
            // The delay lives only in this process's main-thread queue, so it does not fire if the
            // process ends first.
            new Handler(Looper.MainLooper).PostDelayed(() =>
            {
                Show(notification);
                OnScheduledNotificationAlarmTriggered?.Invoke(this, notification);
            }, (long)delay.TotalMilliseconds);
        }

        public void RemoveNotification(string notificationId)
        {
            NotificationManager notificationManager = Application.Context.GetSystemService(Context.NotificationService) as NotificationManager;
            // Cancels by tag and the fixed id, matching Notify in Show; an Id never shown changes
            // nothing.
            notificationManager?.Cancel(notificationId, NOTIFICATION_ID);
        }

        private static void Show(LocalNotification notification)
        {
            Context context = Application.Context;
            NotificationManager notificationManager = context.GetSystemService(Context.NotificationService) as NotificationManager;
            if (notificationManager == null)
            {
                Logger.Warn(DEBUG_TAG, $"No notification service, notification not shown: {notification.Title}");
                return;
            }
            // Creating a channel that already exists is allowed, so this runs before each
            // notification.
            notificationManager.CreateNotificationChannel(new NotificationChannel(CHANNEL_ID, CHANNEL_NAME, NotificationImportance.High));

            Activity activity = CrossCurrentActivity.Current.Activity;
            // With no current activity, the intent has no target component.
            Intent intent = activity != null ? new Intent(context, activity.GetType()) : new Intent();
            intent.SetAction(Intent.ActionMain);
            // SingleTop with ClearTop brings back an existing instance of the activity and
            // delivers the intent to it, instead of stacking a new one.
            intent.AddFlags(ActivityFlags.SingleTop | ActivityFlags.ClearTop);
            intent.PutExtra("isLocalNotification", true);
            intent.PutExtra("DirectNotification", JsonConvert.SerializeObject(notification));
            // The request code comes from the Id's hash, so different Ids keep separate pending
            // intents, while UpdateCurrent refreshes the extras of one with the same code.
            PendingIntent contentIntent = PendingIntent.GetActivity(context, notification.Id.GetHashCode(), intent, PendingIntentFlags.UpdateCurrent | PendingIntentFlags.Immutable);

            Notification shown = new Notification.Builder(context, CHANNEL_ID)
                .SetContentTitle(notification.Title)
                .SetContentText(notification.Message)
                .SetContentIntent(contentIntent)
                .Build();
            // Showing again with the same Id replaces the earlier notification.
            notificationManager.Notify(notification.Id, NOTIFICATION_ID, shown);
            Logger.Debug(DEBUG_TAG, $"Notification {notification.Id} shown: {notification.Title}");
        }

        private class TokenListener : Java.Lang.Object, Android.Gms.Tasks.IOnCompleteListener
        {
            private readonly TaskCompletionSource<string> token;

            public TokenListener(TaskCompletionSource<string> token)
            {
                this.token = token;
            }

            public void OnComplete(Android.Gms.Tasks.Task task)
            {
                // The Try methods ignore a second completion, and a failed task without an
                // exception still fails the awaited token.
                if (task.IsSuccessful)
                    token.TrySetResult(task.Result?.ToString() ?? string.Empty);
                else
                    token.TrySetException(task.Exception ?? new Exception("No push token"));
            }
        }
    }
}
