/*
 * JSON body for starting a work shift, carrying the start time and the resource, device,
 * organization and planned work shift ids as strings that default to empty.
 */
using Newtonsoft.Json;

namespace DalviDex.AssistedLiving.TimeAndAttendance.Server.Request
{
    internal class JsonStartWorkshiftRequest
    {
        [JsonProperty("StartTime")]
        public string StartTime { get; set; } = string.Empty;
        [JsonProperty("ResourceId")]
        public string ResourceId { get; set; } = string.Empty;
        [JsonProperty("DeviceId")]
        public string DeviceId { get; set; } = string.Empty;
        [JsonProperty("OrganizationId")]
        public string OrganizationId { get; set; } = string.Empty;
        [JsonProperty("PlannedWorkShiftId")]
        public string PlannedWorkShiftId { get; set; } = string.Empty;
    }
}
