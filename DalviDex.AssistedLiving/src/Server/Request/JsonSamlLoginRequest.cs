/*
 * Request body for a SAML login, carrying the token under the key SamlToken.
 */
using Newtonsoft.Json;

namespace DalviDex.AssistedLiving.Server.Request
{
    internal class JsonSamlLoginRequest
    {
        #region Properties

        [JsonProperty("SamlToken")]
        internal string SamlToken { get; set; } = string.Empty;

        #endregion
    }
}
