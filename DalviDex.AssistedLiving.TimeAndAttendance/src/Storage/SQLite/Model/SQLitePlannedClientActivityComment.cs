/*
 * Persists a free-text comment tied to a planned client activity through that activity's id. The
 * constructor taking a PlannedClientActivityComment fills the row through MapFromModel. MapToModel
 * copies the activity id, subject and body back once the base identifiable-object mapping
 * succeeds.
 */
using SQLite;
using SharedCore.Storage.BaseSQLite.Model;
using DalviDex.AssistedLiving.TimeAndAttendance.Model;

namespace DalviDex.AssistedLiving.TimeAndAttendance.Storage.SQLite.Model
{
    class SQLitePlannedClientActivityComment : SQLiteIdentifiableObject
    {
        internal static readonly string TABLE_NAME = "PlannedClientActivityComment";
        internal static readonly string COLUMN_ACTIVITY_ID = "PlannedClientActivityId";
        internal static readonly string COLUMN_SUBJECT = "Subject";
        internal static readonly string COLUMN_BODY = "Body";

        #region Column mappings
        /// <summary>
        /// Indexed makes sqlite-net create an index on this column when it creates the table, which
        /// speeds up finding every comment for one activity id.
        /// </summary>
        [Column("PlannedClientActivityId"), MaxLength(12), Indexed]
        public string PlannedClientActivityId { get; set; } = string.Empty;
        [Column("Subject"), MaxLength(50)]
        public string Subject { get; set; } = string.Empty;
        /// <summary>
        /// MaxLength only sets the declared column size when sqlite-net creates the table; SQLite
        /// itself does not cut longer text.
        /// </summary>
        [Column("Body"), MaxLength(4000)]
        public string Body { get; set; } = string.Empty;
        #endregion

        public SQLitePlannedClientActivityComment()
        {
        }

        public SQLitePlannedClientActivityComment(PlannedClientActivityComment comment)
        {
            // The result is ignored; a failed mapping leaves all three strings empty.
            this.MapFromModel(comment);
        }

        public override bool MapFromModel(object modelObject)
        {
            if (!base.MapFromModel(modelObject)) return false;
            if (modelObject is PlannedClientActivityComment comment)
            {
                this.PlannedClientActivityId = comment.PlannedClientActivityId;
                this.Subject = comment.Subject;
                this.Body = comment.Body;
                return true;
            }
            return false;
        }

        public override bool MapToModel(object modelObject)
        {
            if (!base.MapToModel(modelObject)) return false;
            if (modelObject is PlannedClientActivityComment comment)
            {
                comment.PlannedClientActivityId = this.PlannedClientActivityId;
                comment.Subject = this.Subject;
                comment.Body = this.Body;
                return true;
            }
            return false;
        }
    }
}
