/*
 * Lock report row that adds no columns or mapping beyond SQLiteLockReport.
 */
using SQLite;
using System.Diagnostics.CodeAnalysis;
using DalviDex.AssistedLiving.DigitalKey.Model.Reports;

namespace DalviDex.AssistedLiving.DigitalKey.Storage.Model.SQLite.Reports
{
    internal class SQLiteSoftwareUpdateEndedLockReport : SQLiteLockReport 
    {
    }
}
