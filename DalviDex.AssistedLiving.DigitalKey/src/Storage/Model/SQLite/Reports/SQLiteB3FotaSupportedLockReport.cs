/*
 * Records whether a lock supports B3Fota as a boolean column next to the shared lock-report
 * columns. The flag is mapped to and from a B3FotaSupportedLockReport model after SQLiteLockReport
 * has mapped its own part.
 */
using System;

namespace DalviDex.AssistedLiving.DigitalKey.Storage.Model.SQLite.Reports
{
    class SQLiteB3FotaSupportedLockReport : SQLiteLockReport
    {
        #region Constants

        #region DB

        /// <summary>
        /// Hides the inherited TABLE_NAME with a literal equal to the class name, which, unlike
        /// nameof, does not follow a rename.
        /// </summary>
        readonly internal static new String TABLE_NAME = "SQLiteB3FotaSupportedLockReport";
        /// <summary>
        /// Holds the same text as the Column attribute below; the attribute does not read this
        /// constant, so a column rename needs both.
        /// </summary>
        readonly internal static String COLUMN_IS_B3FOTA_SUPPORTED = "IsB3FotaSupported";
        #endregion

        #endregion
        #region Variables

        // SQLite backed variables
        [global::SQLite.Column("IsB3FotaSupported")]
        public Boolean IsB3FotaSupported { get; set; }

        #endregion

        #region Methods

        // Public Methods

        public override bool MapFromModel(object modelObject)
        {
            if (!base.MapFromModel(modelObject)) return false;

            DalviDex.AssistedLiving.DigitalKey.Model.Reports.B3FotaSupportedLockReport report = modelObject as DalviDex.AssistedLiving.DigitalKey.Model.Reports.B3FotaSupportedLockReport;

            if (report != null)
            {
                this.IsB3FotaSupported = report.IsB3FotaSupported;

                return true;
            }

            return false;
        }


        public override bool MapToModel(object modelObject)
        {
            if (!base.MapToModel(modelObject)) return false;

            DalviDex.AssistedLiving.DigitalKey.Model.Reports.B3FotaSupportedLockReport report = modelObject as DalviDex.AssistedLiving.DigitalKey.Model.Reports.B3FotaSupportedLockReport;

            if (report != null)
            {
                report.IsB3FotaSupported = this.IsB3FotaSupported;

                return true;
            }

            return false;
        }

        #endregion
    }
}
