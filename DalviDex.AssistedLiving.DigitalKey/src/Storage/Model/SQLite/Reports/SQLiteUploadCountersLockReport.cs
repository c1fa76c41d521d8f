/*
 * Defines the SQLite row for a lock report that stores uploaded counter data as one text column.
 * Mapping in either direction copies the base fields first, then CountersData for an
 * UploadCountersLockReport.
 */
using SQLite;
using System.Diagnostics.CodeAnalysis;
using DalviDex.AssistedLiving.DigitalKey.Model.Reports;

namespace DalviDex.AssistedLiving.DigitalKey.Storage.Model.SQLite.Reports
{
    internal class SQLiteUploadCountersLockReport : SQLiteLockReport
    {
        public SQLiteUploadCountersLockReport() : base() { }

        [SuppressMessage("Style", "IDE1006:Naming Styles", Justification = "<Pending>")]
        internal static readonly string TABLE_NAME = "UploadCountersLockReports";

        /// <summary>
        /// Matches nameof(CountersData), the column attribute's name.
        /// </summary>
        [SuppressMessage("Style", "IDE1006:Naming Styles", Justification = "<Pending>")]
        internal static readonly string COLUMN_COUNTER_DATA = "CountersData";

        /// <summary>
        /// An uploaded list of Counters from the LockReport.
        /// </summary>
        [Column(nameof(CountersData))]
        public string CountersData { get; set; } = string.Empty;

        /// <inheritdoc/>
        public override bool MapFromModel(object modelObject)
        {
            if (!base.MapFromModel(modelObject))
            {
                return false;
            }

            // Any other model type returns false with the base fields already copied.
            if (modelObject is UploadCountersLockReport obj)
            {
                CountersData = obj.CountersData;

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

            if (modelObject is UploadCountersLockReport obj)
            {
                obj.CountersData = CountersData;

                return true;
            }

            return false;
        }
    }
}
