using System;
using DalviDex.AssistedLiving.Model.Reports;
#if XAMARIN
using SQLite;
#endif

namespace DalviDex.AssistedLiving.Storage.SQLite.Model.Reports
{
    class SQLiteResourceLoggedOutOfflineReport : SQLiteReport
    {
#region Constants
        internal const string TABLE_NAME = "ResourceLoggedOutOfflineReports";
        internal const string COLUMN_RESOURCE_ID      = "ResourceId";
        internal const string COLUMN_LOGGED_OUT_AT    = "LoggedOutAt";
#endregion

#region Properties
        [Column(COLUMN_RESOURCE_ID)]
        public string ResourceId { get; set; } = string.Empty;

        [Column(COLUMN_LOGGED_OUT_AT)]
        public DateTime LoggedOutAt { get; set; }
#endregion

#region Mapping
        public override bool MapFromModel(object modelObject)
        {
            if(!base.MapFromModel(modelObject)) return false;

            if(modelObject is ResourceLoggedOutOfflineReport rlor)
            {
                this.ResourceId     = rlor.ResourceId;
                this.LoggedOutAt     = rlor.LoggedOutAt;
                return true;
            }
            return false;
        }
        public override bool MapToModel(object modelObject)
        {
            if(!base.MapToModel(modelObject)) return false;

            if(modelObject is ResourceLoggedOutOfflineReport rlor)
            {
                rlor.ResourceId     = this.ResourceId;
                rlor.LoggedOutAt     = this.LoggedOutAt;
                return true;
            }

            return false;
        }
#endregion
    }
}
