/*
 * Persists a failed-communication lock report as an error code and a minor error code, both 32-bit
 * integers, alongside the shared lock-report columns. MapFromModel and MapToModel each defer to
 * SQLiteLockReport first, then copy the two codes to or from a CommunicationFailedLockReport
 * model. They return false when the base fails or the object is of another type.
 */
using System;

namespace DalviDex.AssistedLiving.DigitalKey.Storage.Model.SQLite.Reports
{
    class SQLiteCommunicationFailedLockReport : SQLiteLockReport
    {
        #region Constants

        #region DB
        readonly internal static String TABLE_NAME = "CommunicationFailedLockReports";
        /// <summary>
        /// These constants repeat the Column attribute text; the attributes do not reference them.
        /// </summary>
        readonly internal static String COLUMN_ERROR_CODE = "ErrorCode";
        readonly internal static String COLUMN_MINOR_ERROR_CODE = "MinorErrorCode";
        #endregion

        #endregion

        #region Variables

        // SQLite backed variables
        [global::SQLite.Column("ErrorCode")]
        public Int32 ErrorCode { get; set; }

        [global::SQLite.Column("MinorErrorCode")]
        public Int32 MinorErrorCode { get; set; }

        #endregion

        #region Methods

        // Public Methods

        public override bool MapFromModel(object modelObject)
        {
            if (!base.MapFromModel(modelObject)) return false;

            DalviDex.AssistedLiving.DigitalKey.Model.Reports.CommunicationFailedLockReport report = modelObject as DalviDex.AssistedLiving.DigitalKey.Model.Reports.CommunicationFailedLockReport;

            // A null result from the as cast means another report type; the codes keep their
            // previous values and false is returned.
            if (report != null)
            {
                this.ErrorCode = report.ErrorCode;
                this.MinorErrorCode = report.MinorErrorCode;

                return true;
            }

            return false;
        }


        public override bool MapToModel(object modelObject)
        {
            if (!base.MapToModel(modelObject)) return false;

            DalviDex.AssistedLiving.DigitalKey.Model.Reports.CommunicationFailedLockReport report = modelObject as DalviDex.AssistedLiving.DigitalKey.Model.Reports.CommunicationFailedLockReport;

            if (report != null)
            {
                report.ErrorCode = this.ErrorCode;
                report.MinorErrorCode = this.MinorErrorCode;
                return true;
            }

            return false;
        }

        #endregion
    }
}
