/*
 * Signing request body with a resource id; JsonProperty lets Newtonsoft.Json serialize the
 * internal property.
 */
using SharedCore.Server.Json;
using Newtonsoft.Json;

namespace DalviDex.AssistedLiving.PersonalAssistance.Server.Request
{
    class JsonTimesheetSignRequest
    {
        [JsonProperty("ResourceId")]
        internal string ResourceId { get; set; } = string.Empty;
    }
}
