/*
 * Links a planned activity to a service by id. The ServiceId string is copied to and from the
 * PlannedService model once the base identifiable-object mapping succeeds, and false is returned
 * if that mapping fails or the object is not a PlannedService.
 */
using Newtonsoft.Json;
using DalviDex.AssistedLiving.Server.Objects;

namespace DalviDex.AssistedLiving.TimeAndAttendance.Server.Model
{
    public class JsonPlannedService : JsonIdentifiableObject
    {
        [JsonProperty("ServiceId")]
        public string ServiceId { get; set; } = string.Empty;


        public override bool MapFromModel(object modelObject)
        {
            if (!base.MapFromModel(modelObject)) return false;

            if (modelObject is TimeAndAttendance.Model.PlannedService service)
            {
                ServiceId = service.ServiceId;
                return true;
            }

            return false;
        }

        public override bool MapToModel(object modelObject)
        {
            if (!base.MapToModel(modelObject)) return false;

            if (modelObject is TimeAndAttendance.Model.PlannedService service)
            {
                service.ServiceId = ServiceId;
                return true;
            }

            return false;
        }
    }
}
