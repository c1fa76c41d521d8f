using System;
using DalviDex.AssistedLiving.Model.Reports;
using SharedCore.Model;
#if XAMARIN
using SQLite;
#endif

namespace DalviDex.AssistedLiving.Storage.SQLite.Model.Reports
{
    class SQLiteAppVersionReport : SQLiteReport
    {
#region Constants
        internal const string COLUMN_DEVICE_ID                = "DeviceId";
        internal const string COLUMN_VERSION                  = "Version";
        internal const string COLUMN_UPDATED_AT               = "UpdatedAt";
        internal const string COLUMN_OPERATING_SYSTEM_NAME    = "OperatingSystemName";
        internal const string COLUMN_OPERATING_SYSTEM_VERSION = "OperatingSystemVersion";
        internal const string COLUMN_APP_TYPE                 = "AppType";
#endregion

#region Properties
        [Column(COLUMN_DEVICE_ID)]
        public string DeviceId { get; set; } = string.Empty;

        [Column(COLUMN_VERSION)]
        public string Version { get; set; } = string.Empty;

        [Column(COLUMN_UPDATED_AT)]
        public DateTime UpdatedAt    { get; set; }
        
        [Column(COLUMN_OPERATING_SYSTEM_NAME)]
        public string OperatingSystemName { get; set; } = string.Empty;

        [Column(COLUMN_OPERATING_SYSTEM_VERSION)]
        public string OperatingSystemVersion { get; set; } = string.Empty;

        [Column(COLUMN_APP_TYPE)]
        public AppType AppType { get; set; }

        

#endregion

#region Mapping
        public override bool MapFromModel(object modelObject)
        {
            if(!base.MapFromModel(modelObject)) return false;

            if(modelObject is AppVersionReport avr)
            {
                this.DeviceId               = avr.DeviceId;
                this.Version                = avr.Version;
                this.UpdatedAt              = avr.UpdatedAt;
                this.OperatingSystemName    = avr.OperatingSystemName;
                this.OperatingSystemVersion = avr.OperatingSystemVersion;
                this.AppType                = avr.AppType;

                return true;
            }
            return false;
        }
        public override bool MapToModel(object modelObject)
        {
            if(!base.MapToModel(modelObject)) return false;

            if(modelObject is AppVersionReport avr)
            {
                avr.DeviceId                = this.DeviceId;
                avr.Version                 = this.Version;
                avr.UpdatedAt               = this.UpdatedAt;
                avr.OperatingSystemName     = this.OperatingSystemName;    
                avr.OperatingSystemVersion  = this.OperatingSystemVersion;
                avr.AppType                 = this.AppType;

                return true;
            }
            return false;
        }
#endregion
    }
}
