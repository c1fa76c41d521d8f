using DalviDex.AssistedLiving.Model;
using SharedCore.Storage.BaseSQLite.Model;
#if XAMARIN
using SQLite;
#endif

namespace DalviDex.AssistedLiving.Storage.SQLite.Model
{
    class SQLiteGroupResourceMapping : SQLiteMappingObject
    {
#region Constants
        internal const string TABLE_NAME = "GroupResourceMappings";
        internal const string COLUMN_GROUP_ID = "GroupId";
        internal const string COLUMN_RESOURCE_ID = "ResourceId";
#endregion

#region Properties
        [Column(COLUMN_GROUP_ID)][MaxLength(12)][Indexed]
        public string GroupId { get; set; } = string.Empty;
        [Column(COLUMN_RESOURCE_ID)][MaxLength(12)][Indexed]
        public string ResourceId { get; set; } = string.Empty;
#endregion

#region Mapping
        public override bool MapFromModel(object modelObject)
        {
            if(!base.MapFromModel(modelObject)) return false;

            if(modelObject is GroupResourceMapping grm)
            {
                this.GroupId    = grm.GroupId;
                this.ResourceId = grm.ResourceId;
                return true;
            }
            return false;
        }
        public override bool MapToModel(object modelObject)
        {
            if(!base.MapToModel(modelObject)) return false;

            if(modelObject is GroupResourceMapping grm)
            {
                grm.GroupId     = this.GroupId;
                grm.ResourceId  = this.ResourceId;
                return true;
            }
            return false;
        }
#endregion
    }
}
