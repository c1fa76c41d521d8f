/*
 * Persists a B3Fota session-ended lock report as a SQLite row: the shared lock-report columns plus
 * a sync id, firmware length, firmware offset and a distribution-status code. MapFromModel fills
 * these columns from a B3FotaSessionEndedLockReport model and MapToModel writes them back. Each
 * calls the SQLiteLockReport version first and returns false if that fails or if the object is
 * another type.
 */
namespace DalviDex.AssistedLiving.DigitalKey.Storage.Model.SQLite.Reports
{
    class SQLiteB3FotaSessionEndedLockReport : SQLiteLockReport
    {
        #region Constants
        /// <summary>
        /// Equals the class name via nameof, so a class rename changes this value too.
        /// </summary>
        readonly internal static new string TABLE_NAME = nameof(SQLiteB3FotaSessionEndedLockReport);

        #endregion

        #region Variables

        [global::SQLite.Column("SyncId")]
        public string SyncId { get; set; } = string.Empty;

        [global::SQLite.Column("FirmwareLength")]
        public int FirmwareLength { get; set; } = default;

        [global::SQLite.Column("FirmwareOffset")]
        public int FirmwareOffset { get; set; } = default;

        [global::SQLite.Column("FirmwareDistributionStatus")]
        public int FirmwareDistributionStatus { get; set; } = default;

        #endregion

        #region Override

        public override bool MapFromModel(object modelObject)
        {
            if(!base.MapFromModel(modelObject)) return false;

            var report = modelObject as DalviDex.AssistedLiving.DigitalKey.Model.Reports.B3FotaSessionEndedLockReport;

            // A model of another type leaves the four extra columns untouched, although the
            // inherited ones were already mapped.
            if (report != default)
            {
                SyncId = report.SyncId;
                FirmwareDistributionStatus = report.FirmwareDistributionStatus;
                FirmwareLength = report.FirmwareLength;
                FirmwareOffset = report.FirmwareOffset;

                return true;
            }

            return false;
        }


        public override bool MapToModel(object modelObject)
        {
            if (!base.MapToModel(modelObject)) return false;

            var report = modelObject as DalviDex.AssistedLiving.DigitalKey.Model.Reports.B3FotaSessionEndedLockReport;

            if (report != default)
            {
                report.SyncId = SyncId;
                report.FirmwareDistributionStatus = FirmwareDistributionStatus;
                report.FirmwareLength = FirmwareLength;
                report.FirmwareOffset = FirmwareOffset;

                return true;
            }

            return false;
        }

        #endregion
    }
}
