/*
 * JSON body for ending a resource activity; PerformedTask has no initializer and stays null unless
 * the JSON supplies it.
 */
using Newtonsoft.Json;
using DalviDex.AssistedLiving.TimeAndAttendance.Server.Model;

namespace DalviDex.AssistedLiving.TimeAndAttendance.Server.Request
{
    internal class JsonEndResourceActivityRequest
    {
        [JsonProperty("PerformedTask")]
        public JsonPerformedResourceTask PerformedTask { get; set; }
        [JsonProperty("EndTime")]
        public string EndTime { get; set; } = string.Empty;
        [JsonProperty("EndedAt")]
        public string EndedAt { get; set; } = string.Empty;
    }
}
