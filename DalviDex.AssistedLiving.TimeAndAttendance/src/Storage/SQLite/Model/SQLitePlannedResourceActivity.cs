/*
 * Adds a single completion flag to the resource activity row. Mapping first runs the base mapping,
 * which SQLiteResourceActivity inherits unchanged from SQLiteActivity, and then accepts only a
 * PlannedResourceActivity.
 */
using SQLite;
using DalviDex.AssistedLiving.TimeAndAttendance.Model;

namespace DalviDex.AssistedLiving.TimeAndAttendance.Storage.SQLite.Model
{
    class SQLitePlannedResourceActivity : SQLiteResourceActivity
    {
        internal static readonly string COLUMN_IS_COMPLETED = "IsCompleted";

        #region Column mappings
        [Column("IsCompleted")]
        public bool IsCompleted { get; set; }

        #endregion

        /// <summary>
        /// There is no constructor taking a model, so a row is filled by calling this on a new
        /// instance.
        /// </summary>
        public override bool MapFromModel(object modelObject)
        {
            if (!base.MapFromModel(modelObject)) return false;
            if (modelObject is PlannedResourceActivity activity)
            {
                this.IsCompleted = activity.IsCompleted;

                return true;
            }
            return false;
        }
        
        public override bool MapToModel(object modelObject)
        {
            if (!base.MapToModel(modelObject)) return false;
            if (modelObject is PlannedResourceActivity activity)
            {
                activity.IsCompleted = IsCompleted;
                return true;
            }
            return false;
        }
    }
}
