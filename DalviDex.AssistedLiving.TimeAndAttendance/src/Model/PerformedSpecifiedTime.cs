/*
 * A time entry recorded against a performed client activity. It takes its name, type, sort order
 * and precision from a category and holds a duration split into hours, minutes and seconds.
 */
using System;

namespace DalviDex.AssistedLiving.TimeAndAttendance.Model
{
    public class PerformedSpecifiedTime : SpecifiedTime
    {
        public string SpecifiedTimeCategoryId { get; set; } = string.Empty;
        public string PerformedClientActivityId { get; set; } = string.Empty;

        public int DurationHours { get; set; } = 0;

        public int DurationMinutes { get; set; } = 0;

        public int DurationSeconds { get; set; } = 0;


        /// <summary>
        /// Total in seconds. For example, 1 h 30 min 15 s gives 3600 + 1800 + 15 = 5415. The parts
        /// are not range-checked, so 90 minutes also counts as 5400.
        /// </summary>
        public int Duration
        {
            get
            {
                int duration = 0;
                duration += DurationHours * 60 * 60;
                duration += DurationMinutes * 60;
                duration += DurationSeconds;

                return duration;
            }
        }

        public PerformedSpecifiedTime()
        {

        }
        /// <summary>
        /// Builds a new entry with a fresh 32-hex-digit id and copies the category's precision,
        /// name, sort order and type. The duration parts start at zero.
        /// </summary>
        public PerformedSpecifiedTime(SpecifiedTimeCategory specifiedTimeCategory)
        {
            ObjectId = Guid.NewGuid().ToString("N");
            SpecifiedTimeCategoryId = specifiedTimeCategory.ObjectId;
            this.DurationPrecision = specifiedTimeCategory.DurationPrecision;
            this.Name = specifiedTimeCategory.Name;
            this.SortOrder = specifiedTimeCategory.SortOrder;
            this.SpecifiedTimeType = specifiedTimeCategory.SpecifiedTimeType;
        }
    }
}
