/*
 * Defines the SQLite row for a lock report that stores uploaded seeds as one text column. Mapping
 * in either direction copies the base fields first, then Seeds for an UploadSeedsLockReport.
 */
using SQLite;
using System.Diagnostics.CodeAnalysis;
using DalviDex.AssistedLiving.DigitalKey.Model.Reports;

namespace DalviDex.AssistedLiving.DigitalKey.Storage.Model.SQLite.Reports
{
    internal class SQLiteUploadSeedsLockReport : SQLiteLockReport
    {
        /// <summary>
        /// Matches nameof(Seeds), the column attribute's name.
        /// </summary>
        [SuppressMessage("Style", "IDE1006:Naming Styles", Justification = "<Pending>")]
        internal static readonly string COLUMN_SEEDS = "Seeds";

        /// <summary>
        /// An uploaded list of Seeds from the LockReport.
        /// </summary>
        [Column(nameof(Seeds))]
        public string Seeds { get; set; } = string.Empty;

        /// <inheritdoc/>
        public override bool MapFromModel(object modelObject)
        {
            if (!base.MapFromModel(modelObject))
            {
                return false;
            }

            // Any other model type returns false with the base fields already copied.
            if (modelObject is UploadSeedsLockReport obj)
            {
                Seeds = obj.Seeds;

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

            if (modelObject is UploadSeedsLockReport obj)
            {
                obj.Seeds = Seeds;

                return true;
            }

            return false;
        }
    }
}
