/*
 * Login request body carrying a name, a password and a one-time code under the key YubicoOTP.
 */
using Newtonsoft.Json;

namespace DalviDex.AssistedLiving.Server.Request
{
    internal class JsonYubiKeyLoginRequest
    {
        #region Properties

        [JsonProperty("LoginName")]
        internal string LoginName { get; set; } = string.Empty;
        [JsonProperty("Password")]
        internal string Password { get; set; } = string.Empty;
        [JsonProperty("YubicoOTP")]
        internal string YubicoOTP { get; set; } = string.Empty;

        #endregion
    }
}
