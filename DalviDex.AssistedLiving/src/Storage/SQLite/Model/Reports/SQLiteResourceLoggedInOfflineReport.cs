using System;
using DalviDex.AssistedLiving.Model.Reports;
#if XAMARIN
using SQLite;
#endif

namespace DalviDex.AssistedLiving.Storage.SQLite.Model.Reports
{
    class SQLiteResourceLoggedInOfflineReport : SQLiteReport
    {
#region Constants
        internal const string TABLE_NAME          = "ResourceLoggedInOfflineReports";
        internal const string COLUMN_RESOURCE_ID  = "ResourceId";
        internal const string COLUMN_LOGGED_IN_AT = "LoggedInAt";
#endregion

#region Properties
        [Column(COLUMN_RESOURCE_ID)]
        public string ResourceId { get; set; } = string.Empty;

        [Column(COLUMN_LOGGED_IN_AT)]
        public DateTime LoggedInAt { get; set; }
#endregion

#region Mapping
        public override bool MapFromModel(object modelObject)
        {
            if(!base.MapFromModel(modelObject)) return false;

            if(modelObject is ResourceLoggedInOfflineReport rlir)
            {
                this.ResourceId     = rlir.ResourceId;
                this.LoggedInAt     = rlir.LoggedInAt;
                return true;
            }
            return false;
        }
        public override bool MapToModel(object modelObject)
        {
            if(!base.MapToModel(modelObject)) return false;

            if(modelObject is ResourceLoggedInOfflineReport rlir)
            {
                rlir.ResourceId     = this.ResourceId;
                rlir.LoggedInAt     = this.LoggedInAt;
                
                return true;
            }

            return false;
        }
#endregion
    }
}
