/*
 * Registers the device for push notifications with the backend and skips the server call when the
 * native token has not changed. RegisterForNotification first asks the platform for a token and
 * stops, leaving HasBeenRegistred untouched, if the token is blank. It then compares the token
 * with the one stored in core settings and calls the server only when they differ. The new token
 * is saved only after the server reports success, so a rejected or failed registration is tried
 * again on the next call.
 */
using System.Threading.Tasks;
using SharedCore.Helpers;
using SharedCore.Logging;
using SharedCore.Notifications;
using SharedCore.Settings;
using DalviDex.AssistedLiving.Server;

namespace DalviDex.AssistedLiving.Notifications
{
    public class NotificationManager : AbstractNotificationManager
    {
        private const string DEBUG_TAG = "NotificationManager";

        private readonly ServerConnection server;
        private readonly ISettingsManager settings;
        public NotificationManager(ISettingsManager settingsManager, ServerConnection serverConnection)
        {
            this.settings = settingsManager;
            this.server = serverConnection;
        }

        public async override Task RegisterForNotification()
        {
            await this.nativeNotifications.RegisterForNativeNotifications();

            if (string.IsNullOrWhiteSpace(this.nativeNotifications.DeviceToken))
            {
                Logger.Warn(DEBUG_TAG, "No native DeviceToken for Notifications avaible");
                return;
            }

            // The stored token is written only after a successful registration, so a match means
            // this token is already registered. HasBeenRegistred is set without contacting the
            // server.
            if (this.nativeNotifications.DeviceToken == this.settings.GetCoreSetting<string>(SharedSettingTypes.NotificationsNativeDeviceToken))
            {
                Logger.Info(DEBUG_TAG, $"No change in native device token detected, no need to register token with backend, DeviceToken: {this.nativeNotifications.DeviceToken.MaskWithStars()}.");
                this.HasBeenRegistred = true;
                return;
            }

            try
            {
                Logger.Debug(DEBUG_TAG, $"Registering for Notifications with RenritoCare, DeviceToken: {this.nativeNotifications.DeviceToken.MaskWithStars()}.");

                this.HasBeenRegistred = await this.server.RegisterForNotifications(this.nativeNotifications.DeviceToken);
                if (this.HasBeenRegistred)
                {
                    await this.settings.UpdateCoreSetting<string>(SharedSettingTypes.NotificationsNativeDeviceToken, this.nativeNotifications.DeviceToken);
                }
            }
            catch (System.Exception ex)
            {
                // If the server call throws, HasBeenRegistred keeps its previous value and the
                // stored token stays unchanged. The exception is only logged.
                Logger.Error(DEBUG_TAG, $"Failed to register for Notifications with RenritoCare, DeviceToken: {this.nativeNotifications.DeviceToken.MaskWithStars()}. Exception: {ex}", ex);
            }
        }
    }
}
