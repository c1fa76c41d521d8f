/*
 * Records whether a lock runs on battery power as one boolean column beside the shared lock-report
 * columns. Both mapping methods chain to SQLiteLockReport first and then copy IsBatteryPowered to
 * or from an IsBatteryPoweredLockReport model. They return false if either step fails.
 */
using System;

namespace DalviDex.AssistedLiving.DigitalKey.Storage.Model.SQLite.Reports
{
    class SQLiteIsBatteryPoweredLockReport : SQLiteLockReport
    {
        #region Constants

        #region DB
        /// <summary>
        /// Hides the inherited TABLE_NAME; the literal differs from the class name, so nothing
        /// links the two.
        /// </summary>
        readonly internal static new String TABLE_NAME = "BatteryPoweredLockReport";
        /// <summary>
        /// Matches the Column attribute text below; update both on a rename.
        /// </summary>
        readonly internal static String COLUMN_IS_BATTERY_POWERED = "IsBatteryPowered";
        #endregion

        #endregion

        #region Variables

        // SQLite backed variables
        [global::SQLite.Column("IsBatteryPowered")]
        public Boolean IsBatteryPowered { get; set; }

        #endregion

        #region Methods

        // Public Methods

        public override bool MapFromModel(object modelObject)
        {
            if (!base.MapFromModel(modelObject)) return false;

            DalviDex.AssistedLiving.DigitalKey.Model.Reports.IsBatteryPoweredLockReport report = modelObject as DalviDex.AssistedLiving.DigitalKey.Model.Reports.IsBatteryPoweredLockReport;

            if (report != null)
            {
                this.IsBatteryPowered = report.IsBatteryPowered;

                return true;
            }

            return false;
        }


        public override bool MapToModel(object modelObject)
        {
            if (!base.MapToModel(modelObject)) return false;

            DalviDex.AssistedLiving.DigitalKey.Model.Reports.IsBatteryPoweredLockReport report = modelObject as DalviDex.AssistedLiving.DigitalKey.Model.Reports.IsBatteryPoweredLockReport;

            if (report != null)
            {
                report.IsBatteryPowered = this.IsBatteryPowered;

                return true;
            }

            return false;
        }

        #endregion
    }
}
