using DalviDex.AssistedLiving.Model;
using SharedCore.Storage.BaseSQLite.Model;
#if XAMARIN
using SQLite;
#endif

namespace DalviDex.AssistedLiving.Storage.SQLite.Model
{
    [Table("SQLiteRestrictedClient")]
    class SQLiteRestrictedClient : SQLiteBaseObject
    {
#region Constants
        internal const string TABLE_NAME              = "SQLiteRestrictedClient";
        internal const string COLUMN_ORGANIZATION_ID  = "OrganizationId";
        internal const string COLUMN_RESOURCE_ID      = "ResourceId";
        internal const string COLUMN_CLIENT_ID        = "ClientId";
#endregion

#region Properties
        [Column(COLUMN_ORGANIZATION_ID)][MaxLength(12)][Indexed]
        public string OrganizationId { get; set; } = string.Empty;
        [Column(COLUMN_RESOURCE_ID)][MaxLength(12)][Indexed]
        public string ResourceId { get; set; } = string.Empty;
        [Column(COLUMN_CLIENT_ID)][MaxLength(12)][Indexed]
        public string ClientId { get; set; } = string.Empty;
#endregion

#region Mapping
        public override bool MapFromModel(object modelObject)
        {
            if(!base.MapFromModel(modelObject)) return false;

            if(modelObject is RestrictedClient rc)
            {
                this.OrganizationId = rc.OrganizationId;
                this.ResourceId     = rc.ResourceId;
                this.ClientId       = rc.ClientId;
                return true;
            }
            return false;
        }
        public override bool MapToModel(object modelObject)
        {
            if(!base.MapToModel(modelObject)) return false;

            if(modelObject is RestrictedClient rc)
            {
                rc.OrganizationId   = this.OrganizationId;
                rc.ResourceId       = this.ResourceId;
                rc.ClientId         = this.ClientId;

                return true;
            }
            return false;
        }
#endregion
    }
}
