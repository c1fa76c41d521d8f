/*
 * Persists a lock-blacklist installed-version report: a 64-bit installed version, the
 * DidUpdateLock flag and a blacklist id string, alongside the shared lock-report columns.
 * MapFromModel copies these fields from a LockBlacklistInstalledVersionLockReport model and
 * MapToModel writes them back. Each runs after SQLiteLockReport has mapped the shared columns, and
 * each returns false when that fails or when the model is another type.
 */
using System;

namespace DalviDex.AssistedLiving.DigitalKey.Storage.Model.SQLite.Reports
{
    class SQLiteLockBlacklistInstalledVersionLockReport : SQLiteLockReport
    {
        #region Constants

        #region DB
        readonly internal static String TABLE_NAME = "LockBlacklistInstalledVersionLockReports";

        /// <summary>
        /// These three constants repeat the Column attribute strings below.
        /// </summary>
        readonly internal static String COLUMN_INSTALLED_VERSION = "InstalledVersion";
        readonly internal static String COLUMN_DID_UPDATE_LOCK = "DidUpdateLock";
        readonly internal static String COLUMN_BLACKLIST_ID = "BlacklistId";
        #endregion

        #endregion

        #region Variables

        /// <summary>
        /// An Int64 column, so version numbers above 2,147,483,647 fit here.
        /// </summary>
        [global::SQLite.Column("InstalledVersion")]
        public Int64 InstalledVersion { get; set; }

        [global::SQLite.Column("DidUpdateLock")]
        public Boolean DidUpdateLock { get; set; }

        /// <summary>
        /// Starts as an empty string; MapFromModel overwrites it with whatever the model holds.
        /// </summary>
        [global::SQLite.Column("BlacklistId")]
        public String BlacklistId { get; set; } = String.Empty;

        #endregion

        #region Methods

        // Public methods
        public override bool MapFromModel(object modelObject)
        {
            if (!base.MapFromModel(modelObject)) return false;

            DalviDex.AssistedLiving.DigitalKey.Model.Reports.LockBlacklistInstalledVersionLockReport report = modelObject as DalviDex.AssistedLiving.DigitalKey.Model.Reports.LockBlacklistInstalledVersionLockReport;

            // Only this exact model type or a subclass of it passes the as cast.
            if (report != null)
            {
                this.InstalledVersion = report.InstalledVersion;
                this.DidUpdateLock = report.DidUpdateLock;
                this.BlacklistId = report.BlacklistId;

                return true;
            }

            return false;
        }


        public override bool MapToModel(object modelObject)
        {
            if (!base.MapToModel(modelObject)) return false;

            DalviDex.AssistedLiving.DigitalKey.Model.Reports.LockBlacklistInstalledVersionLockReport report = modelObject as DalviDex.AssistedLiving.DigitalKey.Model.Reports.LockBlacklistInstalledVersionLockReport;

            if (report != null)
            {
                report.InstalledVersion = this.InstalledVersion;
                report.DidUpdateLock = this.DidUpdateLock;
                report.BlacklistId = this.BlacklistId;

                return true;
            }

            return false;
        }
        #endregion
    }
}
