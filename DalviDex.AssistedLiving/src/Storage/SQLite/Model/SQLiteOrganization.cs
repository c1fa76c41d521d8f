using DalviDex.AssistedLiving.Model;
using SharedCore.Storage.BaseSQLite.Model;
#if XAMARIN
using SQLite;
#endif

namespace DalviDex.AssistedLiving.Storage.SQLite.Model
{
    class SQLiteOrganization : SQLiteIdentifiableObject
    {
#region Constants
        internal const string TABLE_NAME = "Organizations";
        internal const string COLUMN_NAME = "Name";
#endregion

#region Properties
        [Column(COLUMN_NAME)][MaxLength(12)]
        public string Name { get; set; } = string.Empty;
#endregion

#region Mapping
        public override bool MapFromModel(object modelObject)
        {
            if(!base.MapFromModel(modelObject)) return false;

            if(modelObject is Organization org)
            {
                this.Name = org.Name;
                return true;
            }
            return false;
        }
        public override bool MapToModel(object modelObject)
        {
            if(!base.MapToModel(modelObject)) return false;

            if(modelObject is Organization org)
            {
                org.Name = this.Name;
                return true;
            }
            return false;
        }
#endregion
    }
}
