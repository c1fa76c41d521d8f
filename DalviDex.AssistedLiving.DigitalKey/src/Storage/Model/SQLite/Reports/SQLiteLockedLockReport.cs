/*
 * Locked lock reports reuse the inherited mapping; only TABLE_NAME is redeclared, hiding the base
 * one.
 */
using System;

namespace DalviDex.AssistedLiving.DigitalKey.Storage.Model.SQLite.Reports
{
    class SQLiteLockedLockReport : SQLiteLockReport
    {
        #region Constants

        #region DB
        readonly internal static new String TABLE_NAME = "LockedLockReports";
        #endregion

        #endregion
    }
}
