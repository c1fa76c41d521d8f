using Android.Provider;
using SharedCore.Identification;
using Xamarin.Forms;

[assembly: Dependency(typeof(RalriTra.Device.UniqueDeviceIdentifier))]
namespace RalriTra.Device
{
    /// <summary>
    /// The Android ids of this device: the android_id of Settings.Secure, and the device's own
    /// Bluetooth address (hex digits without separators) as the secondary id.
    /// </summary>
    public class UniqueDeviceIdentifier : IUniqueDeviceIdentifier
    {
        private const string BLUETOOTH_ADDRESS = "bluetooth_address";

        public string GetUniqueDeviceIdentifier()
        {
            return Settings.Secure.GetString(Android.App.Application.Context.ContentResolver, Settings.Secure.AndroidId) ?? string.Empty;
        }

        public string GetSecondaryDeviceIdentifier()
        {
            string address = Settings.Secure.GetString(Android.App.Application.Context.ContentResolver, BLUETOOTH_ADDRESS);
            return (address ?? string.Empty).Replace(":", string.Empty).ToUpperInvariant();
        }
    }
}
