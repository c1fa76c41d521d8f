/*
 * An abstract, empty layer over SQLiteActivity; it adds no columns and no mapping.
 */
using SharedCore.Storage.BaseSQLite.Model;
using SQLite;
using DalviDex.AssistedLiving.TimeAndAttendance.Model;

namespace DalviDex.AssistedLiving.TimeAndAttendance.Storage.SQLite.Model
{
    abstract class SQLiteResourceActivity : SQLiteActivity
    {
    }
}
