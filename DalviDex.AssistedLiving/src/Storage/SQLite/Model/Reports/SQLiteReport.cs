using System;
using DalviDex.AssistedLiving.Model.Reports;
using SharedCore.Storage.BaseSQLite.Model;
#if XAMARIN
using SQLite;
#endif

namespace DalviDex.AssistedLiving.Storage.SQLite.Model.Reports
{
    public abstract class SQLiteReport : SQLiteIdentifiableObject
    {
#region Constants
        internal const string COLUMN_SUBMITTED    = "Submitted";
        internal const string COLUMN_CREATED      = "Created";
#endregion

#region Properties
        [Column(COLUMN_SUBMITTED)]
        public bool Submitted { get; set; }

        [Column(COLUMN_CREATED)]
        public DateTime Created    { get; set; }
#endregion

#region Mapping
        public override bool MapFromModel(object modelObject)
        {
            if(!base.MapFromModel(modelObject)) return false;

            if(modelObject is Report r)
            {
                this.Submitted = r.Submitted;
                this.Created = r.Created;
                return true;
            }
            return false;
        }
        public override bool MapToModel(object modelObject)
        {
            if(!base.MapToModel(modelObject)) return false;

            if(modelObject is Report r)
            {
                r.Submitted = this.Submitted;
                r.Created = DateTime.SpecifyKind(this.Created, DateTimeKind.Utc);
                return true;
            }
            return false;
        }
#endregion
    }
}
