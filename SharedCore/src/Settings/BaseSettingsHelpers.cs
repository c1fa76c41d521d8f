using System;
using System.Threading.Tasks;
using SharedCore.Helpers;

namespace SharedCore.Settings
{
    public class BaseSettingsHelpers
    {
        /// <summary>
        /// Makes a new random core token (32 hex digits), stores it as the CoreToken setting and
        /// returns it. The app hands it with every request it makes of the core.
        /// </summary>
        public static async Task<string> GenerateNewToken(ISettingsManager settingsManager)
        {
            byte[] tokenBytes = new byte[16];
            SecureRandom.GetBytes(tokenBytes);
            string token = Convert.ToHexString(tokenBytes);
            await settingsManager.UpdateCoreSetting(SharedSettingTypes.CoreToken, token);
            return token;
        }
    }
}
