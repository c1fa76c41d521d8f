/*
 * Maps a planned resource activity's name, description, start and end times and organization both
 * ways between JSON and the PlannedResourceActivity model, after the base identifiable-object
 * mapping has succeeded. Times travel as strings in JSON, while the model holds them as nullable
 * values. A false result means either the base mapping failed or the object was of another type.
 */
using Newtonsoft.Json;
using SharedCore.Helpers;
using DalviDex.AssistedLiving.Server.Objects;

namespace DalviDex.AssistedLiving.TimeAndAttendance.Server.Model
{
    internal class JsonPlannedResourceActivity : JsonIdentifiableObject
    {
        [JsonProperty("Name")]
        internal string Name { get; set; } = string.Empty;
        [JsonProperty("Description")]
        internal string Description { get; set; } = string.Empty;
        [JsonProperty("StartTime")]
        internal string StartTime { get; set; } = string.Empty;
        [JsonProperty("EndTime")]
        internal string EndTime { get; set; } = string.Empty;
        [JsonProperty("OrganizationId")]
        internal string OrganizationId { get; set; } = string.Empty;


        public override bool MapFromModel(object modelObject)
        {
            if (!base.MapFromModel(modelObject)) return false;

            if (modelObject is TimeAndAttendance.Model.PlannedResourceActivity activity)
            {
                this.Name = activity.Name;
                this.Description = activity.Description;
                // A missing model time becomes an empty string rather than a formatted timestamp;
                // only times that are set get formatted.
                this.StartTime = activity.StartTime.HasValue ? DateTimeHandler.GetISO8601UTCString(activity.StartTime.Value) : string.Empty;
                this.EndTime = activity.EndTime.HasValue ? DateTimeHandler.GetISO8601UTCString(activity.EndTime.Value) : string.Empty;
                this.OrganizationId = activity.OrganizationId;
                return true;
            }
            return false;
        }

        public override bool MapToModel(object modelObject)
        {
            if (!base.MapToModel(modelObject)) return false;

            // Map to Model.PlannedResourceActivity.
            if (modelObject is TimeAndAttendance.Model.PlannedResourceActivity activity)
            {
                activity.Name = this.Name;
                activity.Description = this.Description;
                // Always assigns a value, so a null time in the model is replaced by whatever the
                // helper returns. ToUniversalTime then turns a local result into UTC, so 09:30
                // local at UTC+1 gives 08:30 UTC.
                activity.StartTime = DateTimeHandler.GetLocalDateTimeFromISO8601UTCString(StartTime).ToUniversalTime();
                activity.EndTime = DateTimeHandler.GetLocalDateTimeFromISO8601UTCString(EndTime).ToUniversalTime();
                activity.OrganizationId = this.OrganizationId;
                return true;
            }

            return false;
        }
    }
}
