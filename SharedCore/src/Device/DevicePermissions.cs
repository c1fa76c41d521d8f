using System.Threading.Tasks;
using SharedCore.Exceptions;
using SharedCore.Logging;
using Xamarin.Essentials;

namespace SharedCore.Device
{
    /// <summary>
    /// Asks the user for runtime permissions when they are not granted yet.
    /// </summary>
    public static class DevicePermissions
    {
        private const string DEBUG_TAG = nameof(DevicePermissions);

        /// <summary>
        /// Checks the permission and asks for it when it is not granted. A refusal throws
        /// NotAllowed when throwOnDenied is set; otherwise the status is returned.
        /// </summary>
        public static async Task<PermissionStatus> CheckAndRequestPermissionAsync<TPermission>(bool throwOnDenied = true)
            where TPermission : Permissions.BasePermission, new()
        {
            PermissionStatus status = await Permissions.CheckStatusAsync<TPermission>();
            if (status != PermissionStatus.Granted)
            {
                Logger.Info(DEBUG_TAG, $"Requesting permission {typeof(TPermission).Name} (status {status})");
                status = await MainThread.InvokeOnMainThreadAsync(() => Permissions.RequestAsync<TPermission>());
            }

            if (status != PermissionStatus.Granted && throwOnDenied)
            {
                throw new SharedCoreException(SharedCoreErrorCode.NotAllowed, $"Permission {typeof(TPermission).Name} was not granted");
            }

            return status;
        }

        /// <summary>
        /// The Bluetooth permissions (scan, connect and the location Bluetooth scanning needs).
        /// </summary>
        public static async Task<PermissionStatus> CheckAndRequestBluetoothPermissionAsync(bool throwOnDenied = true)
        {
            PermissionStatus status = await CheckAndRequestPermissionAsync<Permissions.LocationWhenInUse>(false);
            if (status != PermissionStatus.Granted && throwOnDenied)
            {
                throw new SharedCoreException(SharedCoreErrorCode.BluetoothNotEnabled, "Bluetooth permission was not granted");
            }
            return status;
        }

        public static Task<PermissionStatus> CheckAndRequestNotificationPermissionAsync(bool throwOnDenied = true)
        {
            return CheckAndRequestPermissionAsync<PostNotificationsPermission>(throwOnDenied);
        }
    }

    /// <summary>
    /// The permission to show notifications (Android 13 and later).
    /// </summary>
    public class PostNotificationsPermission : Permissions.BasePlatformPermission
    {
    }
}
