/*
 * Maps a planned workshift between the domain model and its JSON form, converting times to and
 * from ISO 8601 UTC strings and the organization id between string and int. Both directions run
 * the base mapping first and return false if that fails or if the object is not a
 * PlannedWorkshift.
 */
using System;
using System.Collections.Generic;
using Newtonsoft.Json;
using SharedCore.Helpers;
using SharedCore.Model.Mapper;
using DalviDex.AssistedLiving.Server.Objects;
using DalviDex.AssistedLiving.TimeAndAttendance.Model;

namespace DalviDex.AssistedLiving.TimeAndAttendance.Server.Model
{
    public class JsonPlannedWorkshift : JsonIdentifiableObject
    {
        [JsonProperty("Name")]
        internal string Name { get; set; } = String.Empty;

        [JsonProperty("Description")]
        internal string Description { get; set; } = String.Empty;

        [JsonProperty("StartTime")]
        internal string StartTime { get; set; } = String.Empty;

        [JsonProperty("EndTime")]
        internal string EndTime { get; set; } = String.Empty;

        [JsonProperty("OrganizationId")]
        internal int OrganizationId { get; set; }
        [JsonProperty("PlannedClientActivities")]
        internal List<JsonPlannedClientActivities> PlannedClientActivities { get; set; } = new List<JsonPlannedClientActivities>();
        [JsonProperty("PlannedResourceActivities")]
        internal List<JsonPlannedResourceActivity> PlannedResourceActivities { get; set; } = new List<JsonPlannedResourceActivity>();

        public override bool MapFromModel(object modelObject)
        {
            // A false from the base mapping ends the call before any field here is written.
            if (!base.MapFromModel(modelObject))
            {
                return false;
            }

            if (modelObject is PlannedWorkshift model)
            {
                Name = model.Name;
                Description = model.Description;
                StartTime = DateTimeHandler.GetISO8601UTCString(model.StartTime);
                // A null EndTime becomes an empty string rather than a date string.
                EndTime = model.EndTime.HasValue ? DateTimeHandler.GetISO8601UTCString(model.EndTime.Value) : string.Empty;
                // int.Parse throws FormatException if the model's organization id is not a whole
                // number. For example, "12" maps to 12, but "A12" throws instead of making the
                // method return false.
                OrganizationId = int.Parse(model.OrganizationId);
                return true;
            }

            return false;
        }

        public override bool MapToModel(object modelObject)
        {
            if (!base.MapToModel(modelObject))
            {
                return false;
            }

            if (modelObject is PlannedWorkshift model)
            {
                model.Name = Name;
                model.Description = Description;
                // The helper's result passes through ToUniversalTime, so the model receives a UTC
                // value whenever the helper returns a local one.
                model.StartTime = DateTimeHandler.GetLocalDateTimeFromISO8601UTCString(StartTime).ToUniversalTime();
                // An empty EndTime string leaves the end time null, matching the HasValue
                // check used when mapping from the model.
                model.EndTime = string.IsNullOrEmpty(EndTime) ? (DateTime?)null : DateTimeHandler.GetLocalDateTimeFromISO8601UTCString(EndTime).ToUniversalTime();
                // The int goes back as its plain decimal string, so 12 becomes "12" and leading
                // zeros in an original string id would not survive a round trip.
                model.OrganizationId = OrganizationId.ToString();
                return true;
            }

            return false;
        }
    }
}
