/*
 * Defines the SQLite row for a lock report with one boolean SluggishDoor column. Mapping in either
 * direction copies the base fields first, then the flag for a SluggishDoorLockReport.
 */
using SQLite;
using System.Diagnostics.CodeAnalysis;
using DalviDex.AssistedLiving.DigitalKey.Model.Reports;

namespace DalviDex.AssistedLiving.DigitalKey.Storage.Model.SQLite.Reports
{
    internal class SQLiteSluggishDoorLockReport : SQLiteLockReport
    {
        /// <summary>
        /// Equals nameof(SluggishDoor), matching the column attribute.
        /// </summary>
        [SuppressMessage("Style", "IDE1006:Naming Styles", Justification = "<Pending>")]
        internal static readonly string COLUMN_SLUGGISH_DOOR = "SluggishDoor";

        /// <summary>
        /// True or false if the Door is Sluggish.
        /// </summary>
        [Column(nameof(SluggishDoor))]
        public bool SluggishDoor { get; set; }

        /// <inheritdoc/>
        public override bool MapFromModel(object modelObject)
        {
            if (!base.MapFromModel(modelObject))
            {
                return false;
            }

            // A non-matching model type returns false after the base fields were copied.
            if (modelObject is SluggishDoorLockReport obj)
            {
                SluggishDoor = obj.SluggishDoor;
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

            if (modelObject is SluggishDoorLockReport obj)
            {
                obj.SluggishDoor = SluggishDoor;
                return true;
            }
            return false;
        }
    }
}
