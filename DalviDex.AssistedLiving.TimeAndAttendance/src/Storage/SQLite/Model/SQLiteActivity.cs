/*
 * Maps the columns shared by activity records to and from an Activity model, and is the base that
 * client and resource activity records extend. Each override first runs the base mapping and stops
 * with false if that fails. It then fills its own columns only when the object is an Activity.
 * Subclasses stack their columns on top in the same way, so a record maps fully only when every
 * level succeeds.
 */
using System;
using SQLite;
using SharedCore.Storage.BaseSQLite.Model;
using DalviDex.AssistedLiving.TimeAndAttendance.Model;

namespace DalviDex.AssistedLiving.TimeAndAttendance.Storage.SQLite.Model
{
    /// <summary>
    /// Shared columns of every activity record: times, texts, owning shift, resource and state.
    /// Times are stored as UTC, as the shift records do.
    /// </summary>
    abstract class SQLiteActivity : SQLiteIdentifiableObject
    {
        /// <summary>
        /// Column names for queries. They repeat the literals in the Column attributes below, so
        /// renaming a column means changing both.
        /// </summary>
        internal static readonly string COLUMN_START_TIME = "StartTime";
        internal static readonly string COLUMN_END_TIME = "EndTime";
        internal static readonly string COLUMN_NAME = "Name";
        internal static readonly string COLUMN_DESCRIPTION = "Description";
        internal static readonly string COLUMN_ORGANIZATION_ID = "OrganizationId";
        internal static readonly string COLUMN_WORKSHIFT_ID = "WorkshiftId";
        internal static readonly string COLUMN_RESOURCE_ID = "ResourceId";
        internal static readonly string COLUMN_STATE = "State";

        #region Column mappings

        [Column("StartTime")]
        public DateTime? StartTime { get; set; }

        [Column("EndTime")]
        public DateTime? EndTime { get; set; }

        [Column("Name")]
        public string Name { get; set; } = string.Empty;

        [Column("Description")]
        public string Description { get; set; } = string.Empty;

        /// <summary>
        /// MaxLength sets the declared column size; SQLite itself does not enforce it.
        /// </summary>
        [Column("OrganizationId"), MaxLength(32)]
        public string OrganizationId { get; set; } = string.Empty;

        [Column("WorkshiftId"), MaxLength(32), Indexed]
        public string WorkshiftId { get; set; } = string.Empty;

        [Column("ResourceId"), MaxLength(32)]
        public string ResourceId { get; set; } = string.Empty;

        [Column("State")]
        public ActivityState State { get; set; }

        #endregion

        public override bool MapFromModel(object modelObject)
        {
            if (!base.MapFromModel(modelObject)) return false;
            if (modelObject is Activity activity)
            {
                // ToUniversalTime treats local and unspecified kinds as local time, so 10:00 local
                // in a UTC+2 zone is stored as 08:00. Values already in UTC are left as they are.
                this.StartTime = activity.StartTime?.ToUniversalTime();
                this.EndTime = activity.EndTime?.ToUniversalTime();
                this.Name = activity.Name;
                this.Description = activity.Description;
                this.OrganizationId = activity.OrganizationId;
                this.WorkshiftId = activity.WorkshiftId;
                this.ResourceId = activity.ResourceId;
                this.State = activity.CurrentState;
                return true;
            }
            return false;
        }

        public override bool MapToModel(object modelObject)
        {
            if (!base.MapToModel(modelObject)) return false;
            if (modelObject is Activity activity)
            {
                // Read-back values are labelled UTC without shifting their ticks, so the stored
                // 08:00 comes back as 08:00 UTC and matches what MapFromModel wrote.
                activity.StartTime = (this.StartTime != null) ? DateTime.SpecifyKind(this.StartTime.Value, DateTimeKind.Utc) : (DateTime?)null;
                activity.EndTime = (this.EndTime != null) ? DateTime.SpecifyKind(this.EndTime.Value, DateTimeKind.Utc) : (DateTime?)null;
                activity.Name = this.Name;
                activity.Description = this.Description;
                activity.OrganizationId = this.OrganizationId;
                activity.WorkshiftId = this.WorkshiftId;
                activity.ResourceId = this.ResourceId;
                activity.CurrentState = this.State;
                return true;
            }
            return false;
        }
    }
}
