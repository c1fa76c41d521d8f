/*
 * Stores activity notes as rows and copies each note's text, write time, activity link and note
 * type to and from ActivityNote models. The constructor that takes a model fills the row through
 * MapFromModel, which lets the base record map its fields first and only then copies the note's
 * own.
 */
using System;
using SQLite;
using SharedCore.Storage.BaseSQLite.Model;
using DalviDex.AssistedLiving.TimeAndAttendance.Model;

namespace DalviDex.AssistedLiving.TimeAndAttendance.Storage.SQLite.Model
{
    /// <summary>
    /// Note written on an activity, linked by ActivityId and tagged with a note type.
    /// </summary>
    class SQLiteActivityNote : SQLiteIdentifiableObject
    {
        internal static readonly string TABLE_NAME = "ActivityNote";
        internal static readonly string COLUMN_WRITTEN_AT = "WrittenAt";
        internal static readonly string COLUMN_TEXT = "Text";
        internal static readonly string COLUMN_ACTIVITY_ID = "ActivityId";
        internal static readonly string COLUMN_NOTE_TYPE_ID = "NoteTypeId";

        #region Column mappings
        [Column("WrittenAt")]
        public DateTime WrittenAt { get; set; }

        [Column("Text")]
        public string Text { get; set; } = string.Empty;

        /// <summary>
        /// Indexed so that the notes of one activity can be found by ActivityId without scanning
        /// the whole table.
        /// </summary>
        [Column("ActivityId"), MaxLength(32), Indexed]
        public string ActivityId { get; set; } = string.Empty;

        [Column("NoteTypeId"), MaxLength(32)]
        public string NoteTypeId { get; set; } = string.Empty;
        #endregion

        public SQLiteActivityNote()
        {
        }

        /// <summary>
        /// The bool returned by MapFromModel is dropped. If the mapping stops early, the note
        /// columns keep their defaults: empty strings and DateTime.MinValue.
        /// </summary>
        public SQLiteActivityNote(ActivityNote activityNote)
        {
            this.MapFromModel(activityNote);
        }

        public override bool MapFromModel(object modelObject)
        {
            if (!base.MapFromModel(modelObject)) return false;
            if (modelObject is ActivityNote note)
            {
                // WrittenAt is copied with its kind unchanged and gets none of the UTC conversion
                // that activity times get.
                this.WrittenAt = note.WrittenAt;
                this.Text = note.Text;
                this.ActivityId = note.ActivityId;
                this.NoteTypeId = note.NoteTypeId;
                return true;
            }
            return false;
        }

        public override bool MapToModel(object modelObject)
        {
            if (!base.MapToModel(modelObject)) return false;
            if (modelObject is ActivityNote note)
            {
                note.WrittenAt = this.WrittenAt;
                note.Text = this.Text;
                note.ActivityId = this.ActivityId;
                note.NoteTypeId = this.NoteTypeId;
                return true;
            }
            return false;
        }
    }
}
