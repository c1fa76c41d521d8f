/*
 * Sorts activities by start time, earliest first, and puts activities with no start time after all
 * timed ones; two untimed activities compare equal. For example, one starting at 08:00 sorts
 * before one at 09:30, and both sort before an unstarted activity.
 */
using System;
using System.Collections.Generic;
using DalviDex.AssistedLiving.TimeAndAttendance.Model;

namespace DalviDex.AssistedLiving.TimeAndAttendance.Comparers
{
    public class ActivityComparer : IComparer<Activity>
    {
        public int Compare(Activity x, Activity y)
        {
            if (!x.StartTime.HasValue && !y.StartTime.HasValue)
            {
                return 0;
            }
            else if (!x.StartTime.HasValue)
            {
                return 1;
            }
            else if (!y.StartTime.HasValue)
            {
                return -1;
            }
            else
            {
                return x.StartTime.Value.CompareTo(y.StartTime.Value);
            }
        }
    }
}
