/*
 * Maps an activity note to and from its JSON shape by implementing the mapper interface directly,
 * with no base mapping, so any object other than an ActivityNote returns false. The note type id
 * is a number in JSON but a string in the model.
 */
using Newtonsoft.Json;
using SharedCore.Helpers;
using SharedCore.Model.Mapper;
using SharedCore.Server.Json.Objects;

namespace DalviDex.AssistedLiving.TimeAndAttendance.Server.Model
{
    internal class JsonNote : IMappedModelObject
    {
        [JsonProperty("Text")]
        internal string Text { get; set; } = string.Empty;
        [JsonProperty("NoteTypeId")]
        internal int NoteTypeId { get; set; }
        [JsonProperty("WrittenAt")]
        internal string WrittenAt { get; set; } = string.Empty;


        public virtual bool MapFromModel(object modelObject)
        {
            if (modelObject is TimeAndAttendance.Model.ActivityNote note)
            {
                this.Text = note.Text;
                // int.Parse throws if the model's id is null or not an integer: "7" gives 7, but
                // "A7" throws.
                this.NoteTypeId = int.Parse(note.NoteTypeId);
                this.WrittenAt = DateTimeHandler.GetISO8601UTCString(note.WrittenAt);
                return true;
            }

            return false;
        }

        public virtual bool MapToModel(object modelObject)
        {
            if (modelObject is TimeAndAttendance.Model.ActivityNote note)
            {
                note.Text = this.Text;
                note.NoteTypeId = this.NoteTypeId.ToString() ?? "";
                note.WrittenAt = SharedCore.Helpers.DateTimeHandler.GetUTCDateTimeFromISO8601UTCString(this.WrittenAt);
                return true;
            }

            return false;
        }
    }
}
