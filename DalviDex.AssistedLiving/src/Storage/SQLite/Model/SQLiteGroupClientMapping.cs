using DalviDex.AssistedLiving.Model;
using SharedCore.Storage.BaseSQLite.Model;
#if XAMARIN
using SQLite;
#endif

namespace DalviDex.AssistedLiving.Storage.SQLite.Model
{
    class SQLiteGroupClientMapping : SQLiteMappingObject
    {
#region Constants
        internal const string TABLE_NAME = "GroupClientMapping";
        internal const string COLUMN_GROUP_ID = "GroupId";
        internal const string COLUMN_CLIENT_ID = "ClientId";
#endregion

#region Properties
        [Column(COLUMN_GROUP_ID)][MaxLength(12)][Indexed]
        public string GroupId { get; set; } = string.Empty;
        [Column(COLUMN_CLIENT_ID)][MaxLength(12)][Indexed]
        public string ClientId { get; set; } = string.Empty;
#endregion

#region Mapping
        public override bool MapFromModel(object modelObject)
        {
            if(!base.MapFromModel(modelObject)) return false;

            if(modelObject is GroupClientMapping gcm)
            {
                this.GroupId    = gcm.GroupId;
                this.ClientId   = gcm.ClientId;
                return true;
            }
            return false;
        }
        public override bool MapToModel(object modelObject)
        {
            if(!base.MapToModel(modelObject)) return false;

            if(modelObject is GroupClientMapping gcm)
            {
                gcm.GroupId     = this.GroupId;
                gcm.ClientId    = this.ClientId;
                return true;
            }
            return false;
        }
#endregion
    }
}
