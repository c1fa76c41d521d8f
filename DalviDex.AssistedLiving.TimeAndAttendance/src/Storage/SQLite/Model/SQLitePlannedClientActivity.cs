/*
 * Adds a completion flag and an optional travel time to the client activity row mapped by
 * SQLiteClientActivity. Both mapping directions defer to the base first and accept only a
 * PlannedClientActivity.
 */
using System;
using SQLite;
using DalviDex.AssistedLiving.TimeAndAttendance.Model;

namespace DalviDex.AssistedLiving.TimeAndAttendance.Storage.SQLite.Model
{
    class SQLitePlannedClientActivity : SQLiteClientActivity
    {
        internal static readonly string COLUMN_IS_COMPLETED = "IsCompleted";

        #region Column mappings

        [Column("IsCompleted")]
        public bool IsCompleted { get; set; }

        /// <summary>
        /// The property is TravelTime but the column is PlannedTravelTime, so queries must use the
        /// column name. A null TimeSpan is kept as NULL.
        /// </summary>
        [Column("PlannedTravelTime")]
        public TimeSpan? TravelTime { get; set; }

        #endregion

        public override bool MapFromModel(object modelObject)
        {
            if (!base.MapFromModel(modelObject)) return false;
            if (modelObject is PlannedClientActivity activity)
            {
                this.IsCompleted = activity.IsCompleted;
                this.TravelTime = activity.TravelTime;
                return true;
            }
            return false;
        }

        public override bool MapToModel(object modelObject)
        {
            if (!base.MapToModel(modelObject)) return false;
            if (modelObject is PlannedClientActivity activity)
            {
                activity.IsCompleted = this.IsCompleted;
                activity.TravelTime = this.TravelTime;
                return true;
            }
            return false;
        }
    }
}
