/*
 * A time interval for a break, linked to its workshift by WorkshiftId.
 */
using DalviDex.AssistedLiving.TimeAndAttendance.Model;

namespace DalviDex.AssistedLiving.PersonalAssistance.Model
{
    public class Break : TimeInterval
    {
        public string WorkshiftId { get; set; } = string.Empty;

        public Break() : base() { }
    }
}
