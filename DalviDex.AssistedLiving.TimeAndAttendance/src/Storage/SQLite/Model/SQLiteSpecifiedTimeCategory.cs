/*
 * Reuses every column and both mapping methods of SQLiteSpecifiedTime, adding nothing of its own.
 */
using SQLite;
using SharedCore.Storage.BaseSQLite.Model;
using DalviDex.AssistedLiving.TimeAndAttendance.Model;

namespace DalviDex.AssistedLiving.TimeAndAttendance.Storage.SQLite.Model
{
    class SQLiteSpecifiedTimeCategory : SQLiteSpecifiedTime
    {
    }
}
