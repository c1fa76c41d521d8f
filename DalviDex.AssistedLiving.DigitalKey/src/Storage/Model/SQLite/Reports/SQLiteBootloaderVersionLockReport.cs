/*
 * Stores the lock's bootloader version as three integer columns beside the shared lock-report
 * columns. The model exposes the parts as Major, Minor and Revision, while the columns are named
 * SoftwareVersionMajor, SoftwareVersionMinor and SoftwareVersionRevision, so each mapping method
 * renames as it copies. Both directions call SQLiteLockReport first and return false if it fails
 * or if the model is not a BootloaderVersionLockReport.
 */
using System;

namespace DalviDex.AssistedLiving.DigitalKey.Storage.Model.SQLite.Reports
{
    class SQLiteBootloaderVersionLockReport : SQLiteLockReport
    {
        #region Constants

        #region DB
        /// <summary>
        /// The literal equals the class name but is not derived from it, so renaming the class
        /// leaves it unchanged.
        /// </summary>
        readonly internal static String TABLE_NAME = "SQLiteBootloaderVersionLockReport";

        /// <summary>
        /// Text matches the Column attributes below; keep the two in step when renaming.
        /// </summary>
        readonly internal static String COLUMN_LOCK_SOFTWARE_VERSION_MAJOR = "SoftwareVersionMajor";
        readonly internal static String COLUMN_LOCK_SOFTWARE_VERSION_MINOR = "SoftwareVersionMinor";
        readonly internal static String COLUMN_LOCK_SOFTWARE_VERSION_REVISION = "SoftwareVersionRevision";
        #endregion

        #endregion

        #region Variables

        [global::SQLite.Column("SoftwareVersionMajor")]
        public int SoftwareVersionMajor { get; set; }

        [global::SQLite.Column("SoftwareVersionMinor")]
        public int SoftwareVersionMinor { get; set; }

        [global::SQLite.Column("SoftwareVersionRevision")]
        public int SoftwareVersionRevision { get; set; }

        #endregion

        #region Methods

        // Public methods

        public override bool MapFromModel(object modelObject)
        {
            if (!base.MapFromModel(modelObject)) return false;

            DalviDex.AssistedLiving.DigitalKey.Model.Reports.BootloaderVersionLockReport report = modelObject as DalviDex.AssistedLiving.DigitalKey.Model.Reports.BootloaderVersionLockReport;

            if (report != null)
            {
                // A model version of 2.5.1 lands as Major 2, Minor 5 and Revision 1 in the three
                // columns.
                this.SoftwareVersionMajor = report.Major;
                this.SoftwareVersionMinor = report.Minor;
                this.SoftwareVersionRevision = report.Revision;

                return true;
            }

            return false;
        }


        public override bool MapToModel(object modelObject)
        {
            if (!base.MapToModel(modelObject)) return false;

            DalviDex.AssistedLiving.DigitalKey.Model.Reports.BootloaderVersionLockReport report = modelObject as DalviDex.AssistedLiving.DigitalKey.Model.Reports.BootloaderVersionLockReport;

            if (report != null)
            {
                report.Major = this.SoftwareVersionMajor;
                report.Minor = this.SoftwareVersionMinor;
                report.Revision = this.SoftwareVersionRevision;

                return true;
            }

            return false;
        }
        #endregion
    }
}
