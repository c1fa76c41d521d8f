/*
 * Maps a went-NFC report between its domain model and a SQLite row. It adds the NFC, organization,
 * resource, mobile phone and client identifiers to what the SQLiteReport base maps. MapFromModel
 * and MapToModel mirror each other: base mapping first, then a type check for WentNfcReport, then
 * a straight copy of the five fields.
 */
using SQLite;
using DalviDex.AssistedLiving.Storage.SQLite.Model.Reports;
using DalviDex.AssistedLiving.TimeAndAttendance.Model.Reports;

namespace DalviDex.AssistedLiving.TimeAndAttendance.Storage.SQLite.Model.Reports
{
    internal class SQLiteWentNfcReport : SQLiteReport
    {
        #region Constants

        /// <summary>
        /// Table and column names as strings. The column constants duplicate the Column attribute
        /// literals below, so the two must be renamed together.
        /// </summary>
        internal static readonly string TABLE_NAME = "SQLiteWentNFCReport";
        internal static readonly string COLUMN_NFC_ID = "NFCId";
        internal static readonly string COLUMN_ORGANIZATION_ID = "OrganizationId";
        internal static readonly string COLUMN_RESOURCE_ID = "ResourceId";
        internal static readonly string COLUMN_MOBILE_PHONE_ID = "MobilePhoneId";
        internal static readonly string COLUMN_CLIENT_ID = "ClientId";

        #endregion

        #region Properties

        /// <summary>
        /// Starts as string.Empty, but a null in the model replaces it with null when mapped, since
        /// values are copied without checks.
        /// </summary>
        [Column("NFCId")]
        public string NFCId { get; set; } = string.Empty;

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

        public SQLiteWentNfcReport()
        {
        }

        /// <summary>
        /// Ignores the mapping result, so a rejected report leaves all five identifiers at
        /// string.Empty.
        /// </summary>
        public SQLiteWentNfcReport(WentNfcReport report)
        {
            this.MapFromModel(report);
        }

        /// <summary>
        /// The base call comes first, so a base rejection returns false before the type is checked
        /// and before any identifier is copied.
        /// </summary>
        public override bool MapFromModel(object modelObject)
        {
            if (!base.MapFromModel(modelObject)) return false;

            if (modelObject is WentNfcReport wentNfcReport)
            {
                this.NFCId = wentNfcReport.NFCId;
                this.OrganizationId = wentNfcReport.OrganizationId;
                this.ResourceId = wentNfcReport.ResourceId;
                this.MobilePhoneId = wentNfcReport.MobilePhoneId;
                this.ClientId = wentNfcReport.ClientId;
                return true;
            }

            return false;
        }

        public override bool MapToModel(object modelObject)
        {
            if (!base.MapToModel(modelObject)) return false;

            if (modelObject is WentNfcReport wentNfcReport)
            {
                wentNfcReport.NFCId = this.NFCId;
                wentNfcReport.OrganizationId = this.OrganizationId;
                wentNfcReport.ResourceId = this.ResourceId;
                wentNfcReport.MobilePhoneId = this.MobilePhoneId;
                wentNfcReport.ClientId = this.ClientId;
                return true;
            }

            return false;
        }

        #endregion
    }
}
