/*
 * An abstract base row shared by SQLitePlannedWorkshift and SQLitePerformedWorkshift, mapping the
 * start and end times, organization and resource ids, and state. Times are converted to UTC on the
 * way in. On the way out, the DateTimeKind that storage does not keep is restored as Utc.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using SQLite;
using SharedCore.Storage.BaseSQLite.Model;
using DalviDex.AssistedLiving.TimeAndAttendance.Model;

namespace DalviDex.AssistedLiving.TimeAndAttendance.Storage.SQLite.Model
{
    abstract class SQLiteWorkshift : SQLiteIdentifiableObject
    {
        internal static readonly string COLUMN_START_TIME = "StartTime";
        internal static readonly string COLUMN_END_TIME = "EndTime";
        internal static readonly string COLUMN_ORGANIZATION_ID = "OrganizationId";
        internal static readonly string COLUMN_RESOURCE_ID = "ResourceId";
        internal static readonly string COLUMN_STATE = "State";

        #region Column mappings

        [Column("StartTime")]
        public DateTime StartTime { get; set; }

        /// <summary>
        /// A nullable end time: a missing end is kept as NULL and passes through both mappings
        /// unchanged.
        /// </summary>
        [Column("EndTime")]
        public DateTime? EndTime { get; set; }

        [Column("OrganizationId"), MaxLength(32)]
        public string OrganizationId { get; set; } = string.Empty;

        [Column("ResourceId"), MaxLength(32)]
        public string ResourceId { get; set; } = string.Empty;

        [Column("State")]
        public WorkshiftState State { get; set; }

        #endregion

        public override bool MapFromModel(object modelObject)
        {
            if (!base.MapFromModel(modelObject)) return false;
            if (modelObject is Workshift workshift)
            {
                // ToUniversalTime treats a Local or Unspecified value as local time, so at UTC+2,
                // 09:00 local is stored as 07:00. A value that is already Utc is left unchanged.
                this.StartTime = workshift.StartTime.ToUniversalTime();
                this.EndTime = workshift.EndTime?.ToUniversalTime();
                this.OrganizationId = workshift.OrganizationId;
                this.ResourceId = workshift.ResourceId;
                this.State = workshift.State;
                return true;
            }
            return false;
        }
        
        public override bool MapToModel(object modelObject)
        {
            if (!base.MapToModel(modelObject)) return false;
            if (modelObject is Workshift workshift)
            {
                // SpecifyKind only relabels the stored ticks as Utc without shifting them, so a
                // stored 07:00 comes back as 07:00 UTC, which is 09:00 at UTC+2.
                workshift.StartTime = DateTime.SpecifyKind(this.StartTime, DateTimeKind.Utc);
                workshift.EndTime = (EndTime != null) ? DateTime.SpecifyKind(this.EndTime.Value, DateTimeKind.Utc) : (DateTime?)null;
                workshift.OrganizationId = this.OrganizationId;
                workshift.ResourceId = this.ResourceId;
                workshift.State = State;
                return true;
            }
            return false;
        }
    }
}
