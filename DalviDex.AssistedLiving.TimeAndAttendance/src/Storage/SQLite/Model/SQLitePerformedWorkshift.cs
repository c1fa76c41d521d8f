/*
 * Stores a PerformedWorkshift as a row. SQLiteWorkshift maps the shared shift fields: times
 * converted to UTC, owner ids and state. This class adds whether the shift was pre-planned, the id
 * and times of the planned shift, two reported flags and a validation message. Mapping in either
 * direction runs the chain from SQLiteIdentifiableObject through SQLiteWorkshift to this class. It
 * returns false as soon as one level fails or the object is not a PerformedWorkshift.
 */
using System;
using SQLite;
using DalviDex.AssistedLiving.TimeAndAttendance.Model;

namespace DalviDex.AssistedLiving.TimeAndAttendance.Storage.SQLite.Model
{
    class SQLitePerformedWorkshift : SQLiteWorkshift
    {
        /// <summary>
        /// The column constants repeat the Column attribute strings below, so renaming a column
        /// means changing both the constant and the attribute.
        /// </summary>
        internal static readonly string TABLE_NAME = "PerformedWorkshifts";
        internal static readonly string COLUMN_IS_PRE_PLANNED = "IsPrePlanned";
        internal static readonly string COLUMN_PLANNED_ID = "PlannedId";
        internal static readonly string COLUMN_PLANNED_START = "PlannedStartTime";
        internal static readonly string COLUMN_PLANNED_END = "PlannedEndTime";
        internal static readonly string COLUMN_START_REPORTED = "StartReported";
        internal static readonly string COLUMN_END_REPORTED = "EndReported";
        internal static readonly string COLUMN_VALIDATION_FAILURE_MESSAGES = "ValidationFailureMessage";

        #region Column mappings

        [Column("IsPrePlanned")]
        public bool IsPrePlanned { get; set; }

        [Column("PlannedId"), MaxLength(32)]
        public string PlannedId { get; set; } = string.Empty;

        /// <summary>
        /// Nullable, so an unset planned time is stored as NULL and stays distinct from any real
        /// date.
        /// </summary>
        [Column("PlannedStartTime"), MaxLength(32)]
        public DateTime? PlannedStartTime { get; set; }

        [Column("PlannedEndTime"), MaxLength(32)]
        public DateTime? PlannedEndTime { get; set; }

        [Column("StartReported")]
        public bool StartReported { get; set; }

        [Column("EndReported")]
        public bool EndReported { get; set; }

        [Column("ValidationFailureMessage")]
        public string ValidationFailureMessage { get; set; } = string.Empty;
        #endregion

        public SQLitePerformedWorkshift()
        {
        }

        public SQLitePerformedWorkshift(PerformedWorkshift workshift)
        {
            // The mapping result is ignored; on failure the row keeps its default values.
            this.MapFromModel(workshift);
        }

        public override bool MapFromModel(object modelObject)
        {
            if (!base.MapFromModel(modelObject)) return false;
            if (modelObject is PerformedWorkshift performedWorkshift)
            {
                this.IsPrePlanned = performedWorkshift.IsPrePlanned;
                this.PlannedId = performedWorkshift.PlannedId;
                // The planned times are copied as they are, without the UTC conversion that
                // SQLiteWorkshift applies to StartTime and EndTime. MapToModel gives them back
                // without setting their Kind.
                this.PlannedStartTime = performedWorkshift.PlannedStartTime;
                this.PlannedEndTime = performedWorkshift.PlannedEndTime;
                this.StartReported = performedWorkshift.StartReported;
                this.EndReported = performedWorkshift.EndReported;
                this.ValidationFailureMessage = performedWorkshift.ValidationFailureMessage;
                return true;
            }
            return false;
        }

        public override bool MapToModel(object modelObject)
        {
            // The base mapping runs first, so SQLiteWorkshift restores StartTime and EndTime as
            // UTC before the fields below are copied.
            if (!base.MapToModel(modelObject)) return false;
            if (modelObject is PerformedWorkshift performedWorkshift)
            {
                performedWorkshift.IsPrePlanned = this.IsPrePlanned;
                performedWorkshift.PlannedId = this.PlannedId;
                performedWorkshift.PlannedStartTime = this.PlannedStartTime;
                performedWorkshift.PlannedEndTime = this.PlannedEndTime;
                performedWorkshift.StartReported = this.StartReported;
                performedWorkshift.EndReported = this.EndReported;
                performedWorkshift.ValidationFailureMessage = this.ValidationFailureMessage;
                return true;
            }
            return false;
        }
    }
}
