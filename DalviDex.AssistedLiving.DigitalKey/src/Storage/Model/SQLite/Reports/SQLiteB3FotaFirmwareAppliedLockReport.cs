/*
 * Stores a B3Fota firmware-applied lock report as a SQLite row, adding a sync id and an
 * applied-status code to the shared lock-report columns. Both mapping directions first delegate to
 * SQLiteLockReport, then cast to the matching model type and copy the two extra fields.
 */
namespace DalviDex.AssistedLiving.DigitalKey.Storage.Model.SQLite.Reports
{
    class SQLiteB3FotaFirmwareAppliedLockReport : SQLiteLockReport
    {
        #region Constants
        /// <summary>
        /// nameof gives the simple class name, so renaming the class also changes this value.
        /// </summary>
        readonly internal static new string TABLE_NAME = nameof(SQLiteB3FotaFirmwareAppliedLockReport);

        #endregion

        #region Variables

        [global::SQLite.Column("SyncId")]
        public string SyncId { get; set; } = string.Empty;

        [global::SQLite.Column("FirmwareAppliedStatus")]
        public int FirmwareAppliedStatus { get; set; } = default;

        #endregion

        #region Override

        public override bool MapFromModel(object modelObject)
        {
            // A false from the base stops here, before the cast; on success the shared columns are
            // already copied.
            if(!base.MapFromModel(modelObject)) return false;

            var report = modelObject as DalviDex.AssistedLiving.DigitalKey.Model.Reports.B3FotaFirmwareAppliedLockReport;

            if (report != default)
            {
                SyncId = report.SyncId;
                FirmwareAppliedStatus = report.FirmwareAppliedStatus;

                return true;
            }

            return false;
        }


        public override bool MapToModel(object modelObject)
        {
            if (!base.MapToModel(modelObject)) return false;

            var report = modelObject as DalviDex.AssistedLiving.DigitalKey.Model.Reports.B3FotaFirmwareAppliedLockReport;

            if (report != default)
            {
                report.SyncId = SyncId;
                report.FirmwareAppliedStatus = FirmwareAppliedStatus;

                return true;
            }

            return false;
        }

        #endregion
    }
}
