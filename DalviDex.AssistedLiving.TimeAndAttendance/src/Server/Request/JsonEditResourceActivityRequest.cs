/*
 * JSON body for editing a resource activity, with times as strings and the performed task nested.
 */
using Newtonsoft.Json;
using DalviDex.AssistedLiving.TimeAndAttendance.Server.Model;

namespace DalviDex.AssistedLiving.TimeAndAttendance.Server.Request
{
    internal class JsonEditResourceActivityRequest
    {
        /// <summary>
        /// Has no initializer, so it stays null when the JSON omits it.
        /// </summary>
        [JsonProperty("PerformedTask")]
        public JsonPerformedResourceTask PerformedTask { get; set; }
        [JsonProperty("StartTime")]
        public string StartTime { get; set; } = string.Empty;
        [JsonProperty("EndTime")]
        public string EndTime { get; set; } = string.Empty;
        [JsonProperty("EditedAt")]
        public string EditedAt { get; set; } = string.Empty;
    }
}
