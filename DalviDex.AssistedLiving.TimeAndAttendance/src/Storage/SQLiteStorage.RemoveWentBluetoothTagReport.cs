/*
 * Passes a report id to the shared storage object's find-and-remove call for Bluetooth tag
 * reports, and reduces the report it returns to a true or false answer for the caller.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using SQLite;
using DalviDex.AssistedLiving.DigitalKey;
using DalviDex.AssistedLiving.DigitalKey.Model;
using DalviDex.AssistedLiving.Model;
using DalviDex.AssistedLiving.Storage.SQLite;
using DalviDex.AssistedLiving.Storage.SQLite.Model;
using DalviDex.AssistedLiving.TimeAndAttendance.Model;
using DalviDex.AssistedLiving.TimeAndAttendance.Model.Reports;
using DalviDex.AssistedLiving.TimeAndAttendance.Storage.SQLite.Model;
using DalviDex.AssistedLiving.TimeAndAttendance.Storage.SQLite.Model.Reports;
using Xamarin.Forms.Internals;
using SharedCore;
using SharedCore.Logging;
using Xamarin.Forms;
using Formatting = Newtonsoft.Json.Formatting;

namespace DalviDex.AssistedLiving.TimeAndAttendance.Storage
{
    internal partial class SQLiteStorage : AssistedLiving.DigitalKey.Storage.SQLiteStorage
    {

        public async Task<bool> RemoveWentBluetoothTagReportById(string id)
        {
            // The call is awaited, so an exception from the storage call reaches the caller
            // instead of becoming false.
            var report = await storage.FindAndRemoveObject<SQLiteWentBluetoothTagReport, WentBluetoothTagReport>(id);

            // Only a null result gives false; any non-null report gives true.
            return report != null;
        }
    }
}
