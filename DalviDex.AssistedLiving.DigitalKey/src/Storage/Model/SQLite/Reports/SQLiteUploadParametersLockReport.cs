/*
 * Defines the SQLite row for a lock report that stores uploaded parameter data as one text column.
 * Mapping in either direction copies the base fields first, then ParameterData for an
 * UploadParametersLockReport.
 */
using SQLite;
using System.Diagnostics.CodeAnalysis;
using DalviDex.AssistedLiving.DigitalKey.Model.Reports;

namespace DalviDex.AssistedLiving.DigitalKey.Storage.Model.SQLite.Reports
{
    internal class SQLiteUploadParametersLockReport : SQLiteLockReport
    {
        public SQLiteUploadParametersLockReport() : base() { }

        [SuppressMessage("Style", "IDE1006:Naming Styles", Justification = "<Pending>")]
        internal static readonly string TABLE_NAME = "UploadParametersLockReports";

        /// <summary>
        /// Matches nameof(ParameterData), the column attribute's name.
        /// </summary>
        [SuppressMessage("Style", "IDE1006:Naming Styles", Justification = "<Pending>")]
        internal static readonly string COLUMN_PARAMETER_DATA = "ParameterData";

        /// <summary>
        /// An uploaded list of Parameters from the LockReport.
        /// </summary>
        [Column(nameof(ParameterData))]
        public string ParameterData { get; set; } = string.Empty;

        /// <inheritdoc/>
        public override bool MapFromModel(object modelObject)
        {
            if (!base.MapFromModel(modelObject))
            {
                return false;
            }

            // Any other model type returns false with the base fields already copied.
            if (modelObject is UploadParametersLockReport obj)
            {
                ParameterData = obj.ParameterData;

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

            if (modelObject is UploadParametersLockReport obj)
            {
                obj.ParameterData = ParameterData;

                return true;
            }

            return false;
        }
    }
}
