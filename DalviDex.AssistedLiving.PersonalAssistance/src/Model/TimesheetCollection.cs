/*
 * Identifiable collection of timesheets, built empty or from an existing list whose items are
 * added in order.
 */
using System.Collections.Generic;
using SharedCore.Model;

namespace DalviDex.AssistedLiving.PersonalAssistance.Model
{
    public class TimesheetCollection : IdentifiableObjectCollection<Timesheet>
    {
        public TimesheetCollection()
        {
        }

        public TimesheetCollection(List<Timesheet> list) => AddRange(list);
    }
}
