using DalviDex.AssistedLiving.Model;
using SharedCore.Storage.BaseSQLite.Model;
#if XAMARIN
using SQLite;
#endif

namespace DalviDex.AssistedLiving.Storage.SQLite.Model
{
    public abstract class SQLiteRenritoObjectHolder : SQLiteIdentifiableObject 
    {
#region Constants
        internal const string COLUMN_FULLNAME = "Fullname";
#endregion

#region Properties
        [Column(COLUMN_FULLNAME)]
        public string Fullname { get; set; } = string.Empty;
#endregion

#region Mapping
        public override bool MapFromModel(object modelObject)
        {
            if(!base.MapFromModel(modelObject)) return false;

            if(modelObject is RenritoObjectHolder poh)
            {
                this.Fullname = poh.Fullname;
                return true;
            }
            return false;
        }
        public override bool MapToModel(object modelObject)
        {
            if(!base.MapToModel(modelObject)) return false;

            if(modelObject is RenritoObjectHolder poh)
            {
                poh.Fullname = this.Fullname;
                return true;
            }
            return false;
        }
#endregion
    }
}
