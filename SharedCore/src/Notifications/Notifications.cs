using System;
using System.Threading.Tasks;
using SharedCore.Request;
using SharedCore.Notifications.Response;
using Xamarin.Forms;

namespace SharedCore.Notifications
{
    /// <summary>
    /// What a notification is about (the push message's ContentType number).
    /// </summary>
    public enum NotificationContentType
    {
        ClientMessageCreated = 1,
        ClientMessageRemoved = 2,
        AdministrationMessageCreated = 3,
        AdministrationMessageCreatedWithPopup = 4,
        LockBatteryStatus = 5,
        PlannedWorkshiftCreated = 6,
        PlannedWorkshiftDeleted = 7,
        PlannedWorkshiftPendingChange = 8,
        DownloadFota = 9,
        SWITCH_USER_DIRECT = 10,
        Unknown = 65000
    }

    /// <summary>
    /// A notification the app shows on the device itself.
    /// </summary>
    public class LocalNotification
    {
        /// <summary>
        /// The id the notification is shown under.
        /// </summary>
        public string Id { get; set; } = string.Empty;

        public string Title { get; set; } = string.Empty;

        public string Message { get; set; } = string.Empty;

        public NotificationContentType ContentType { get; set; } = NotificationContentType.Unknown;

        /// <summary>
        /// Data the app needs when the notification is opened (often JSON).
        /// </summary>
        public string NotificationData { get; set; } = string.Empty;

        /// <summary>
        /// When to show it; null for now.
        /// </summary>
        public DateTime? ScheduledAt { get; set; }
    }

    /// <summary>
    /// The platform's notification service (push channel and local notifications).
    /// </summary>
    public interface INativeNotifications
    {
        /// <summary>
        /// The push channel token of this device; empty until the platform has one.
        /// </summary>
        string DeviceToken { get; set; }

        Task RegisterForNativeNotifications();

        void DisplayLocalNotification(LocalNotification notification);

        void RemoveNotification(string notificationId);

        /// <summary>
        /// Raised when a scheduled notification is due.
        /// </summary>
        event EventHandler<LocalNotification> OnScheduledNotificationAlarmTriggered;
    }

    public interface INotificationManager
    {
        event EventHandler<LocalNotification> OnScheduledNotificationAlarmTriggered;

        /// <summary>
        /// Shows a notification now and returns its id.
        /// </summary>
        string DisplayLocalNotification(string title, string message, NotificationContentType contentType, string notificationData);

        /// <summary>
        /// Shows a notification at the given time and returns its id.
        /// </summary>
        string DisplayLocalNotification(string title, string message, NotificationContentType contentType, DateTime showAt);

        void RemoveNotification(string notificationId);

        Task RegisterForNotification();
    }

    /// <summary>
    /// Shows local notifications through the platform's notification service (from the
    /// DependencyService). Apps add the registration of the push channel with their server.
    /// </summary>
    public abstract class AbstractNotificationManager : INotificationManager
    {
        protected readonly INativeNotifications nativeNotifications;

        public event EventHandler<LocalNotification> OnScheduledNotificationAlarmTriggered;

        protected AbstractNotificationManager()
        {
            nativeNotifications = DependencyService.Get<INativeNotifications>() ?? new NoNativeNotifications();
            nativeNotifications.OnScheduledNotificationAlarmTriggered += (sender, notification) => OnScheduledNotificationAlarmTriggered?.Invoke(this, notification);
        }

        /// <summary>
        /// True once this device's push channel is registered with the server.
        /// </summary>
        public bool HasBeenRegistred { get; protected set; }

        public abstract Task RegisterForNotification();

        public string DisplayLocalNotification(string title, string message, NotificationContentType contentType, string notificationData)
        {
            LocalNotification notification = new LocalNotification
            {
                Id = Guid.NewGuid().ToString("N"),
                Title = title,
                Message = message,
                ContentType = contentType,
                NotificationData = notificationData ?? string.Empty
            };
            nativeNotifications.DisplayLocalNotification(notification);
            return notification.Id;
        }

        public string DisplayLocalNotification(string title, string message, NotificationContentType contentType, DateTime showAt)
        {
            LocalNotification notification = new LocalNotification
            {
                Id = Guid.NewGuid().ToString("N"),
                Title = title,
                Message = message,
                ContentType = contentType,
                ScheduledAt = showAt
            };
            nativeNotifications.DisplayLocalNotification(notification);
            return notification.Id;
        }

        public void RemoveNotification(string notificationId)
        {
            if (!string.IsNullOrEmpty(notificationId))
            {
                nativeNotifications.RemoveNotification(notificationId);
            }
        }

        /// <summary>
        /// A device without a notification service: no token, notifications are only logged.
        /// </summary>
        private class NoNativeNotifications : INativeNotifications
        {
            public string DeviceToken { get; set; } = string.Empty;

            public event EventHandler<LocalNotification> OnScheduledNotificationAlarmTriggered;

            public Task RegisterForNativeNotifications()
            {
                Logging.Logger.Info(nameof(AbstractNotificationManager), "No notification service on this device");
                return Task.CompletedTask;
            }

            public void DisplayLocalNotification(LocalNotification notification)
            {
                Logging.Logger.Info(nameof(AbstractNotificationManager), $"Notification (not shown, no notification service): {notification.Title}");
            }

            public void RemoveNotification(string notificationId)
            {
            }
        }
    }
}

namespace SharedCore.Notifications.Request
{
    /// <summary>
    /// A push message from the server, handed to the initialised core.
    /// </summary>
    public abstract class AbstractIncommingPushRequest<C> : AbstractInitializedRequest<IncomingPushResponse, C> where C : ISharedCore
    {
        /// <summary>
        /// The push message's id.
        /// </summary>
        public string Id { get; set; } = string.Empty;

        /// <summary>
        /// The push message's content (often JSON).
        /// </summary>
        public string Message { get; set; } = string.Empty;
    }
}
