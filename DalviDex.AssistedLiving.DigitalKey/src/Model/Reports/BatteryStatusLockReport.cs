/*
 * Lock report with battery values from before and after, plus optional resistor, depassivation,
 * temperature and energy readings.
 */
using Newtonsoft.Json;
using SharedCore.Helpers;

namespace DalviDex.AssistedLiving.DigitalKey.Model.Reports
{
    public class BatteryStatusLockReport : LockReport
    {
        internal int ValueBefore { get; set; }

        internal int ValueAfter { get; set; }

        /// <summary>
        /// These nullable readings stay null unless set, so a missing reading stays distinct from
        /// zero.
        /// </summary>
        internal int? ResistorValueAfter { get; set; } = null;

        internal int? ResistorValueBefore { get; set; } = null;

        internal int? BatteryDepassivationAttempts { get; set; } = null;

        internal int? TemperatureCelsius { get; set; } = null;

        internal int? EnergyCost { get; set; } = null;
    }
}
