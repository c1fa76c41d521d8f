/*
 * Stores a resource activity carried out on the device, with its planning link, the task it was
 * done for, edited times and separate start and end reporting flags. SQLiteResourceActivity's
 * mapping runs first and must succeed before the columns declared here are copied, and the order
 * is the same in both directions.
 */
using System;
using SQLite;
using DalviDex.AssistedLiving.TimeAndAttendance.Model;

namespace DalviDex.AssistedLiving.TimeAndAttendance.Storage.SQLite.Model
{
    /// <summary>
    /// Record of a resource activity done on the device: planning link, task, edits and the
    /// reporting flags.
    /// </summary>
    class SQLitePerformedResourceActivity : SQLiteResourceActivity
    {
        internal static readonly string TABLE_NAME = "PerformedResourceActivity";

        #region Column mappings

        [Column("IsPrePlanned")]
        public bool IsPrePlanned { get; set; }

        [Column("PlannedId"), MaxLength(32)]
        public string PlannedId { get; set; } = string.Empty;

        /// <summary>
        /// ResourceTaskId is the one column here with no counterpart in
        /// SQLitePerformedClientActivity, which keeps receipts, a status and a double-manning flag
        /// instead.
        /// </summary>
        [Column("ResourceTaskId"), MaxLength(32)]
        public string ResourceTaskId { get; set; } = string.Empty;

        [Column("PlannedStartTime")]
        public DateTime? PlannedStartTime { get; set; }

        [Column("PlannedEndTime")]
        public DateTime? PlannedEndTime { get; set; }

        /// <summary>
        /// Edited times are kept beside the base start and end times, so a round trip keeps both.
        /// </summary>
        [Column("EditTime")]
        public DateTime? EditTime { get; set; }

        [Column("EditedStartTime")]
        public DateTime? EditedStartTime { get; set; }

        [Column("EditedEndTime")]
        public DateTime? EditedEndTime { get; set; }

        /// <summary>
        /// Start and end reporting are tracked apart, so a row can show a reported start while its
        /// end is still pending.
        /// </summary>
        [Column("StartReported")]
        public bool StartReported { get; set; }

        [Column("EndReported")]
        public bool EndReported { get; set; }

        [Column("ValidationFailureMessage")]
        public string ValidationFailureMessage { get; set; } = string.Empty;

        #endregion

        public SQLitePerformedResourceActivity()
        {
        }

        /// <summary>
        /// The bool result of MapFromModel is ignored. A failed mapping leaves the columns here at
        /// false, null or empty.
        /// </summary>
        public SQLitePerformedResourceActivity(PerformedResourceActivity activity)
        {
            this.MapFromModel(activity);
        }

        public override bool MapFromModel(object modelObject)
        {
            if (!base.MapFromModel(modelObject)) return false;
            if (modelObject is PerformedResourceActivity activity)
            {
                this.IsPrePlanned = activity.IsPrePlanned;
                this.PlannedId = activity.PlannedId;
                this.ResourceTaskId = activity.ResourceTaskId;
                // Planned and edited times are stored as given, with no UTC conversion on the way
                // in and no kind set on the way back.
                this.PlannedStartTime = activity.PlannedStartTime;
                this.PlannedEndTime = activity.PlannedEndTime;
                this.EditTime = activity.EditTime;
                this.EditedStartTime = activity.EditedStartTime;
                this.EditedEndTime = activity.EditedEndTime;
                this.StartReported = activity.StartReported;
                this.EndReported = activity.EndReported;
                this.ValidationFailureMessage = activity.ValidationFailureMessage;
                return true;
            }
            return false;
        }

        public override bool MapToModel(object modelObject)
        {
            if (!base.MapToModel(modelObject)) return false;
            if (modelObject is PerformedResourceActivity activity)
            {
                activity.IsPrePlanned = this.IsPrePlanned;
                activity.PlannedId = this.PlannedId;
                activity.ResourceTaskId = this.ResourceTaskId;
                activity.PlannedStartTime = this.PlannedStartTime;
                activity.PlannedEndTime = this.PlannedEndTime;
                activity.EditTime = this.EditTime;
                activity.EditedStartTime = this.EditedStartTime;
                activity.EditedEndTime = this.EditedEndTime;
                activity.StartReported = this.StartReported;
                activity.EndReported = this.EndReported;
                activity.ValidationFailureMessage = this.ValidationFailureMessage;
                return true;
            }
            return false;
        }
    }
}
