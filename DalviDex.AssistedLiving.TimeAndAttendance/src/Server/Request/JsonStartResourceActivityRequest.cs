/*
 * JSON body for starting a resource activity: the start time, when it was started, the
 * organization and the planned activity id, all strings that default to empty.
 */
using Newtonsoft.Json;

namespace DalviDex.AssistedLiving.TimeAndAttendance.Server.Request
{
    internal class JsonStartResourceActivityRequest
    {
        [JsonProperty("StartTime")]
        public string StartTime { get; set; } = string.Empty;
        [JsonProperty("StartedAt")]
        public string StartedAt { get; set; } = string.Empty;
        [JsonProperty("OrganizationId")]
        public string OrganizationId { get; set; } = string.Empty;
        [JsonProperty("PlannedActivityId")]
        public string PlannedActivityId { get; set; } = string.Empty;
    }
}
