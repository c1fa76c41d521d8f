/*
 * Persists an ArrivedBluetoothTagReport as one SQLite row. On top of whatever SQLiteReport maps,
 * it copies five identifier strings between the report model and matching columns. MapFromModel
 * fills the row from a model, and MapToModel writes the row back into a model. Both run the base
 * mapping first, and both stop with false if that fails or if the object is not an
 * ArrivedBluetoothTagReport.
 */
using SQLite;
using DalviDex.AssistedLiving.Storage.SQLite.Model.Reports;
using DalviDex.AssistedLiving.TimeAndAttendance.Model.Reports;

namespace DalviDex.AssistedLiving.TimeAndAttendance.Storage.SQLite.Model.Reports
{
    class SQLiteArrivedBluetoothTagReport : SQLiteReport
    {
        /// <summary>
        /// Each column constant repeats the string in the matching Column attribute below, so a
        /// rename must change both together.
        /// </summary>
        internal static readonly string TABLE_NAME = "SQLiteArrivedBluetoothTagReport";
        internal static readonly string COLUMN_BLUETOOTHTAG_ID = "BluetoothTagId";
        internal static readonly string COLUMN_ORGANIZATION_ID = "OrganizationId";
        internal static readonly string COLUMN_RESOURCE_ID = "ResourceId";
        internal static readonly string COLUMN_MOBILE_PHONE_ID = "MobilePhoneId";
        internal static readonly string COLUMN_CLIENT_ID = "ClientId";

        #region Properties
        [Column("BluetoothTagId")]
        public string BluetoothTagId { get; set; } = string.Empty;
        [Column("OrganizationId")]
        public string OrganizationId { get; set; } = string.Empty;
        [Column("ResourceId")]
        public string ResourceId { get; set; } = string.Empty;
        [Column("MobilePhoneId")]
        public string MobilePhoneId { get; set; } = string.Empty;
        [Column("ClientId")]
        public string ClientId { get; set; } = string.Empty;
        #endregion

        public SQLiteArrivedBluetoothTagReport()
        {
        }

        public SQLiteArrivedBluetoothTagReport(ArrivedBluetoothTagReport report)
        {
            // The boolean result is not checked; if mapping returns false, the five identifiers
            // keep their empty-string defaults.
            this.MapFromModel(report);
        }

        public override bool MapFromModel(object modelObject)
        {
            // The base mapping runs first, so a model the base rejects is never tested against
            // ArrivedBluetoothTagReport and none of this class's fields are touched.
            if (!base.MapFromModel(modelObject)) return false;
            if (modelObject is ArrivedBluetoothTagReport report)
            {
                this.BluetoothTagId = report.BluetoothTagId;
                this.OrganizationId = report.OrganizationId;
                this.ResourceId = report.ResourceId;
                this.MobilePhoneId = report.MobilePhoneId;
                this.ClientId = report.ClientId;
                return true;
            }
            return false;
        }
        
        public override bool MapToModel(object modelObject)
        {
            if (!base.MapToModel(modelObject)) return false;
            if (modelObject is ArrivedBluetoothTagReport report)
            {
                report.BluetoothTagId = this.BluetoothTagId;
                report.OrganizationId = this.OrganizationId;
                report.ResourceId = this.ResourceId;
                report.MobilePhoneId = this.MobilePhoneId;
                report.ClientId = this.ClientId;
                return true;
            }
            return false;
        }
    }
}
