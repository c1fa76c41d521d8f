/*
 * Sets up push messaging at app start. When Google Play services are usable, it initializes
 * Firebase, turns on automatic messaging setup and asks the registered notification service for
 * the push token, logging a failure of that request instead of waiting for it.
 */
using Android.Content;
using Android.Gms.Common;
using Firebase;
using Firebase.Messaging;
using SharedCore.ApplicationConfiguration;
using SharedCore.Logging;
using SharedCore.Notifications;
using Xamarin.Forms;

namespace RalriTra.Helpers
{
    public static class FirebaseHelper
    {
        private const string DEBUG_TAG = nameof(FirebaseHelper);

        /// <summary>
        /// Starts Firebase Cloud Messaging when Google Play services are there, and fetches the
        /// device's push token for the notification service.
        /// </summary>
        public static void RegisterFirebase(BaseConfiguration configuration)
        {
            Context context = Android.App.Application.Context;
            int playServices = GoogleApiAvailability.Instance.IsGooglePlayServicesAvailable(context);
            // Any status other than Success, such as missing or outdated services, returns here
            // before Firebase is touched.
            if (playServices != ConnectionResult.Success)
            {
                Logger.Warn(DEBUG_TAG, $"No push notifications, Google Play services: {GoogleApiAvailability.Instance.GetErrorString(playServices)}");
                return;
            }

            FirebaseApp.InitializeApp(context);
            FirebaseMessaging.Instance.AutoInitEnabled = true;
            Logger.Info(DEBUG_TAG, $"Firebase registered ({configuration?.GetType().Name})");

            INativeNotifications nativeNotifications = DependencyService.Get<INativeNotifications>();
            // The token request is not awaited, and the continuation runs only when the request
            // faults, so a missing token is logged rather than thrown.
            nativeNotifications?.RegisterForNativeNotifications().ContinueWith(
                t => Logger.Error(DEBUG_TAG, $"No push token: {t.Exception}", t.Exception),
                System.Threading.Tasks.TaskContinuationOptions.OnlyOnFaulted);
        }
    }
}
