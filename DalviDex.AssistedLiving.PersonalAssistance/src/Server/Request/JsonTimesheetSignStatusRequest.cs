/*
 * Request body asking the status of a signing session by resource and session id. JsonProperty
 * makes Newtonsoft.Json include both internal properties.
 */
using SharedCore.Server.Json;
using Newtonsoft.Json;

namespace DalviDex.AssistedLiving.PersonalAssistance.Server.Request
{
    class JsonTimesheetSignStatusRequest
    {
        [JsonProperty("ResourceId")]
        internal string ResourceId { get; set; } = string.Empty;

        [JsonProperty("SessionId")]
        internal string SessionId { get; set; } = string.Empty;
    }
}
