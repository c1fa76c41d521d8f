/*
 * Login result carrying a session token under the hyphenated key Session-Token, a flag that forces
 * a password change, and a data encryption key. The SAML and SITHS responses extend it.
 */
using Newtonsoft.Json;

namespace DalviDex.AssistedLiving.Server.Response
{
    public class JsonLoginResponse
    {
        #region Properties

        [JsonProperty("Session-Token")]
        public string SessionToken { get; set; } = string.Empty;

        [JsonProperty("MustChangePassword")]
        public bool MustChangePassword { get; set; }

        [JsonProperty("DataEncryptionKey")]
        public string DataEncryptionKey { get; set; } = string.Empty;

        #endregion
    }
}
