/*
 * SAML login result: all the JsonLoginResponse fields plus a ResourceId.
 */
using Newtonsoft.Json;

namespace DalviDex.AssistedLiving.Server.Response
{
    internal class JsonSamlLoginResponse : JsonLoginResponse
    {
        #region Properties

        [JsonProperty("ResourceId")]
        internal string ResourceId { get; set; } = string.Empty;

        #endregion
    }
}
