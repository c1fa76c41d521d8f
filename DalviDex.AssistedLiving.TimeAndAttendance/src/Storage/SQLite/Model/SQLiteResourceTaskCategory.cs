/*
 * Maps a ResourceTaskCategory to a row holding only a name beside the base identity fields. Both
 * directions return false when the base mapping fails or the object is of another type.
 */
using SQLite;
using SharedCore.Storage.BaseSQLite.Model;
using DalviDex.AssistedLiving.TimeAndAttendance.Model;

namespace DalviDex.AssistedLiving.TimeAndAttendance.Storage.SQLite.Model
{
    class SQLiteResourceTaskCategory : SQLiteIdentifiableObject
    {
        internal static readonly string TABLE_NAME = "SQLiteResourceTaskCategory";
        internal static readonly string COLUMN_NAME = "Name";

        #region Properties
        /// <summary>
        /// MaxLength(64) only sets the declared column size when sqlite-net creates the table;
        /// SQLite does not enforce it, so longer names are stored whole.
        /// </summary>
        [Column("Name"), MaxLength(64)]
        public string Name { get; set; } = string.Empty;

        #endregion

        public override bool MapFromModel(object modelObject)
        {
            if (!base.MapFromModel(modelObject)) return false;
            if (modelObject is ResourceTaskCategory category)
            {
                this.Name = category.Name;
                return true;
            }
            return false;
        }

        public override bool MapToModel(object modelObject)
        {
            if (!base.MapToModel(modelObject)) return false;
            if (modelObject is ResourceTaskCategory category)
            {
                category.Name = this.Name;
                return true;
            }
            return false;
        }
    }
}
