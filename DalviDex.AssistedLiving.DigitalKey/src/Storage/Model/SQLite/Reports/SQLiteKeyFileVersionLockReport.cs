/*
 * Stores a key-file version report: the installed version as a 32-bit integer and a flag named
 * DidUpdateLock, on top of the shared lock-report columns. It declares no TABLE_NAME, only
 * column-name constants. MapFromModel and MapToModel first run SQLiteLockReport's mapping, then
 * copy both fields to or from a KeyFileVersionLockReport model.
 */
using System;

namespace DalviDex.AssistedLiving.DigitalKey.Storage.Model.SQLite.Reports
{
    class SQLiteKeyFileVersionLockReport : SQLiteLockReport
    {
        #region Constants

        #region DB
        readonly internal static String COLUMN_INSTALLED_VERSION = "InstalledVersion";
        readonly internal static String COLUMN_DID_UPDATE_LOCK = "DidUpdateLock";
        #endregion

        #endregion

        #region Variables

        /// <summary>
        /// This column is 32-bit here, while the blacklist report stores its installed version as
        /// Int64.
        /// </summary>
        [global::SQLite.Column("InstalledVersion")]
        public Int32 InstalledVersion { get; set; }

        [global::SQLite.Column("DidUpdateLock")]
        public Boolean DidUpdateLock { get; set; }

        #endregion

        #region Override

        public override bool MapFromModel(object modelObject)
        {
            if (!base.MapFromModel(modelObject)) return false;

            DalviDex.AssistedLiving.DigitalKey.Model.Reports.KeyFileVersionLockReport report = modelObject as DalviDex.AssistedLiving.DigitalKey.Model.Reports.KeyFileVersionLockReport;

            // Another model type fails the cast and returns false; the shared columns are already
            // set by then.
            if (report != null)
            {
                this.InstalledVersion = report.InstalledVersion;
                this.DidUpdateLock = report.DidUpdateLock;

                return true;
            }

            return false;
        }


        public override bool MapToModel(object modelObject)
        {
            if (!base.MapToModel(modelObject)) return false;

            DalviDex.AssistedLiving.DigitalKey.Model.Reports.KeyFileVersionLockReport report = modelObject as DalviDex.AssistedLiving.DigitalKey.Model.Reports.KeyFileVersionLockReport;

            if (report != null)
            {
                report.InstalledVersion = this.InstalledVersion;
                report.DidUpdateLock = this.DidUpdateLock;

                return true;
            }

            return false;
        }

        #endregion
    }
}
