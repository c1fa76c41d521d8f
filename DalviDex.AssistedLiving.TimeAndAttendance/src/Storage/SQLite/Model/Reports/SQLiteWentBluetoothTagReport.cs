/*
 * Maps a went-Bluetooth-tag report between its domain model and a SQLite row, storing the tag,
 * organization, resource, mobile phone and client identifiers on top of the fields the
 * SQLiteReport base maps. In both directions the base mapping runs first. The five identifiers are
 * copied only if it succeeds and the object is a WentBluetoothTagReport; otherwise the method
 * returns false.
 */
using SQLite;
using DalviDex.AssistedLiving.Storage.SQLite.Model.Reports;
using DalviDex.AssistedLiving.TimeAndAttendance.Model.Reports;

namespace DalviDex.AssistedLiving.TimeAndAttendance.Storage.SQLite.Model.Reports
{
    internal class SQLiteWentBluetoothTagReport : SQLiteReport
    {
        #region Constants

        /// <summary>
        /// String forms of the table and column names. Each column constant repeats the literal
        /// used in the matching Column attribute, so a rename has to change both places.
        /// </summary>
        internal static readonly string TABLE_NAME = "SQLiteWentBluetoothTagReport";
        internal static readonly string COLUMN_BLUETOOTHTAG_ID = "BluetoothTagId";
        internal static readonly string COLUMN_ORGANIZATION_ID = "OrganizationId";
        internal static readonly string COLUMN_RESOURCE_ID = "ResourceId";
        internal static readonly string COLUMN_MOBILE_PHONE_ID = "MobilePhoneId";
        internal static readonly string COLUMN_CLIENT_ID = "ClientId";

        #endregion

        #region Properties

        /// <summary>
        /// The string.Empty default only holds until mapping, which assigns the model's value
        /// directly, null included.
        /// </summary>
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

        #region Methods

        public SQLiteWentBluetoothTagReport()
        {
        }

        /// <summary>
        /// The bool from MapFromModel is ignored here. A report the base mapping rejects yields a
        /// row whose five identifiers are all string.Empty.
        /// </summary>
        public SQLiteWentBluetoothTagReport(WentBluetoothTagReport report)
        {
            this.MapFromModel(report);
        }

        public override bool MapFromModel(object modelObject)
        {
            if (!base.MapFromModel(modelObject)) return false;

            if (modelObject is WentBluetoothTagReport wentBluetoothTagReport)
            {
                this.BluetoothTagId = wentBluetoothTagReport.BluetoothTagId;
                this.OrganizationId = wentBluetoothTagReport.OrganizationId;
                this.ResourceId = wentBluetoothTagReport.ResourceId;
                this.MobilePhoneId = wentBluetoothTagReport.MobilePhoneId;
                this.ClientId = wentBluetoothTagReport.ClientId;
                return true;
            }

            return false;
        }

        /// <summary>
        /// Writes into the caller's model rather than creating one. A false return after the base
        /// check passes means the base mapping ran but none of the five identifiers were written.
        /// </summary>
        public override bool MapToModel(object modelObject)
        {
            if (!base.MapToModel(modelObject)) return false;

            if (modelObject is WentBluetoothTagReport wentBluetoothTagReport)
            {
                wentBluetoothTagReport.BluetoothTagId = this.BluetoothTagId;
                wentBluetoothTagReport.OrganizationId = this.OrganizationId;
                wentBluetoothTagReport.ResourceId = this.ResourceId;
                wentBluetoothTagReport.MobilePhoneId = this.MobilePhoneId;
                wentBluetoothTagReport.ClientId = this.ClientId;
                return true;
            }

            return false;
        }

        #endregion
    }
}
