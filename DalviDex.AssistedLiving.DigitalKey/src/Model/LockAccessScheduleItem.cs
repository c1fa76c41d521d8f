/*
 * One entry of a schedule, tied to its schedule by ScheduleId and bounded by TimeSpan start and
 * end values that are set inside the assembly.
 */
using System;
using SharedCore.Model;

namespace DalviDex.AssistedLiving.DigitalKey.Model
{
    internal class LockAccessScheduleItem : BaseObject
    {
        public string ScheduleId { get; internal set; } = string.Empty;
        public TimeSpan StartTime { get; internal set; }
        public TimeSpan EndTime { get; internal set; }
    }
}
