/*
 * Reply to starting a SITHS session, carrying the session id for the later login and a URL to
 * redirect to.
 */
using Newtonsoft.Json;

namespace DalviDex.AssistedLiving.Server.Response
{
    internal class JsonSithsBeginSessionResponse
    {
        [JsonProperty("SessionId")]
        internal string SessionId { get; set; } = string.Empty;
        [JsonProperty("RedirectUrl")]
        internal string RedirectUrl { get; set; } = string.Empty;
    }
}
