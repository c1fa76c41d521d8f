/*
 * Plain list of time intervals with no added behaviour.
 */
using System.Collections.Generic;

namespace DalviDex.AssistedLiving.TimeAndAttendance.Model
{
    public class TimeIntervalCollection : List<TimeInterval>
    {
    }
}
