/*
 * Persists a SpecifiedTime with a name, a sort order, a type and a duration precision, and
 * SQLiteSpecifiedTimeCategory reuses it unchanged. Both mapping directions run the base identity
 * mapping first and copy the four fields only for a SpecifiedTime. There is no model constructor,
 * so callers fill a new row by calling MapFromModel.
 */
using SQLite;
using SharedCore.Storage.BaseSQLite.Model;
using DalviDex.AssistedLiving.TimeAndAttendance.Model;

namespace DalviDex.AssistedLiving.TimeAndAttendance.Storage.SQLite.Model
{
    class SQLiteSpecifiedTime : SQLiteIdentifiableObject
    {
        /// <summary>
        /// TABLE_NAME is declared only here, so SQLiteSpecifiedTimeCategory.TABLE_NAME resolves to
        /// this same value.
        /// </summary>
        internal static readonly string TABLE_NAME = "SpecifiedTimeCategory";
        internal static readonly string COLUMN_NAME = "Name";
        internal static readonly string COLUMN_SORT_ORDER = "SortOrder";
        internal static readonly string COLUMN_SPECIFIED_TIME_TYPE = "SpecifiedTimeType";
        internal static readonly string COLUMN_DURATION_PRECISION = "DurationPrecision";

        #region Column mappings
        [Column("Name"), MaxLength(64)]
        public string Name { get; set; } = string.Empty;

        [Column("SortOrder")]
        public int SortOrder { get; set; }

        /// <summary>
        /// Both enum columns are stored as integers by sqlite-net unless their enums carry
        /// StoreAsText, so changing member values changes the meaning of saved rows.
        /// </summary>
        [Column("SpecifiedTimeType")]
        public SpecifiedTimeType SpecifiedTimeType { get; set; }

        [Column("DurationPrecision")]
        public DurationPrecision DurationPrecision { get; set; }

        #endregion

        public override bool MapFromModel(object modelObject)
        {
            if (!base.MapFromModel(modelObject)) return false;
            if (modelObject is SpecifiedTime specifiedTime)
            {
                this.Name = specifiedTime.Name;
                this.SortOrder = specifiedTime.SortOrder;
                this.SpecifiedTimeType = specifiedTime.SpecifiedTimeType;
                this.DurationPrecision = specifiedTime.DurationPrecision;
                return true;
            }
            return false;
        }
        
        public override bool MapToModel(object modelObject)
        {
            if (!base.MapToModel(modelObject)) return false;
            if (modelObject is SpecifiedTime specifiedTime)
            {
                specifiedTime.Name = this.Name;
                specifiedTime.SortOrder = this.SortOrder;
                specifiedTime.SpecifiedTimeType = this.SpecifiedTimeType;
                specifiedTime.DurationPrecision = this.DurationPrecision;
                return true;
            }
            return false;
        }
    }
}
