/*
 * Stores a LockAccessSchedule as a row with an organization id and a schedule type, on top of the
 * identifiable base columns. MapFromModel and MapToModel call the base first and then copy these
 * two fields, returning false when the object is not a LockAccessSchedule.
 */
namespace DalviDex.AssistedLiving.DigitalKey.Storage.Model.SQLite
{
    using SharedCore.Storage.BaseSQLite.Model;
    using global::SQLite;
    using DalviDex.AssistedLiving.DigitalKey.Model;

    internal class SQLiteLockAccessSchedule : SQLiteIdentifiableObject
    {
        [Column("OrganizationId")]
        public string OrganizationId { get; set; } = string.Empty;

        /// <summary>
        /// This is an enum, so sqlite-net stores it as an integer; changing enum member values
        /// alters what existing rows mean.
        /// </summary>
        [Column("ScheduleType")]
        public LockAccessScheduleType ScheduleType { get; set; }

        public override bool MapFromModel(object modelObject)
        {
            if (base.MapFromModel(modelObject) == false)
            {
                return false;
            }

            // A null cast result returns false, but the base mapping has already run by this
            // point.
            LockAccessSchedule? lockAccessSchedule = modelObject as LockAccessSchedule;
            if (lockAccessSchedule != null)
            {
                ScheduleType = lockAccessSchedule.ScheduleType;
                OrganizationId = lockAccessSchedule.OrganizationId;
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

            LockAccessSchedule? lockAccessSchedule = modelObject as LockAccessSchedule;
            if (lockAccessSchedule != null)
            {
                lockAccessSchedule.ScheduleType = ScheduleType;
                lockAccessSchedule.OrganizationId = OrganizationId;
                return true;
            }
            return false;
        }
    }
}
