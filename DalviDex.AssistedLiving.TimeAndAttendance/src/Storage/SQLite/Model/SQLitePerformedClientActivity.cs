/*
 * Stores a client activity carried out on the device. The row holds its link to planning, any
 * edited times, the start and end receipts, its status and whether the start and end have been
 * reported. Mapping runs through SQLiteClientActivity and SQLiteActivity first, so the shared
 * times, texts and client link are handled there, and this class copies only the columns declared
 * here. The constructor that takes a model fills a row through the same chain.
 */
using System;
using SQLite;
using DalviDex.AssistedLiving.DigitalKey.Model;
using DalviDex.AssistedLiving.TimeAndAttendance.Model;

namespace DalviDex.AssistedLiving.TimeAndAttendance.Storage.SQLite.Model
{
    /// <summary>
    /// Record of a client visit done on the device: planning link, edits, receipts and the
    /// reporting flags.
    /// </summary>
    class SQLitePerformedClientActivity : SQLiteClientActivity
    {
        internal static readonly string TABLE_NAME = "PerformedClientActivity";

        #region Column mappings

        /// <summary>
        /// Marks whether the visit came from planning. PlannedId, PlannedStartTime and
        /// PlannedEndTime carry the planning link and are copied whatever this flag holds.
        /// </summary>
        [Column("IsPrePlanned")]
        public bool IsPrePlanned { get; set; }

        [Column("PlannedId"), MaxLength(32)]
        public string PlannedId { get; set; } = string.Empty;

        [Column("PlannedStartTime")]
        public DateTime? PlannedStartTime { get; set; }

        [Column("PlannedEndTime")]
        public DateTime? PlannedEndTime { get; set; }

        /// <summary>
        /// EditTime and the edited start and end are kept beside the base StartTime and EndTime, so
        /// a round trip keeps both the base times and the edited ones.
        /// </summary>
        [Column("EditTime")]
        public DateTime? EditTime { get; set; }

        [Column("EditedStartTime")]
        public DateTime? EditedStartTime { get; set; }

        [Column("EditedEndTime")]
        public DateTime? EditedEndTime { get; set; }

        [Column("IsDoubleManned")]
        public bool IsDoubleManned { get; set; }

        /// <summary>
        /// Each receipt is a type plus a device id, one pair for the start and one for the end. The
        /// type uses RenritoObjectType from the digital key model.
        /// </summary>
        [Column("StartActivityReceiptType")]
        public RenritoObjectType StartActivityReceiptType { get; set; }

        [Column("StartActivityReceiptDeviceId")]
        public string StartActivityReceiptDeviceId { get; set; } = string.Empty;

        [Column("EndActivityReceiptType")]
        public RenritoObjectType EndActivityReceiptType { get; set; }

        [Column("EndActivityReceiptDeviceId")]
        public string EndActivityReceiptDeviceId { get; set; } = string.Empty;

        [Column("Status")]
        public ActivityStatus Status { get; set; }

        /// <summary>
        /// Start and end are reported separately, so a row can show its start as reported while its
        /// end is still pending.
        /// </summary>
        [Column("StartReported")]
        public bool StartReported { get; set; }

        [Column("EndReported")]
        public bool EndReported { get; set; }

        [Column("ValidationFailureMessage")]
        public string ValidationFailureMessage { get; set; } = string.Empty;

        #endregion

        public SQLitePerformedClientActivity()
        {
        }

        /// <summary>
        /// The mapping result is dropped. If any level fails, the columns not yet reached keep
        /// their defaults: false, null, empty or zero.
        /// </summary>
        public SQLitePerformedClientActivity(PerformedClientActivity activity)
        {
            this.MapFromModel(activity);
        }

        public override bool MapFromModel(object modelObject)
        {
            if (!base.MapFromModel(modelObject)) return false;
            if (modelObject is PerformedClientActivity activity)
            {
                this.IsPrePlanned = activity.IsPrePlanned;
                this.PlannedId = activity.PlannedId;
                // Planned and edited times are copied with their kind unchanged. StartTime and
                // EndTime differ: SQLiteActivity turns them to UTC on the way in and labels them
                // UTC on the way out.
                this.PlannedStartTime = activity.PlannedStartTime;
                this.PlannedEndTime = activity.PlannedEndTime;
                this.EditTime = activity.EditTime;
                this.EditedStartTime = activity.EditedStartTime;
                this.EditedEndTime = activity.EditedEndTime;
                this.IsDoubleManned = activity.IsDoubleManned;
                this.StartActivityReceiptType = activity.StartActivityReceiptType;
                this.StartActivityReceiptDeviceId = activity.StartActivityReceiptDeviceId;
                this.EndActivityReceiptType = activity.EndActivityReceiptType;
                this.EndActivityReceiptDeviceId = activity.EndActivityReceiptDeviceId;
                this.Status = activity.Status;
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
            if (modelObject is PerformedClientActivity activity)
            {
                activity.IsPrePlanned = this.IsPrePlanned;
                activity.PlannedId = this.PlannedId;
                activity.PlannedStartTime = this.PlannedStartTime;
                activity.PlannedEndTime = this.PlannedEndTime;
                activity.EditTime = this.EditTime;
                activity.EditedStartTime = this.EditedStartTime;
                activity.EditedEndTime = this.EditedEndTime;
                activity.IsDoubleManned = this.IsDoubleManned;
                activity.StartActivityReceiptType = this.StartActivityReceiptType;
                activity.StartActivityReceiptDeviceId = this.StartActivityReceiptDeviceId;
                activity.EndActivityReceiptType = this.EndActivityReceiptType;
                activity.EndActivityReceiptDeviceId = this.EndActivityReceiptDeviceId;
                activity.Status = this.Status;
                activity.StartReported = this.StartReported;
                activity.EndReported = this.EndReported;
                activity.ValidationFailureMessage = this.ValidationFailureMessage;
                return true;
            }
            return false;
        }
    }
}
