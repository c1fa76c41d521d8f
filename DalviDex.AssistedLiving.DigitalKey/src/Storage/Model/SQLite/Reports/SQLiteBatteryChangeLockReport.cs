/*
 * Maps battery-change lock reports with only the inherited lock-report columns and its own
 * TABLE_NAME.
 */
using System;

namespace DalviDex.AssistedLiving.DigitalKey.Storage.Model.SQLite.Reports
{
    class SQLiteBatteryChangeLockReport : SQLiteLockReport
    {
        #region Constants

        #region DB
        readonly internal static new String TABLE_NAME = "BatteryChangeLockReports";
        #endregion

        #endregion
    }
}
