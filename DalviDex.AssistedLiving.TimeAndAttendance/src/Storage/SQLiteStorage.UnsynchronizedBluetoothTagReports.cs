/*
 * Reads arrived and went Bluetooth tag reports still marked unsubmitted, filtering the stored
 * SQLite row types on their Submitted flag and returning each kind as its own report collection.
 */
using Newtonsoft.Json;
using System;
using System.Linq.Expressions;
using System.Threading.Tasks;
using DalviDex.AssistedLiving.Model;
using DalviDex.AssistedLiving.Model.Reports;
using DalviDex.AssistedLiving.TimeAndAttendance.Model;
using DalviDex.AssistedLiving.TimeAndAttendance.Model.Reports;
using DalviDex.AssistedLiving.TimeAndAttendance.Storage.SQLite.Model;
using DalviDex.AssistedLiving.TimeAndAttendance.Storage.SQLite.Model.Reports;

namespace DalviDex.AssistedLiving.TimeAndAttendance.Storage
{
    internal partial class SQLiteStorage : DigitalKey.Storage.SQLiteStorage
    {
        internal Task<ReportCollection<ArrivedBluetoothTagReport>> GetAllUnsynchronizedArrivedBluetoothTagReports()
        {
            // The type arguments name the stored row type to filter, the report type taken from
            // each matching row, and the collection type returned; the filter keeps only rows
            // whose Submitted is false.
            return storage.FindAndExtractObjects<SQLiteArrivedBluetoothTagReport, ArrivedBluetoothTagReport, ReportCollection<ArrivedBluetoothTagReport>>(u => u.Submitted == false);
        }

        internal Task<ReportCollection<WentBluetoothTagReport>> GetAllUnsynchronizedWentBluetoothTagReports()
        {
            // Same unsubmitted filter as the arrived query, applied to the went-report rows.
            return storage.FindAndExtractObjects<SQLiteWentBluetoothTagReport, WentBluetoothTagReport, ReportCollection<WentBluetoothTagReport>>(u => u.Submitted == false);
        }
    }
}
