/*
 * Declares no members, so the mapping and the columns come entirely from SQLiteLockReport.
 */
namespace DalviDex.AssistedLiving.DigitalKey.Storage.Model.SQLite.Reports
{
    class SQLiteOfflinePassthruUsedLockReport : SQLiteLockReport
    {
        #region Constants
        #endregion

        #region Constructors

        #endregion
    }
}
