/*
 * Copies a PerformedSpecifiedTime to and from its row: the category id, the performed client
 * activity it belongs to, and the duration. The base SQLiteSpecifiedTime mapping runs first, and
 * the copy stops if that mapping returns false or the model is of another type.
 */
using SQLite;
using DalviDex.AssistedLiving.TimeAndAttendance.Model;

namespace DalviDex.AssistedLiving.TimeAndAttendance.Storage.SQLite.Model
{
    /// <summary>
    /// Time recorded on a client activity for one specified-time category. The category columns
    /// come from SQLiteSpecifiedTime; the duration is kept in its three parts.
    /// </summary>
    class SQLitePerformedSpecifiedTime : SQLiteSpecifiedTime
    {
        internal static readonly string COLUMN_SPECIFIED_TIME_CATEGORY_ID = "SpecifiedTimeCategoryId";
        internal static readonly string COLUMN_PERFORMED_CLIENT_ACTIVITY_ID = "PerformedClientActivityId";

        #region Column mappings
        [Column("SpecifiedTimeCategoryId"), MaxLength(32)]
        public string SpecifiedTimeCategoryId { get; set; } = string.Empty;

        /// <summary>
        /// Indexed so that the times recorded on one performed client activity can be fetched by
        /// its id.
        /// </summary>
        [Column("PerformedClientActivityId"), MaxLength(32), Indexed]
        public string PerformedClientActivityId { get; set; } = string.Empty;

        /// <summary>
        /// The three parts are stored exactly as the model holds them, with no carrying between
        /// them. 1 h 30 min 0 s is kept as 1, 30 and 0, while a value of 90 minutes would be kept
        /// as 0, 90 and 0 rather than folded into hours.
        /// </summary>
        [Column("DurationHours")]
        public int DurationHours { get; set; }

        [Column("DurationMinutes")]
        public int DurationMinutes { get; set; }

        [Column("DurationSeconds")]
        public int DurationSeconds { get; set; }
        #endregion

        public override bool MapFromModel(object modelObject)
        {
            if (!base.MapFromModel(modelObject)) return false;
            if (modelObject is PerformedSpecifiedTime specifiedTime)
            {
                this.SpecifiedTimeCategoryId = specifiedTime.SpecifiedTimeCategoryId;
                this.PerformedClientActivityId = specifiedTime.PerformedClientActivityId;
                // Hours, minutes and seconds are copied one by one, so any limit on their ranges
                // has to come from the model.
                this.DurationHours = specifiedTime.DurationHours;
                this.DurationMinutes = specifiedTime.DurationMinutes;
                this.DurationSeconds = specifiedTime.DurationSeconds;
                return true;
            }
            return false;
        }

        public override bool MapToModel(object modelObject)
        {
            if (!base.MapToModel(modelObject)) return false;
            if (modelObject is PerformedSpecifiedTime specifiedTime)
            {
                specifiedTime.SpecifiedTimeCategoryId = this.SpecifiedTimeCategoryId;
                specifiedTime.PerformedClientActivityId = this.PerformedClientActivityId;
                specifiedTime.DurationHours = this.DurationHours;
                specifiedTime.DurationMinutes = this.DurationMinutes;
                specifiedTime.DurationSeconds = this.DurationSeconds;
                return true;
            }
            return false;
        }
    }
}
