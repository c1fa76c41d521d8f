/*
 * Maps an arrived-NFC report between its domain model and a SQLite row, adding the NFC,
 * organization, resource, mobile phone and client identifiers to whatever the SQLiteReport base
 * persists. MapFromModel fills this row from a model, and MapToModel writes the row back into an
 * existing model. Both run the base mapping first and copy these five fields only when it succeeds
 * and the object is an ArrivedNfcReport.
 */
using SQLite;
using DalviDex.AssistedLiving.Storage.SQLite.Model.Reports;
using DalviDex.AssistedLiving.TimeAndAttendance.Model.Reports;

namespace DalviDex.AssistedLiving.TimeAndAttendance.Storage.SQLite.Model.Reports
{
    internal class SQLiteArrivedNfcReport : SQLiteReport
    {
        #region Constants

        /// <summary>
        /// Table and column names kept as strings. The column constants repeat the literals in the
        /// Column attributes below, so renaming a column means changing both.
        /// </summary>
        internal static readonly string TABLE_NAME = "SQLiteArrivedNFCReport";
        internal static readonly string COLUMN_NFC_ID = "NFCId";
        internal static readonly string COLUMN_ORGANIZATION_ID = "OrganizationId";
        internal static readonly string COLUMN_RESOURCE_ID = "ResourceId";
        internal static readonly string COLUMN_MOBILE_PHONE_ID = "MobilePhoneId";
        internal static readonly string COLUMN_CLIENT_ID = "ClientId";

        #endregion

        #region Properties

        /// <summary>
        /// Properties start as string.Empty, but mapping copies model values as they are, so a null
        /// in the model ends up here as null.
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

        public SQLiteArrivedNfcReport()
        {
        }

        /// <summary>
        /// The mapping result is discarded, so if the base mapping rejects the report, the five
        /// identifiers stay string.Empty.
        /// </summary>
        public SQLiteArrivedNfcReport(ArrivedNfcReport report)
        {
            this.MapFromModel(report);
        }

        public override bool MapFromModel(object modelObject)
        {
            if (!base.MapFromModel(modelObject)) return false;

            if (modelObject is ArrivedNfcReport arrivedNfcReport)
            {
                this.NFCId = arrivedNfcReport.NFCId;
                this.OrganizationId = arrivedNfcReport.OrganizationId;
                this.ResourceId = arrivedNfcReport.ResourceId;
                this.MobilePhoneId = arrivedNfcReport.MobilePhoneId;
                this.ClientId = arrivedNfcReport.ClientId;
                return true;
            }

            return false;
        }

        /// <summary>
        /// The caller's model is changed in place and nothing new is returned. A false result means
        /// either the base rejected the object or it was not an ArrivedNfcReport.
        /// </summary>
        public override bool MapToModel(object modelObject)
        {
            if (!base.MapToModel(modelObject)) return false;

            if (modelObject is ArrivedNfcReport arrivedNfcReport)
            {
                arrivedNfcReport.NFCId = this.NFCId;
                arrivedNfcReport.OrganizationId = this.OrganizationId;
                arrivedNfcReport.ResourceId = this.ResourceId;
                arrivedNfcReport.MobilePhoneId = this.MobilePhoneId;
                arrivedNfcReport.ClientId = this.ClientId;
                return true;
            }

            return false;
        }

        #endregion
    }
}
