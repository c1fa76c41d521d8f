/*
 * JSON body carrying only the end time of a work shift, as a string.
 */
using Newtonsoft.Json;

namespace DalviDex.AssistedLiving.TimeAndAttendance.Server.Request
{
    internal class JsonEndWorkshiftRequest
    {
        [JsonProperty("EndTime")]
        public string EndTime { get; set; } = string.Empty;
    }
}
