/*
 * Defines the SQLite row for a lock report that adds one boolean column. The flag records whether
 * the door handle must be lifted before locking. Both mapping directions first copy the base
 * report fields. They then copy the flag only when the model is a
 * RequiresLiftedDoorHandleBeforeLockingLockReport.
 */
using SQLite;
using System.Diagnostics.CodeAnalysis;
using DalviDex.AssistedLiving.DigitalKey.Model.Reports;

namespace DalviDex.AssistedLiving.DigitalKey.Storage.Model.SQLite.Reports
{
    internal class SQLiteRequiresLiftedDoorHandleBeforeLockingLockReport : SQLiteLockReport
    {
        /// <summary>
        /// Same text as nameof of the property, so it matches the [Column] name.
        /// </summary>
        [SuppressMessage("Style", "IDE1006:Naming Styles", Justification = "<Pending>")]
        internal static readonly string COLUMN_REQUIRES_LIFTED_DOORHANDLE_BEFORE_LOCKING = "RequiresLiftedDoorHandleBeforeLocking";

        /// <summary>
        /// True or false if the Lock requires the door handle to be lifted before attempting to lock.
        /// </summary>
        [Column(nameof(RequiresLiftedDoorHandleBeforeLocking))]
        public bool RequiresLiftedDoorHandleBeforeLocking { get; set; }

        /// <inheritdoc/>
        public override bool MapFromModel(object modelObject)
        {
            if (!base.MapFromModel(modelObject))
            {
                return false;
            }

            // If the base mapping succeeded but the model is another report type, the base fields
            // are already copied and false is still returned.
            if (modelObject is RequiresLiftedDoorHandleBeforeLockingLockReport obj)
            {
                RequiresLiftedDoorHandleBeforeLocking = obj.RequiresLiftedDoorHandleBeforeLocking;
                return true;
            }
            return false;
        }

        /// <inheritdoc/>
        public override bool MapToModel(object modelObject)
        {
            if (!base.MapToModel(modelObject))
            {
                return false;
            }

            // A model of the wrong type gets its base fields set but not the flag, and false is
            // returned.
            if (modelObject is RequiresLiftedDoorHandleBeforeLockingLockReport obj)
            {
                obj.RequiresLiftedDoorHandleBeforeLocking = RequiresLiftedDoorHandleBeforeLocking;
                return true;
            }
            return false;
        }
    }
}
