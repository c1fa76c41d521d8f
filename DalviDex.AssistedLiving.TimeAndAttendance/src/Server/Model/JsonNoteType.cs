/*
 * Maps an activity note type's name and sort order between JSON and the ActivityNoteType model
 * once the base identifiable-object mapping succeeds. A failed base call or a model of another
 * type returns false before the name and sort order are copied.
 */
using Newtonsoft.Json;
using SharedCore.Server.Json.Objects;
using DalviDex.AssistedLiving.Server.Objects;

namespace DalviDex.AssistedLiving.TimeAndAttendance.Server.Model
{
    internal class JsonNoteType : JsonIdentifiableObject
    {
        /// <summary>
        /// Internal, so Newtonsoft reads and writes it only because of the JsonProperty attribute.
        /// </summary>
        [JsonProperty("Name")]
        internal string Name { get; set; } = string.Empty;

        [JsonProperty("SortOrder")]
        internal int SortOrder { get; set; }

        public override bool MapFromModel(object modelObject)
        {
            if (!base.MapFromModel(modelObject)) return false;

            if (modelObject is TimeAndAttendance.Model.ActivityNoteType noteType)
            {
                this.Name = noteType.Name;
                this.SortOrder = noteType.SortOrder;
                return true;
            }

            return false;
        }

        public override bool MapToModel(object modelObject)
        {
            if(!base.MapToModel(modelObject)) return false;

            if (modelObject is TimeAndAttendance.Model.ActivityNoteType noteType)
            {
                noteType.Name = this.Name;
                noteType.SortOrder = this.SortOrder;
                return true;
            }

            return false;
        }
    }
}
