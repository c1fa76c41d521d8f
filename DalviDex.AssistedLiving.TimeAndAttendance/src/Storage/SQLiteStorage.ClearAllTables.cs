/*
 * Empties the local time-and-attendance tables by calling storage.ClearTable once for each pair of
 * a SQLite row type and its model type, in a fixed order. The calls run one at a time, and each is
 * awaited before the next begins. ClearAllTables is declared with new, so a caller holding a
 * reference typed as the base DigitalKey.Storage.SQLiteStorage runs the base method instead. This
 * body never calls base.ClearAllTables.
 */
#region Imports

using SharedCore.Logging;
using System;
using System.Linq.Expressions;
using System.Threading.Tasks;
using DalviDex.AssistedLiving.DigitalKey.Storage;
using DalviDex.AssistedLiving.Storage.SQLite;
using DalviDex.AssistedLiving.TimeAndAttendance.Model;
using DalviDex.AssistedLiving.TimeAndAttendance.Model.Reports;
using DalviDex.AssistedLiving.TimeAndAttendance.Storage.SQLite.Model;
using DalviDex.AssistedLiving.TimeAndAttendance.Storage.SQLite.Model.Reports;
using SQLiteActivityNoteType = DalviDex.AssistedLiving.TimeAndAttendance.Storage.SQLite.Model.SQLiteActivityNoteType;
using SQLitePerformedClientActivity = DalviDex.AssistedLiving.TimeAndAttendance.Storage.SQLite.Model.SQLitePerformedClientActivity;
using SQLitePerformedResourceActivity = DalviDex.AssistedLiving.TimeAndAttendance.Storage.SQLite.Model.SQLitePerformedResourceActivity;
using SQLitePerformedSpecifiedTime = DalviDex.AssistedLiving.TimeAndAttendance.Storage.SQLite.Model.SQLitePerformedSpecifiedTime;
using SQLitePerformedWorkshift = DalviDex.AssistedLiving.TimeAndAttendance.Storage.SQLite.Model.SQLitePerformedWorkshift;
using SQLitePlannedClientActivity = DalviDex.AssistedLiving.TimeAndAttendance.Storage.SQLite.Model.SQLitePlannedClientActivity;
using SQLitePlannedResourceActivity = DalviDex.AssistedLiving.TimeAndAttendance.Storage.SQLite.Model.SQLitePlannedResourceActivity;
using SQLitePlannedWorkshift = DalviDex.AssistedLiving.TimeAndAttendance.Storage.SQLite.Model.SQLitePlannedWorkshift;
using SQLiteService = DalviDex.AssistedLiving.TimeAndAttendance.Storage.SQLite.Model.SQLiteService;

#endregion Imports

namespace DalviDex.AssistedLiving.TimeAndAttendance.Storage
{
    /// <summary>
    /// A SQLite storage implementation.
    /// </summary>
    internal partial class SQLiteStorage : DigitalKey.Storage.SQLiteStorage
    {
        /// <summary>
        /// Clear all tables.
        /// </summary>
        /// <returns>True, if successful; False, otherwise.</returns>
        public new async Task<bool> ClearAllTables()
        {
            // Each clear finishes before the next one starts, so tables are emptied in exactly the
            // order listed. If a call throws, the exception leaves the method and every later
            // table in the list keeps its rows. Any table added to this storage model must get its
            // own line here, or it is left untouched.
            await storage.ClearTable<SQLiteActivityNoteType, ActivityNoteType>();
            await storage.ClearTable<SQLiteActivityNote, ActivityNote>();
            await storage.ClearTable<SQLitePerformedWorkshift, PerformedWorkshift>();
            await storage.ClearTable<SQLiteNfcTag, NfcTag>();
            await storage.ClearTable<SQLiteService, Model.Service>();
            await storage.ClearTable<SQLiteProvidedService, ProvidedService>();
            await storage.ClearTable<SQLiteServiceCategory, ServiceCategory>();
            await storage.ClearTable<SQLiteSpecifiedTimeCategory, SpecifiedTimeCategory>();
            await storage.ClearTable<SQLitePerformedSpecifiedTime, PerformedSpecifiedTime>();
            await storage.ClearTable<SQLitePerformedClientActivity, PerformedClientActivity>();
            await storage.ClearTable<SQLitePerformedResourceActivity, PerformedResourceActivity>();
            await storage.ClearTable<SQLitePlannedWorkshift, PlannedWorkshift>();
            await storage.ClearTable<SQLitePlannedClientActivity, PlannedClientActivity>();
            await storage.ClearTable<SQLitePlannedResourceActivity, PlannedResourceActivity>();
            await storage.ClearTable<SQLitePlannedService, PlannedService>();
            await storage.ClearTable<SQLiteClientOrderedServiceMapping, ClientOrderedServiceMapping>();
            await storage.ClearTable<SQLitePlannedClientActivityComment, PlannedClientActivityComment>();
            await storage.ClearTable<SQLiteResourceTask, ResourceTask>();
            await storage.ClearTable<SQLiteResourceTaskCategory, ResourceTaskCategory>();
            // The arrived and went NFC report tables are cleared last, after the task tables.
            await storage.ClearTable<SQLiteArrivedNfcReport, ArrivedNfcReport>();
            await storage.ClearTable<SQLiteWentNfcReport, WentNfcReport>();

            // True is returned whenever every call above completes. A failing clear surfaces as an
            // exception rather than as false, so callers never get false from this method.
            return true;
        }
    }
}
