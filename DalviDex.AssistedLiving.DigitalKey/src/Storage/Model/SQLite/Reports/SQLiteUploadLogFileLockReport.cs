/*
 * Defines the SQLite row for a lock report that stores an uploaded log file as one text column.
 * Mapping in either direction copies the base fields first, then LogFile for an
 * UploadLogFileLockReport.
 */
using SQLite;
using System.Diagnostics.CodeAnalysis;
using DalviDex.AssistedLiving.DigitalKey.Model.Reports;

namespace DalviDex.AssistedLiving.DigitalKey.Storage.Model.SQLite.Reports
{
    internal class SQLiteUploadLogFileLockReport : SQLiteLockReport
    {
        public SQLiteUploadLogFileLockReport() : base() { }

        [SuppressMessage("Style", "IDE1006:Naming Styles", Justification = "<Pending>")]
        internal static readonly string TABLE_NAME = "UploadLogFileLockReports";

        /// <summary>
        /// Matches nameof(LogFile), the column attribute's name.
        /// </summary>
        [SuppressMessage("Style", "IDE1006:Naming Styles", Justification = "<Pending>")]
        internal static readonly string COLUMN_LOG_FILE = "LogFile";


        /// <summary>
        /// An uploaded logfile from the LockReport.
        /// </summary>
        [Column(nameof(LogFile))]
        public string LogFile { get; set; } = string.Empty;

        /// <inheritdoc/>
        public override bool MapFromModel(object modelObject)
        {
            if (!base.MapFromModel(modelObject))
            {
                return false;
            }

            // Any other model type returns false with the base fields already copied.
            if (modelObject is UploadLogFileLockReport obj)
            {
                LogFile = obj.LogFile;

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

            if (modelObject is UploadLogFileLockReport obj)
            {
                obj.LogFile = LogFile;

                return true;
            }

            return false;
        }
    }
}
