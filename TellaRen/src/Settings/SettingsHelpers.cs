/*
 * Provides static helpers for core settings: one copies the core token into secure storage, the
 * other checks that the stored registration settings are all present.
 */
using System.Threading.Tasks;
using DalviDex.AssistedLiving.Settings;
using SharedCore.Settings;
using Xamarin.Essentials.Interfaces;

namespace TellaRen.Settings
{
    internal static class SettingsHelpers
    {
        /// <summary>
        /// Writes only when the stored token is non-blank. A null, empty or whitespace value writes
        /// nothing, leaving secure storage as it was. The token setting itself is not cleared here.
        /// </summary>
        internal static async Task MigrateCoreTokenToSecureStorage(ISettingsManager settingsManager, ISecureStorage secureStorage)
        {
            var lastKnownValue = settingsManager.GetCoreSetting<string>(SharedSettingTypes.CoreToken);
            if (!string.IsNullOrWhiteSpace(lastKnownValue))
            {
                await secureStorage.SetAsync("CoreToken", lastKnownValue);
            }
        }

        /// <summary>
        /// Returns true only when the app token, device id and web service URL are all non-empty,
        /// and it stops at the first missing one. A whitespace-only value counts as present here,
        /// unlike in the token migration's IsNullOrWhiteSpace check.
        /// </summary>
        public static bool IsCoreRegistered(ISettingsManager settingsManager)
        {
            var applicationToken = settingsManager.GetCoreSetting<string>(SharedSettingTypes.AppToken);
            if (string.IsNullOrEmpty(applicationToken))
            {
                return false;
            }

            var deviceId = settingsManager.GetCoreSetting<string>(SharedSettingTypes.DeviceId);
            if (string.IsNullOrEmpty(deviceId))
            {
                return false;
            }

            var webServiceUrl = settingsManager.GetCoreSetting<string>(AssistedLivingSettingTypes.WebServiceURL);
            if (string.IsNullOrEmpty(webServiceUrl))
            {
                return false;
            }

            return true;
        }
    }
}
