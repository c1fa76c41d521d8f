/*
 * Maps a planned activity comment's subject and body between JSON and the model after the base
 * JSON object mapping. It returns false if that mapping fails or the target has another type.
 */
using System;
using Newtonsoft.Json;
using SharedCore.Server.Json.Objects;

namespace DalviDex.AssistedLiving.TimeAndAttendance.Server.Model
{
    public class JsonPlannedActivityComment : JsonBaseObject
    {
        [JsonProperty("Subject")]
        public string Subject { get; set; } = string.Empty;
        [JsonProperty("Body")]
        public string Body { get; set; } = string.Empty;


        public override bool MapFromModel(object modelObject)
        {
            if (!base.MapFromModel(modelObject)) return false;

            if (modelObject is TimeAndAttendance.Model.PlannedClientActivityComment comment)
            {
                this.Subject = comment.Subject;
                this.Body = comment.Body;
                return true;
            }

            return false;
        }

        public override bool MapToModel(object modelObject)
        {
            if (!base.MapToModel(modelObject)) return false;

            if (modelObject is TimeAndAttendance.Model.PlannedClientActivityComment comment)
            {
                // Each call makes a new id of 32 hex digits without hyphens, from the "N" format.
                // Mapping the same JSON twice therefore yields two comments with different ids,
                // and any earlier ObjectId is replaced.
                comment.ObjectId = Guid.NewGuid().ToString("N");
                comment.Subject = Subject;
                comment.Body = Body;
                return true;
            }

            return false;
        }
    }
}
