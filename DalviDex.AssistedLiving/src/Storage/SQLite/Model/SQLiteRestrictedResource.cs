using DalviDex.AssistedLiving.Model;
using SharedCore.Storage.BaseSQLite.Model;
#if XAMARIN
using SQLite;
#endif

namespace DalviDex.AssistedLiving.Storage.SQLite.Model
{
    [Table("SQLiteRestrictedResource")]
    class SQLiteRestrictedResource : SQLiteBaseObject
    {
#region Constants
        internal const string TABLE_NAME              = "SQLiteRestrictedResource";
        internal const string COLUMN_ORGANIZATION_ID  = "OrganizationId";
        internal const string COLUMN_RESOURCE_ID      = "ResourceId";
#endregion

#region Properties
        [Column(COLUMN_ORGANIZATION_ID)][MaxLength(12)][Indexed]
        public string OrganizationId { get; set; } = string.Empty;
        [Column(COLUMN_RESOURCE_ID)][MaxLength(12)][Indexed]
        public string ResourceId { get; set; } = string.Empty;
#endregion

#region Mapping
        public override bool MapFromModel(object modelObject)
        {
            if(!base.MapFromModel(modelObject)) return false;

            if(modelObject is RestrictedResource rr)
            {
                this.OrganizationId = rr.OrganizationId;
                this.ResourceId     = rr.ResourceId;
                return true;
            }
            return false;
        }
        public override bool MapToModel(object modelObject)
        {
            if(!base.MapToModel(modelObject)) return false;

            if(modelObject is RestrictedResource rr)
            {
                rr.OrganizationId   = this.OrganizationId;
                rr.ResourceId       = this.ResourceId;
                return true;
            }
            return false;
        }
#endregion
    }
}
