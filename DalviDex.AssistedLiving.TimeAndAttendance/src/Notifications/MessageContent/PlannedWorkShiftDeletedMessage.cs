/*
 * Internal JSON body for a deleted planned workshift, carrying integer PlannedWorkShiftId and
 * ResourceId from keys of the same names.
 */
using Newtonsoft.Json;

namespace DalviDex.AssistedLiving.TimeAndAttendance.Notifications.MessageContent
{
    internal class PlannedWorkShiftDeletedMessage
    {
        [JsonProperty("PlannedWorkShiftId")]
        public int PlannedWorkShiftId { get; set; }

        [JsonProperty("ResourceId")]
        public int ResourceId { get; set; }
    }
}
