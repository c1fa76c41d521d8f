/*
 * Carries the id of a performed resource task in JSON, copying it to and from the task's ObjectId
 * after the base JSON object mapping. A failed base call or a target that is not a ResourceTask
 * returns false.
 */
using Newtonsoft.Json;
using SharedCore.Server.Json.Objects;

namespace DalviDex.AssistedLiving.TimeAndAttendance.Server.Model
{
    internal class JsonPerformedResourceTask : JsonBaseObject
    {
        [JsonProperty("TaskId")]
        internal string TaskId { get; set; } = string.Empty;


        public override bool MapFromModel(object modelObject)
        {
            if (!base.MapFromModel(modelObject)) return false;

            if (modelObject is TimeAndAttendance.Model.ResourceTask task)
            {
                this.TaskId = task.ObjectId;
                return true;
            }

            return false;
        }

        public override bool MapToModel(object modelObject)
        {
            if (!base.MapToModel(modelObject)) return false;

            if (modelObject is TimeAndAttendance.Model.ResourceTask task)
            {
                // Overwrites whatever ObjectId the task already had.
                task.ObjectId = this.TaskId;
                return true;
            }

            return false;
        }
    }
}
