/*
 * Holds a planned client activity as received in JSON, including its planned services, comments
 * and optional travel time, and maps it onto the PlannedClientActivity model. Only the model-bound
 * direction is overridden here, so MapFromModel is whatever the base class provides. The base
 * mapping runs first, and a false result or a target of another type stops the copy.
 */
using Newtonsoft.Json;
using SharedCore.Helpers;
using System.Collections.Generic;
using DalviDex.AssistedLiving.Server.Objects;

namespace DalviDex.AssistedLiving.TimeAndAttendance.Server.Model
{
    public class JsonPlannedClientActivities : JsonIdentifiableObject
    {
        [JsonProperty("Name")]
        public string Name { get; set; } = string.Empty;
        [JsonProperty("Description")]
        public string Description { get; set; } = string.Empty;
        [JsonProperty("StartTime")]
        public string StartTime { get; set; } = string.Empty;
        [JsonProperty("EndTime")]
        public string EndTime { get; set; } = string.Empty;
        [JsonProperty("OrganizationId")]
        public string OrganizationId { get; set; } = string.Empty;
        [JsonProperty("ClientId")]
        public string ClientId { get; set; } = string.Empty;
        [JsonProperty("ResourceId")]
        public string ResourceId { get; set; } = string.Empty;
        /// <summary>
        /// MapToModel does not copy this list or the comments list, so the nested services and
        /// comments remain only here.
        /// </summary>
        [JsonProperty("PlannedServices")]
        public List<JsonPlannedService> PlannedServices { get; set; } = new List<JsonPlannedService>();
        [JsonProperty("PlannedActivityComments")]
        public List<JsonPlannedActivityComment> PlannedActivityComments { get; set; } = new List<JsonPlannedActivityComment>();
        [JsonProperty("TravelTime")]
        public System.TimeSpan? TravelTime { get; set; }


        public override bool MapToModel(object modelObject)
        {
            if (!base.MapToModel(modelObject)) return false;

            // Map to Model.PlannedClientActivity.
            if (modelObject is TimeAndAttendance.Model.PlannedClientActivity activity)
            {
                activity.Name = Name;
                activity.Description = Description;
                // The helper's result is passed through ToUniversalTime, so the model holds UTC. A
                // local 10:00 in a UTC+2 zone becomes 08:00 UTC, while a value already marked UTC
                // is left unchanged.
                activity.StartTime = DateTimeHandler.GetLocalDateTimeFromISO8601UTCString(StartTime).ToUniversalTime();
                activity.EndTime = DateTimeHandler.GetLocalDateTimeFromISO8601UTCString(EndTime).ToUniversalTime();
                activity.OrganizationId = OrganizationId;
                activity.ClientId = ClientId;
                activity.ResourceId = ResourceId;
                activity.TravelTime = TravelTime;
                return true;
            }

            return false;
        }
    }
}
