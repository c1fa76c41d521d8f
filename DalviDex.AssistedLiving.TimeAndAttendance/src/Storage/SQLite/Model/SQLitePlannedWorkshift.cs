/*
 * Stores a PlannedWorkshift. SQLiteWorkshift maps the shared UTC times, owner ids and state, and
 * this class adds a name, a description and a completion flag. Mapping accepts only a
 * PlannedWorkshift and stops with false when any base level fails.
 */
using SQLite;
using DalviDex.AssistedLiving.TimeAndAttendance.Model;

namespace DalviDex.AssistedLiving.TimeAndAttendance.Storage.SQLite.Model
{
    class SQLitePlannedWorkshift : SQLiteWorkshift
    {
        internal static readonly string TABLE_NAME = "PlannedWorkshifts";
        internal static readonly string COLUMN_NAME = "Name";
        internal static readonly string COLUMN_DESCRIPTION = "Description";
        internal static readonly string COLUMN_IS_COMPLETED = "IsCompleted";

        #region Column mappings

        [Column("Name")]
        public string Name { get; set; } = string.Empty;
        [Column("Description")]
        public string Description { get; set; } = string.Empty;
        [Column("IsCompleted")]
        public bool IsCompleted { get; set; }

        #endregion

        /// <summary>
        /// There is no model constructor here, so a row is built with the default constructor and
        /// then filled by this method.
        /// </summary>
        public override bool MapFromModel(object modelObject)
        {
            if (!base.MapFromModel(modelObject)) return false;
            if (modelObject is PlannedWorkshift plannedWorkshift)
            {
                this.Name = plannedWorkshift.Name;
                this.Description = plannedWorkshift.Description;
                this.IsCompleted = plannedWorkshift.IsCompleted;
                return true;
            }
            return false;
        }
        
        public override bool MapToModel(object modelObject)
        {
            // The base mapping runs first, so the model receives StartTime and EndTime marked as
            // UTC before the name, description and IsCompleted are set.
            if (!base.MapToModel(modelObject)) return false;
            if (modelObject is PlannedWorkshift plannedWorkshift)
            {
                plannedWorkshift.Name = this.Name;
                plannedWorkshift.Description = this.Description;
                plannedWorkshift.IsCompleted = this.IsCompleted;
                return true;
            }
            return false;
        }


    }
}
