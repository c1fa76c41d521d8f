/*
 * Stores one time window of an access schedule, holding a schedule id, a start time and an end
 * time. The schedule id links many item rows to one schedule row. The class derives from
 * SQLiteBaseObject rather than the identifiable base, and each mapping method calls that base
 * before copying its three fields.
 */
namespace DalviDex.AssistedLiving.DigitalKey.Storage.Model.SQLite
{
    using System;
    using SharedCore.Storage.BaseSQLite.Model;
    using global::SQLite;
    using DalviDex.AssistedLiving.DigitalKey.Model;

    internal class SQLiteLockAccessScheduleItem : SQLiteBaseObject
    {
        /// <summary>
        /// This index supports looking up all items of one schedule by its id. MaxLength sets the
        /// declared column size, but SQLite does not enforce string lengths by itself.
        /// </summary>
        [Column("ScheduleId")]
        [MaxLength(32)]
        [Indexed]
        public string ScheduleId { get; set; } = string.Empty;

        /// <summary>
        /// Start and end times are copied exactly as given in both directions, and this class does
        /// not check that start comes before end.
        /// </summary>
        [Column("StartTime")]
        public TimeSpan StartTime { get; set; }

        [Column("EndTime")]
        public TimeSpan EndTime { get; set; }

        /// <summary>
        /// Returns false when the base mapping fails or the object is not a LockAccessScheduleItem,
        /// and true after all three fields are copied.
        /// </summary>
        public override bool MapFromModel(object modelObject)
        {
            if (base.MapFromModel(modelObject) == false)
            {
                return false;
            }

            LockAccessScheduleItem? lockAccessScheduleItem = modelObject as LockAccessScheduleItem;
            if (lockAccessScheduleItem != null)
            {
                ScheduleId = lockAccessScheduleItem.ScheduleId;
                StartTime = lockAccessScheduleItem.StartTime;
                EndTime = lockAccessScheduleItem.EndTime;
                return true;
            }
            return false;
        }

        public override bool MapToModel(object modelObject)
        {
            if (base.MapToModel(modelObject) == false)
            {
                return false;
            }

            LockAccessScheduleItem? lockAccessScheduleItem = modelObject as LockAccessScheduleItem;
            if (lockAccessScheduleItem != null)
            {
                lockAccessScheduleItem.ScheduleId = ScheduleId;
                lockAccessScheduleItem.StartTime = StartTime;
                lockAccessScheduleItem.EndTime = EndTime;
                return true;
            }
            return false;
        }
    }
}
