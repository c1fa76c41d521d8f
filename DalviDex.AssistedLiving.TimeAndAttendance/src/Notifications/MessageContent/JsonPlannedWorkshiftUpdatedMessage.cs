/*
 * JSON body for an updated planned workshift; the PlannedWorkShiftId key, with a capital S, maps
 * to PlannedWorkshiftId.
 */
using Newtonsoft.Json;

namespace DalviDex.AssistedLiving.TimeAndAttendance.Notifications.MessageContent
{
    public class JsonPlannedWorkshiftUpdatedMessage
    {
        [JsonProperty("PlannedWorkShiftId")]
        public int PlannedWorkshiftId { get; set; }

        [JsonProperty("ResourceId")]
        public int ResourceId { get; set; }
    }
}
