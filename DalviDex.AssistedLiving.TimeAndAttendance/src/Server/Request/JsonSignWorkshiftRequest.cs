/*
 * JSON body recording when a work shift was signed and the id of whoever signed it.
 */
using Newtonsoft.Json;

namespace DalviDex.AssistedLiving.TimeAndAttendance.Server.Request
{
    internal class JsonSignWorkshiftRequest
    {
        [JsonProperty("SignedAt")]
        public string SignedAt { get; set; } = string.Empty;
        [JsonProperty("SignedById")]
        public string SignedById { get; set; } = string.Empty;
    }
}
