using DalviDex.AssistedLiving.Model;
using SharedCore.Storage.BaseSQLite.Model;
#if XAMARIN
using SQLite;
#endif

namespace DalviDex.AssistedLiving.Storage.SQLite.Model
{
    class SQLiteResourceOrganizationMapping : SQLiteMappingObject
    {
#region Constants
        internal const string TABLE_NAME              = "ResourceOrganizationMappings";
        internal const string COLUMN_RESOURCE_ID      = "ResourceId";
        internal const string COLUMN_ORGANIZATION_ID  = "OrganizationId";
#endregion

#region Properties
        [Column(COLUMN_RESOURCE_ID)][MaxLength(12)][Indexed]
        public string ResourceId { get; set; } = string.Empty;
        [Column(COLUMN_ORGANIZATION_ID)][MaxLength(12)][Indexed]
        public string OrganizationId { get; set; } = string.Empty; 
#endregion

#region Mapping
        public override bool MapFromModel(object modelObject)
        {
            if(!base.MapFromModel(modelObject)) return false;

            if(modelObject is ResourceOrganizationMapping rom)
            {
                this.ResourceId     = rom.ResourceId;
                this.OrganizationId = rom.OrganizationId;
                return true;
            }
            return false;
        }
        public override bool MapToModel(object modelObject)
        {
            if(!base.MapToModel(modelObject)) return false;

            if(modelObject is ResourceOrganizationMapping rom)
            {
                rom.ResourceId      = this.ResourceId;
                rom.OrganizationId  = this.OrganizationId;
                return true;
            }
            return false;
        }
#endregion
    }
}
