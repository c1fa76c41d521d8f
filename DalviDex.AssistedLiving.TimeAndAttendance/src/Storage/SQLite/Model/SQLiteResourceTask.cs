/*
 * Persists a ResourceTask with its name, sort position, a selectability flag and an optional
 * category id. There is only a default constructor, so rows are filled by calling MapFromModel on
 * a new instance. MapToModel writes the four fields back after the base mapping succeeds and the
 * object proves to be a ResourceTask.
 */
using SQLite;
using SharedCore.Storage.BaseSQLite.Model;
using DalviDex.AssistedLiving.TimeAndAttendance.Model;

namespace DalviDex.AssistedLiving.TimeAndAttendance.Storage.SQLite.Model
{
    class SQLiteResourceTask : SQLiteIdentifiableObject
    {
        /// <summary>
        /// The column constants repeat the Column attribute strings below and must be changed
        /// together with them.
        /// </summary>
        internal static readonly string TABLE_NAME = "SQLiteResourceTask";
        internal static readonly string COLUMN_NAME = "Name";
        internal static readonly string COLUMN_SORT_ORDER = "SortOrder";
        internal static readonly string COLUMN_RESOURCE_ACTIVITY_SELECTABLE = "ResourceActivitySelectable";
        internal static readonly string COLUMN_RESOURCE_TASK_CATEGORY_ID = "ResourceTaskCategoryId";

        #region Properties

        [Column("Name")]
        public string Name { get; set; } = string.Empty;

        /// <summary>
        /// Not nullable, so a row created without mapping holds 0 here.
        /// </summary>
        [Column("SortOrder")]
        public int SortOrder { get; set; }

        [Column("ResourceActivitySelectable")]
        public bool ResourceActivitySelectable { get; set; }

        /// <summary>
        /// Nullable, so NULL marks a task without a category and stays distinct from a category id
        /// of 0.
        /// </summary>
        [Column("ResourceTaskCategoryId")]
        public int? ResourceTaskCategoryId { get; set; }

        #endregion

        public override bool MapFromModel(object modelObject)
        {
            if (!base.MapFromModel(modelObject)) return false;
            if (modelObject is ResourceTask task)
            {
                this.Name = task.Name;
                this.SortOrder = task.SortOrder;
                this.ResourceActivitySelectable = task.ResourceActivitySelectable;
                this.ResourceTaskCategoryId = task.ResourceTaskCategoryId;
                return true;
            }
            return false;
        }
        
        public override bool MapToModel(object modelObject)
        {
            if (!base.MapToModel(modelObject)) return false;
            if (modelObject is ResourceTask task)
            {
                task.Name = this.Name;
                task.SortOrder = this.SortOrder;
                task.ResourceActivitySelectable = this.ResourceActivitySelectable;
                task.ResourceTaskCategoryId = this.ResourceTaskCategoryId;
                return true;
            }
            return false;
        }
    }
}
