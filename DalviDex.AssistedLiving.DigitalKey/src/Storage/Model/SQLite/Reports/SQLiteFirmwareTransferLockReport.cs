/*
 * Persists the progress of a firmware file transfer to a lock: a file identifier, the total file
 * size, the bytes transferred so far and a FirmwareTransferStatus value, next to the shared
 * lock-report columns. The using directive lets both mapping methods name
 * FirmwareTransferLockReport directly. Each runs the SQLiteLockReport mapping first and copies the
 * four fields only when the object is of that type.
 */
using DalviDex.AssistedLiving.DigitalKey.Model.Reports;

namespace DalviDex.AssistedLiving.DigitalKey.Storage.Model.SQLite.Reports
{
    class SQLiteFirmwareTransferLockReport : SQLiteLockReport
    {
        #region Constants
        /// <summary>
        /// nameof yields "SQLiteFirmwareTransferLockReport", the simple class name, so this value
        /// tracks any rename.
        /// </summary>
        readonly internal static string TABLE_NAME = nameof(SQLiteFirmwareTransferLockReport);
        #endregion

        #region Variables

        [global::SQLite.Column("FileIdentifier")]
        public string FileIdentifier { get; set; } = string.Empty;

        [global::SQLite.Column("FileSize")]
        public int FileSize { get; set; } = default;

        [global::SQLite.Column("BytesTransfered")]
        public int BytesTransfered { get; set; } = default;

        /// <summary>
        /// An enum column; sqlite-net stores enums as their integer value unless told to store
        /// text.
        /// </summary>
        [global::SQLite.Column("Status")]
        public FirmwareTransferStatus Status { get; set; } = default;

        #endregion

        #region Override
        public override bool MapFromModel(object modelObject)
        {
            if (!base.MapFromModel(modelObject)) return false;

            var report = modelObject as FirmwareTransferLockReport;

            if (report != default)
            {
                this.FileIdentifier = report.FileIdentifier;

                this.FileSize = report.FileSize;
                this.BytesTransfered = report.BytesTransfered;
                this.Status = report.Status;

                return true;
            }

            return false;
        }


        public override bool MapToModel(object modelObject)
        {
            if (!base.MapToModel(modelObject)) return false;

            var report = modelObject as FirmwareTransferLockReport;

            if (report != default)
            {
                report.FileIdentifier = this.FileIdentifier;

                report.FileSize = this.FileSize;
                report.BytesTransfered = this.BytesTransfered;
                report.Status = this.Status;

                return true;
            }

            return false;
        }
        #endregion
    }
}
