/*
 * A span between two DateTimes with containment and overlap checks. Both bounds are inclusive, and
 * the start is not checked against the end.
 */
using System;

namespace DalviDex.AssistedLiving.TimeAndAttendance.Model
{
    public class TimeInterval : SharedCore.Model.IdentifiableObject
    {
        public DateTime StartTime { get; set; }

        public DateTime EndTime { get; set; }


        internal bool Contains(DateTime dt)
        {
            if (dt >= StartTime && dt <= EndTime) return true;
            
               
            return false;
        }

        /// <summary>
        /// Three tests cover every overlap: b starts inside this, b ends inside this, or b encloses
        /// this. For example, 9–11 and 10–12 overlap through the first test, and 9–11 and 11–12,
        /// which only touch at 11, also count as overlapping.
        /// </summary>
        internal bool Overlaps(TimeInterval b)
        {
            // Check left edge
            if (b.StartTime >= this.StartTime && b.StartTime <= this.EndTime) return true;
            if (b.EndTime >= this.StartTime && b.EndTime <= this.EndTime) return true;
            if (b.StartTime <= this.StartTime && b.EndTime >= this.EndTime) return true;

           
            return false;
        }

    }
}
