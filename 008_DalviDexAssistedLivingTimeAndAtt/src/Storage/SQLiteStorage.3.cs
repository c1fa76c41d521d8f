using Newtonsoft.Json;
using System;
using System.Linq.Expressions;
using System.Threading.Tasks;
using DalviDex.AssistedLiving.Model;
using DalviDex.AssistedLiving.Model.Exceptions;
using DalviDex.AssistedLiving.Enum;
using DalviDex.AssistedLiving.Model.Reports;
using DalviDex.AssistedLiving.TimeAndAttendance.Enums;
using DalviDex.AssistedLiving.TimeAndAttendance.Model;
using DalviDex.AssistedLiving.TimeAndAttendance.Model.Reports;
using DalviDex.AssistedLiving.TimeAndAttendance.Storage.SQLite.Model;
using DalviDex.AssistedLiving.TimeAndAttendance.Storage.SQLite.Model.Reports;
using DalviDex.AssistedLiving.Constant;
using DalviDex.AssistedLiving.Storage.SQLite.Extensions;
using DalviDex.AssistedLiving.TimeAndAttendance.Storage.SQLite.Extensions;

namespace DalviDex.AssistedLiving.TimeAndAttendance.Storage
{
    internal partial class SQLiteStorage : DigitalKey.Storage.SQLiteStorage
    {
        /// <summary>
        /// Empties the cached reference tables one at a time, each awaited before the next starts.
        /// Report tables are not cleared here, so unsubmitted arrival and departure reports survive
        /// a clear. Returns true only once every table has been cleared; a throwing clear
        /// propagates and leaves the tables after it untouched.
        /// </summary>
        internal async Task<bool> ClearDatabase()
        {
            await storage.ClearTable<SQLiteNfcTag, NfcTag>();
            await storage.ClearTable<SQLiteActivityNoteType, ActivityNoteType>();
            await storage.ClearTable<SQLiteService, Service>();
            await storage.ClearTable<SQLiteServiceCategory, ServiceCategory>();
            await storage.ClearTable<SQLiteSpecifiedTimeCategory, SpecifiedTimeCategory>();
            await storage.ClearTable<SQLiteClientOrderedServiceMapping, ClientOrderedServiceMapping>();
            await storage.ClearTable<SQLiteResourceTask, ResourceTask>();
            await storage.ClearTable<SQLiteResourceTaskCategory, ResourceTaskCategory>();
            return true;
        }

        internal Task<ReportCollection<ArrivedBluetoothTagReport>> GetAllUnsynchronizedArrivedBluetoothTagReports()
        {
            // Only reports whose Submitted flag is false are returned; rows already submitted stay
            // stored but are excluded.
            return storage.FindAndExtractObjects<SQLiteArrivedBluetoothTagReport, ArrivedBluetoothTagReport, ReportCollection<ArrivedBluetoothTagReport>>(u => u.Submitted == false);
        }

        internal Task<ReportCollection<WentBluetoothTagReport>> GetAllUnsynchronizedWentBluetoothTagReports()
        {
            // Same filter as the arrival reports: rows with Submitted false only.
            return storage.FindAndExtractObjects<SQLiteWentBluetoothTagReport, WentBluetoothTagReport, ReportCollection<WentBluetoothTagReport>>(u => u.Submitted == false);
        }
    }
}
