using DalviDex.AssistedLiving.Model.Reports;
#if XAMARIN
using SQLite;
#endif

namespace DalviDex.AssistedLiving.Storage.SQLite.Model.Reports
{
    class SQLiteClientInformaionViewedReport : SQLiteReport
    {
#region Constants
        internal const string COLUMN_RESOURCE_ID          = "ResourceId";
        internal const string COLUMN_CLIENT_ID            = "ClientId";
        internal const string COLUMN_PAGE_PATH            = "PagePath";
        internal const string COLUMN_DEVICE_ID            = "DeviceId";
        internal const string COLUMN_ORGANIZATION_ID      = "OrganizationId";
#endregion

#region Properties
        [Column(COLUMN_DEVICE_ID)]
        public string DeviceId { get; set; } = string.Empty;

        [Column(COLUMN_ORGANIZATION_ID)]
        public string OrganizationId { get; set; } = string.Empty;

        [Column(COLUMN_RESOURCE_ID)]
        public string ResourceId { get; set; } = string.Empty;

        [Column(COLUMN_CLIENT_ID)]
        public string ClientId { get; set; } = string.Empty;

        [Column(COLUMN_PAGE_PATH)]
        public string PagePath { get; set; } = string.Empty;
#endregion

#region Mapping
        public override bool MapFromModel(object modelObject)
        {
            if(!base.MapFromModel(modelObject)) return false;

            if(modelObject is ClientInformaionViewedReport civr)
            {
                this.DeviceId       = civr.DeviceId;
                this.OrganizationId = civr.OrganizationId;
                this.ResourceId     = civr.ResourceId;
                this.ClientId       = civr.ClientId;
                this.PagePath       = civr.PagePath;

                return true;
            }
            return false;
        }
        public override bool MapToModel(object modelObject)
        {
            if(!base.MapToModel(modelObject)) return false;

            if(modelObject is ClientInformaionViewedReport civr)
            {
                civr.DeviceId       = this.DeviceId;
                civr.OrganizationId = this.OrganizationId;
                civr.ResourceId     = this.ResourceId;
                civr.ClientId       = this.ClientId;
                civr.PagePath       = this.PagePath;
                return true;
            }
            return false;
        }
#endregion
    }
}
