/*
 * Maps arrived lock reports using only the inherited lock-report columns; TABLE_NAME hides the
 * inherited name.
 */
using System;

namespace DalviDex.AssistedLiving.DigitalKey.Storage.Model.SQLite.Reports
{
    class SQLiteArrivedLockReport : SQLiteLockReport
    {
        #region Constants

        #region DB
        readonly internal static new String TABLE_NAME = "ArrivedLockReports";
        #endregion

        #endregion
    }
}
