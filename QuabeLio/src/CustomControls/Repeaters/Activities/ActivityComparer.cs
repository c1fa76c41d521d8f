/*
 * Orders activity items by start time, earliest first, when used to sort them.
 */
using System;
using System.Collections.Generic;

namespace QuabeLio.CustomControls.Repeaters.Activities
{
    public class ActivityComparer : IComparer<ActivityItem>
    {
        public int Compare(ActivityItem x, ActivityItem y)
        {
            // Equal start times return zero, so the sort decides their relative order.
            return x.StartTime.CompareTo(y.StartTime);
        }
    }
}
