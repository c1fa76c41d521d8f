/*
 * Defines the SQLite row for a lock report holding one integer temperature in degrees Celsius.
 * Both mapping directions copy the base fields first, then ValueCelsius for a
 * TemperatureValueLockReport.
 */
using SQLite;
using System.Diagnostics.CodeAnalysis;
using DalviDex.AssistedLiving.DigitalKey.Model.Reports;

namespace DalviDex.AssistedLiving.DigitalKey.Storage.Model.SQLite.Reports
{
    internal class SQLiteTemperatureValueLockReport : SQLiteLockReport
    {
        [SuppressMessage("Style", "IDE1006:Naming Styles", Justification = "<Pending>")]
        internal static readonly string TABLE_NAME = "SQLiteTemperatureValueLockReport";

        /// <summary>
        /// Matches nameof(ValueCelsius) used by the column attribute.
        /// </summary>
        [SuppressMessage("Style", "IDE1006:Naming Styles", Justification = "<Pending>")]
        internal static readonly string COLUMN_VALUE_CELSIUS = "ValueCelsius";

        /// <summary>
        /// A value returned from Lock containing the temperature of the Locks PCB board in celsius.
        /// </summary>
        [Column(nameof(ValueCelsius))]
        public int ValueCelsius { get; set; }

        /// <inheritdoc/>
        public override bool MapFromModel(object modelObject)
        {
            if (!base.MapFromModel(modelObject))
            {
                return false;
            }

            // Returns false for any other model type, after the base fields were copied.
            if (modelObject is TemperatureValueLockReport obj)
            {
                ValueCelsius = obj.ValueCelsius;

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

            if (modelObject is TemperatureValueLockReport obj)
            {
                obj.ValueCelsius = ValueCelsius;

                return true;
            }
            return false;
        }
    }
}
