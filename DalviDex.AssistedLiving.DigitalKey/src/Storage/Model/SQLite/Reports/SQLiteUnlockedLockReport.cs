/*
 * Lock report row with no columns of its own beyond SQLiteLockReport.
 */
using SQLite;
using System.Diagnostics.CodeAnalysis;
using DalviDex.AssistedLiving.DigitalKey.Model.Reports;

namespace DalviDex.AssistedLiving.DigitalKey.Storage.Model.SQLite.Reports
{
    internal class SQLiteUnlockedLockReport : SQLiteLockReport
    {
        public SQLiteUnlockedLockReport() : base() { }

        /// <summary>
        /// Table name constant for this report kind.
        /// </summary>
        [SuppressMessage("Style", "IDE1006:Naming Styles", Justification = "<Pending>")]
        internal static readonly string TABLE_NAME = "UnlockedLockReports";
    }
}
