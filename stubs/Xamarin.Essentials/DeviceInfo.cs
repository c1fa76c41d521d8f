// Stands in for Xamarin.Essentials.DeviceInfo (Xamarin.Essentials 1.8.1): the device the app runs on, a physical phone.
namespace Xamarin.Essentials
{
    public enum DeviceType
    {
        Unknown = 0,
        Physical = 1,
        Virtual = 2
    }

    public static class DeviceInfo
    {
        /// <summary>The host plays a physical phone: Bluetooth and the other device features are there.</summary>
        public static DeviceType DeviceType => DeviceType.Physical;

        public static string Model => "AndroidHost";
    }
}
