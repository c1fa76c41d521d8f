using Android.Content;
using Android.OS;
using SharedCore.ApplicationConfiguration;
using Xamarin.Forms;

[assembly: Dependency(typeof(RalriTra.ApplicationConfiguration.ManagedApplicationConfiguration))]
namespace RalriTra.ApplicationConfiguration
{
    /// <summary>
    /// The values a device management (MDM) system sets for the app, read from Android's app
    /// restrictions (managed configuration). An unset value gives an empty string.
    /// </summary>
    public class ManagedApplicationConfiguration : IApplicationConfiguration
    {
        public const string LICENSE_KEY = "LicenseKey";
        public const string DEVICE_NAME = "DeviceName";
        public const string DEVICE_PHONENUMBER = "DevicePhonenumber";

        public string GetLicenseKeyConfiguration()
        {
            return GetRestriction(LICENSE_KEY);
        }

        public string GetDeviceNameConfiguration()
        {
            return GetRestriction(DEVICE_NAME);
        }

        public string GetDevicePhonenumberConfiguration()
        {
            return GetRestriction(DEVICE_PHONENUMBER);
        }

        private static string GetRestriction(string key)
        {
            RestrictionsManager restrictionsManager = Android.App.Application.Context.GetSystemService(Context.RestrictionsService) as RestrictionsManager;
            Bundle restrictions = restrictionsManager?.ApplicationRestrictions;
            return restrictions?.GetString(key) ?? string.Empty;
        }
    }
}
