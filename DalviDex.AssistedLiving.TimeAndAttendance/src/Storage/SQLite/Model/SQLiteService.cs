/*
 * Persists a Service with its name, sort order, type, abbreviation, category id and usage, and
 * acts as the base row for SQLiteProvidedService. MapFromModel and MapToModel run the
 * SQLiteIdentifiableObject mapping first. They then copy the six fields only when the object is a
 * Service. Subclasses that call them therefore reach their own fields only after this check
 * passes.
 */
using SQLite;
using SharedCore.Storage.BaseSQLite.Model;
using DalviDex.AssistedLiving.TimeAndAttendance.Model;

namespace DalviDex.AssistedLiving.TimeAndAttendance.Storage.SQLite.Model
{
    class SQLiteService : SQLiteIdentifiableObject
    {
        internal static readonly string TABLE_NAME = "Services";
        internal static readonly string COLUMN_NAME = "Name";
        internal static readonly string COLUMN_SORT_ORDER = "SortOrder";
        internal static readonly string COLUMN_TYPE = "Type";
        internal static readonly string COLUMN_ABBREVIATION = "Abbreviation";
        internal static readonly string COLUMN_SERVICE_CATEGORY_ID = "ServiceCategoryId";

        #region Column mappings

        [Column("Name")]
        public string Name { get; set; } = string.Empty;

        [Column("SortOrder")]
        public int SortOrder { get; set; }

        /// <summary>
        /// Type and Usage are enums, which sqlite-net keeps as integers unless StoreAsText is set
        /// on the enum, so their member order is part of the stored data.
        /// </summary>
        [Column("Type")]
        public ServiceType Type { get; set; }

        [Column("Abbreviation")]
        public string Abbreviation { get; set; } = string.Empty;

        /// <summary>
        /// The category id is kept as a string, unlike the int? category id used in
        /// SQLiteResourceTask.
        /// </summary>
        [Column("ServiceCategoryId")]
        public string ServiceCategoryId{ get; set; } = string.Empty;

        /// <summary>
        /// Usage has no column constant, unlike the other columns here.
        /// </summary>
        [Column("Usage")]
        public ServiceUsage Usage { get; set; }

        #endregion

        public override bool MapFromModel(object modelObject)
        {
            if (!base.MapFromModel(modelObject)) return false;
            if (modelObject is Service service)
            {
                this.Name = service.Name;
                this.SortOrder = service.SortOrder;
                this.Type = service.Type;
                this.Abbreviation = service.Abbreviation;
                this.ServiceCategoryId = service.ServiceCategoryId;
                this.Usage = service.Usage;
                return true;
            }
            return false;
        }
        
        public override bool MapToModel(object modelObject)
        {
            if (!base.MapToModel(modelObject)) return false;
            if (modelObject is Service service)
            {
                service.Name = this.Name;
                service.SortOrder = this.SortOrder;
                service.Type = this.Type;
                service.Abbreviation = this.Abbreviation;
                service.ServiceCategoryId = this.ServiceCategoryId;
                service.Usage = this.Usage;
                return true;
            }
            return false;
        }
    }
}
