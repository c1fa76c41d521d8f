/*
 * Maps a ServiceCategory to a row with just a name beside the base identity fields. Each mapping
 * direction needs the base mapping to succeed and the object to be a ServiceCategory.
 */
using SQLite;
using SharedCore.Storage.BaseSQLite.Model;
using DalviDex.AssistedLiving.TimeAndAttendance.Model;

namespace DalviDex.AssistedLiving.TimeAndAttendance.Storage.SQLite.Model
{
    class SQLiteServiceCategory : SQLiteIdentifiableObject
    {
        internal static readonly string TABLE_NAME = "ServiceCategories";
        internal static readonly string COLUMN_NAME = "Name";

        #region Properties
        /// <summary>
        /// The 64-character limit only sizes the declared column when sqlite-net creates the table;
        /// it does not truncate longer names.
        /// </summary>
        [Column("Name"), MaxLength(64)]
        public string Name { get; set; } = string.Empty;

        #endregion

        public override bool MapFromModel(object modelObject)
        {
            if (!base.MapFromModel(modelObject)) return false;
            if (modelObject is ServiceCategory category)
            {
                this.Name = category.Name;
                return true;
            }
            return false;
        }
        
        public override bool MapToModel(object modelObject)
        {
            if (!base.MapToModel(modelObject)) return false;
            if (modelObject is ServiceCategory category)
            {
                category.Name = this.Name;
                return true;
            }
            return false;
        }
    }
}
