/*
 * Receives Firebase Cloud Messaging pushes and token refreshes for the app. The notification part
 * of a message is shown as a local notification. The data part is turned into an
 * IncomingNotificationRequest and handed to the shared core in MainActivity.RenritoCore, but only
 * when that core exists. Data arrives either as one JSON string under the "message" key or as
 * separate Id, ContentType and Content keys. New registration tokens are passed to the
 * INativeNotifications dependency.
 */
using Android.App;
using Android.Content;
using Firebase.Messaging;
using Newtonsoft.Json;
using SharedCore.Exceptions;
using SharedCore.Helpers;
using SharedCore.Logging;
using SharedCore.Notifications;
using System;
using System.Collections.Generic;
using System.Linq;
using Xamarin.Forms;
using TellaRen.Request;
using TellaRen.Response;
using RalriTra.Notifications;
using static Android.Provider.Contacts;

namespace RalteVia
{
    //The [Service] annotation below is important to allow your app to receive messages
    [Service(Exported = true)]
    [IntentFilter(new string[] { "com.google.firebase.MESSAGING_EVENT" })]
    [IntentFilter(new string[] { "com.google.firebase.INSTANCE_ID_EVENT" })]
    public class DalviDexFirebaseMessagingService : FirebaseMessagingService
    {
        const string DEBUG_TAG = "DalviDexFirebaseMessagingService";
        const string ForgroundNotificationId = "RenritoForegroundPushNotification";

        // The override must return void, so it is declared async void and every failure is caught
        // inside it; nothing propagates back to Firebase.
        public override async void OnMessageReceived(RemoteMessage message)
        {
            try
            {
                Logger.Info(DEBUG_TAG, $"OnMessageReceived Id:{message.MessageId} Type:{message.MessageType} From:{message.From} Sent:{message.SentTime}");
                var notification = message.GetNotification();
                var notificationData = message.Data;
                // A message can carry both a notification and data, and each part is handled on
                // its own, so one push may both show a notification and reach the core.
                if (notification is not null)
                {
                    Logger.Info(DEBUG_TAG, $"Received Notification From: {message.From} Title: {notification.Title} Body: {notification.Body}");
                    SendNotification(notification.Title, notification.Body, notificationData);
                }
                // If the core has not been created, the data part is dropped rather than queued.
                if (notificationData is not null && MainActivity.RenritoCore is not null)
                {
                    Logger.Info(DEBUG_TAG, $"Received MessageData:");
                    foreach (var item in notificationData)
                    {
                        Logger.Info(DEBUG_TAG, $"NotificationData Key: {item.Key} Value: {item.Value}");
                    }
                    // When the "message" key exists, its value is parsed as JSON into
                    // JsonPushMessage; its ContentType becomes MessageType and JsonContent becomes
                    // Message.
                    if (notificationData.Any(pair => pair.Key == "message"))
                    {
                        string jsonString = notificationData["message"];
                        JsonPushMessage jsonPushMessage = JsonConvert.DeserializeObject<JsonPushMessage>(jsonString);
                        await MainActivity.RenritoCore.ProcessRequest<IncomingNotificationRequest, IncomingNotificationResponse>(new IncomingNotificationRequest
                        {
                            Id = jsonPushMessage.Id,
                            MessageType = jsonPushMessage.ContentType,
                            Message = jsonPushMessage.JsonContent
                        });
                    }
                    else
                    {
                        // Indexing throws KeyNotFoundException if Id, ContentType or Content is
                        // absent, and the general catch below logs it. For example, Id "7",
                        // ContentType "Text" and Content "hi" produce a request with those three
                        // values.
                        await MainActivity.RenritoCore.ProcessRequest<IncomingNotificationRequest, IncomingNotificationResponse>(new IncomingNotificationRequest
                        {
                            Id = notificationData["Id"],
                            MessageType = notificationData["ContentType"],
                            Message = notificationData["Content"].ToString()
                        });
                    }

                }
            }
            catch (SharedCoreException ex) when (ex.GetEnumErrorCode() == SharedCoreErrorCode.TellaRen_Not_Initialized)
            {
                Logger.Info(DEBUG_TAG, $"Failed to Process Incomming Notification due to Core not initialized");
                return;
            }
            catch (SharedCoreException ex) when (ex.GetEnumErrorCode() != SharedCoreErrorCode.TellaRen_Not_Initialized)
            {
                Logger.Error(DEBUG_TAG, $"Failed to Process Incoming Notification due to SharedCoreException: {ex}", ex);
            }
            catch (Exception ex)
            {
                Logger.Error(DEBUG_TAG, $"Failed to Process Incoming Notification: {ex}", new Exception("Failed to Process Incoming Notification", ex));
            }
        }

        public override void OnNewToken(string newToken)
        {
            // The token is masked before logging so the full value does not reach the log.
            Logger.Debug(DEBUG_TAG, $"Refreshed token: {newToken.MaskWithStars()}");
            SendRegistrationToServer(newToken);
        }

        void SendRegistrationToServer(string token)
        {
            Logger.Debug(DEBUG_TAG, $"Setting token: {token.MaskWithStars()} to Core");
            // If no INativeNotifications implementation is registered, the token is not stored
            // anywhere.
            var nativeNotificationService = DependencyService.Get<INativeNotifications>();
            if (nativeNotificationService is not null)
                nativeNotificationService.DeviceToken = token;
        }

        // A missing Content key leaves the data null, and a missing ContentType key or one
        // that does not parse becomes Unknown.
        void SendNotification(string title, string body, IDictionary<string, string> notificationData)
        {
            // A new NativeNotifications instance is created here, not the one resolved through
            // DependencyService.
            NativeNotifications nativeNotifications = new NativeNotifications();
            nativeNotifications.DisplayLocalNotification(new LocalNotification
            {
                Title = title,
                Message = body,
                NotificationData = notificationData != null && notificationData.TryGetValue("Content", out var content) ? content : null,
                ContentType = notificationData != null && notificationData.TryGetValue("ContentType", out var contentType)
                    ? contentType.ParseEnum<NotificationContentType>(NotificationContentType.Unknown)
                    : NotificationContentType.Unknown
            });
        }
    }
}
