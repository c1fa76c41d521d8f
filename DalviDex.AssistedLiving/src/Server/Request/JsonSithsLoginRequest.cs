/*
 * Completes a SITHS login by sending the session id.
 */
using Newtonsoft.Json;

namespace DalviDex.AssistedLiving.Server.Request
{
    internal class JsonSithsLoginRequest
    {
        [JsonProperty("SessionId")]
        internal string SessionId { get; set; } = string.Empty;
    }
}
