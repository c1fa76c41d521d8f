/*
 * Keeps the lock's hardware version as a single text column on top of the shared lock-report
 * columns. It is mapped to and from a HardwareVersionLockReport model after SQLiteLockReport has
 * handled the shared part.
 */
using System;

namespace DalviDex.AssistedLiving.DigitalKey.Storage.Model.SQLite.Reports
{
    class SQLiteHardwareVersionLockReport : SQLiteLockReport
    {
        #region Constants
        readonly internal static String TABLE_NAME = "SQLiteHardwareVersionLockReport";

        /// <summary>
        /// Same text as the Column attribute below, which is a separate literal.
        /// </summary>
        readonly internal static string COLUMN_LOCK_HARDWARE_VERSION = "HardwareVersion";
        #endregion

        #region Variables

        /// <summary>
        /// Defaults to an empty string, so a fresh row holds "" rather than null until MapFromModel
        /// assigns the model's value.
        /// </summary>
        [global::SQLite.Column("HardwareVersion")]
        public string HardwareVersion { get; set; } = string.Empty;

        #endregion

        #region Methods
        public override bool MapFromModel(object modelObject)
        {
            if (!base.MapFromModel(modelObject)) return false;

            DalviDex.AssistedLiving.DigitalKey.Model.Reports.HardwareVersionLockReport report = modelObject as DalviDex.AssistedLiving.DigitalKey.Model.Reports.HardwareVersionLockReport;

            // Only a HardwareVersionLockReport passes the cast.
            if (report != null)
            {
                this.HardwareVersion = report.HardwareVersion;

                return true;
            }

            return false;
        }


        public override bool MapToModel(object modelObject)
        {
            if (!base.MapToModel(modelObject)) return false;

            DalviDex.AssistedLiving.DigitalKey.Model.Reports.HardwareVersionLockReport report = modelObject as DalviDex.AssistedLiving.DigitalKey.Model.Reports.HardwareVersionLockReport;

            if (report != null)
            {
                report.HardwareVersion = this.HardwareVersion;

                return true;
            }

            return false;
        }
        #endregion
    }
}
