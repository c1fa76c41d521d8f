/*
 * Builds an observable collection of TimesheetItem from a TimesheetCollection, creating the items
 * one at a time and in source order.
 */
using SharedCore.Logging;

using System;
using System.Collections.ObjectModel;
using System.Threading.Tasks;
using DalviDex.AssistedLiving.PersonalAssistance;
using DalviDex.AssistedLiving.PersonalAssistance.Model;

namespace QuabeLio.CustomControls.Repeaters.TimeSheets
{
    internal class TimesheetItemCollection : ObservableCollection<TimesheetItem>
    {
        public static async Task<TimesheetItemCollection> CreateCollection(TimesheetCollection timesheets, IPersonalAssistanceSupportedCore core)
        {
            TimesheetItemCollection collection = new TimesheetItemCollection();

            foreach(Timesheet t in timesheets)
            {
                // Each creation is awaited before the next one starts; if any creation throws, the
                // exception leaves this method and no collection is returned.
                collection.Add(await TimesheetItem.CreateTimesheetItem(t, core));
            }

            return collection;
        }
    }
}
