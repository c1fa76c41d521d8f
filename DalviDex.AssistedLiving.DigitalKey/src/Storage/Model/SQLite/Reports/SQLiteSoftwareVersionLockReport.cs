/*
 * Defines the SQLite row for a lock report that stores a lock's software version as three integer
 * columns. These are major, minor and revision. For example, version 2.5.13 is stored as Major 2,
 * Minor 5 and Revision 13. MapFromModel and MapToModel copy the base report fields first. They
 * then copy all three numbers together, but only when the model is a SoftwareVersionLockReport;
 * otherwise they return false.
 */
using SQLite;
using System.Diagnostics.CodeAnalysis;
using DalviDex.AssistedLiving.DigitalKey.Model.Reports;

namespace DalviDex.AssistedLiving.DigitalKey.Storage.Model.SQLite.Reports
{
    internal class SQLiteSoftwareVersionLockReport : SQLiteLockReport
    {
        public SQLiteSoftwareVersionLockReport() : base() { }

        /// <summary>
        /// Table name constant for this report kind.
        /// </summary>
        [SuppressMessage("Style", "IDE1006:Naming Styles", Justification = "<Pending>")]
        internal static readonly string TABLE_NAME = "SoftwareVersionLockReports";

        /// <summary>
        /// The column constants equal nameof of the matching properties, so they name the same
        /// columns as the attributes.
        /// </summary>
        [SuppressMessage("Style", "IDE1006:Naming Styles", Justification = "<Pending>")]
        internal static readonly string COLUMN_LOCK_SOFTWARE_VERSION_MAJOR = "SoftwareVersionMajor";
        [SuppressMessage("Style", "IDE1006:Naming Styles", Justification = "<Pending>")]
        internal static readonly string COLUMN_LOCK_SOFTWARE_VERSION_MINOR = "SoftwareVersionMinor";
        [SuppressMessage("Style", "IDE1006:Naming Styles", Justification = "<Pending>")]
        internal static readonly string COLUMN_LOCK_SOFTWARE_VERSION_REVISION = "SoftwareVersionRevision";

        /// <summary>
        /// The Software version major value
        /// </summary>
        [Column(nameof(SoftwareVersionMajor))]
        public int SoftwareVersionMajor { get; set; }

        /// <summary>
        /// The Software version minor value value
        /// </summary>
        [Column(nameof(SoftwareVersionMinor))]
        public int SoftwareVersionMinor { get; set; }

        /// <summary>
        /// The Software version revision value
        /// </summary>
        [Column(nameof(SoftwareVersionRevision))]
        public int SoftwareVersionRevision { get; set; }

        /// <inheritdoc/>
        public override bool MapFromModel(object modelObject)
        {
            if (!base.MapFromModel(modelObject))
            {
                return false;
            }

            // The three parts are copied together, so a row never holds a mix of values from two
            // models.
            if (modelObject is SoftwareVersionLockReport obj)
            {
                SoftwareVersionMajor = obj.SoftwareVersionMajor;
                SoftwareVersionMinor = obj.SoftwareVersionMinor;
                SoftwareVersionRevision = obj.SoftwareVersionRevision;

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

            // For a wrong model type the base fields are already written and false is returned.
            if (modelObject is SoftwareVersionLockReport obj)
            {
                obj.SoftwareVersionMajor = SoftwareVersionMajor;
                obj.SoftwareVersionMinor = SoftwareVersionMinor;
                obj.SoftwareVersionRevision = SoftwareVersionRevision;

                return true;
            }
            return false;
        }
    }
}
