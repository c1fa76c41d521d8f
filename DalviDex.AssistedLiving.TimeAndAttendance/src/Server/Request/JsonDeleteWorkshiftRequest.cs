/*
 * JSON body naming, by id, the work shift to delete; it has no mapping code.
 */
using Newtonsoft.Json;

namespace DalviDex.AssistedLiving.TimeAndAttendance.Server.Request
{
    internal class JsonDeleteWorkshiftRequest
    {
        [JsonProperty("WorkshiftId")]
        public string WorkshiftId { get; set; } = string.Empty;
    }
}
