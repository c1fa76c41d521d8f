/*
 * Keeps note types as rows with a name and a sort position, and copies both to and from
 * ActivityNoteType models after the base record has mapped its own fields.
 */
using SQLite;
using SharedCore.Storage.BaseSQLite.Model;
using DalviDex.AssistedLiving.TimeAndAttendance.Model;

namespace DalviDex.AssistedLiving.TimeAndAttendance.Storage.SQLite.Model
{
    /// <summary>
    /// Note type offered when writing an activity note.
    /// </summary>
    class SQLiteActivityNoteType : SQLiteIdentifiableObject
    {
        internal static readonly string TABLE_NAME = "ActivityNoteType";
        internal static readonly string COLUMN_NAME = "Name";
        internal static readonly string COLUMN_SORT_ORDER = "SortOrder";

        #region Column mappings
        /// <summary>
        /// The 64 declares the column size for a type name. SQLite does not enforce it, so longer
        /// names are still stored.
        /// </summary>
        [Column("Name"), MaxLength(64)]
        public string Name { get; set; } = string.Empty;

        /// <summary>
        /// Holds the position the type takes when the list is ordered; ties and gaps are not
        /// prevented here.
        /// </summary>
        [Column("SortOrder")]
        public int SortOrder { get; set; }
        #endregion

        public SQLiteActivityNoteType()
        {
        }

        /// <summary>
        /// Fills the row from the model. The mapping result is ignored, so a failed mapping leaves
        /// an empty Name and a SortOrder of zero.
        /// </summary>
        public SQLiteActivityNoteType(ActivityNoteType activityNoteType)
        {
            this.MapFromModel(activityNoteType);
        }

        public override bool MapFromModel(object modelObject)
        {
            if (!base.MapFromModel(modelObject)) return false;
            if (modelObject is ActivityNoteType noteType)
            {
                this.Name = noteType.Name;
                this.SortOrder = noteType.SortOrder;
                return true;
            }
            return false;
        }

        public override bool MapToModel(object modelObject)
        {
            if (!base.MapToModel(modelObject)) return false;
            if (modelObject is ActivityNoteType noteType)
            {
                noteType.Name = this.Name;
                noteType.SortOrder = this.SortOrder;
                return true;
            }
            return false;
        }
    }
}
