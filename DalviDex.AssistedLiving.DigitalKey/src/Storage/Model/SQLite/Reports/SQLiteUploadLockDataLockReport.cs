/*
 * Defines the SQLite row for a lock report that stores uploaded lock data as one text column.
 * Mapping in either direction copies the base fields first, then LockData for an
 * UploadLockDataLockReport.
 */
using SQLite;
using System.Diagnostics.CodeAnalysis;
using DalviDex.AssistedLiving.DigitalKey.Model.Reports;

namespace DalviDex.AssistedLiving.DigitalKey.Storage.Model.SQLite.Reports
{
    internal class SQLiteUploadLockDataLockReport : SQLiteLockReport
    {
        public SQLiteUploadLockDataLockReport() : base() { }

        [SuppressMessage("Style", "IDE1006:Naming Styles", Justification = "<Pending>")]
        internal static readonly string TABLE_NAME = "UploadLockDataLockReports";

        /// <summary>
        /// Matches nameof(LockData), the column attribute's name.
        /// </summary>
        [SuppressMessage("Style", "IDE1006:Naming Styles", Justification = "<Pending>")]
        internal static readonly string COLUMN_LOCK_DATA = "LockData";

        /// <summary>
        /// An uploaded bit of lock data from the LockReport.
        /// </summary>
        [Column(nameof(LockData))]
        public string LockData { get; set; } = string.Empty;

        /// <inheritdoc/>
        public override bool MapFromModel(object modelObject)
        {
            if (!base.MapFromModel(modelObject))
            {
                return false;
            }

            // Any other model type returns false with the base fields already copied.
            if (modelObject is UploadLockDataLockReport obj)
            {
                LockData = obj.LockData;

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

            if (modelObject is UploadLockDataLockReport obj)
            {
                obj.LockData = LockData;

                return true;
            }

            return false;
        }
    }
}
