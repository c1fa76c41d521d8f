/*
 * Request body that starts a SITHS login session by sending a callback URL.
 */
using Newtonsoft.Json;

namespace DalviDex.AssistedLiving.Server.Request
{
    internal class JsonSithsBeginSessionRequest
    {
        [JsonProperty("CallbackUrl")]
        internal string CallbackUrl { get; set; } = string.Empty;
    }
}
