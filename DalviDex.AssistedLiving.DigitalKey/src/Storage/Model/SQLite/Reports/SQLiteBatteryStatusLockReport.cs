/*
 * Persists a battery-status lock report: two required integer readings, ValueBefore and
 * ValueAfter, plus nullable columns for depassivation attempts, temperature in Celsius, resistor
 * readings before and after, and energy cost. MapFromModel and MapToModel let SQLiteLockReport
 * handle the shared columns first, then copy these seven fields to or from a
 * BatteryStatusLockReport model. The Int32? columns can hold NULL, so an absent value stays
 * distinct from 0.
 */
using System;

namespace DalviDex.AssistedLiving.DigitalKey.Storage.Model.SQLite.Reports
{
    class SQLiteBatteryStatusLockReport : SQLiteLockReport
    {
        #region Constants

        #region DB
        readonly internal static new String TABLE_NAME = "BatteryStatusLockReports";

        /// <summary>
        /// Only these three columns have name constants; the other battery columns exist only as
        /// attribute strings.
        /// </summary>
        readonly internal static String COLUMN_VALUE_BEFORE = "ValueBefore";
        readonly internal static String COLUMN_VALUE_AFTER = "ValueAfter";
        readonly internal static String COLUMN_DEPASSIVATION_ATTEMPTS = "BatteryDepassivationAttempts";
        #endregion

        #endregion

        #region Variables

        // SQLite backed variables
        [global::SQLite.Column("ValueBefore")]
        public Int32 ValueBefore { get; set; }

        [global::SQLite.Column("ValueAfter")]
        public Int32 ValueAfter { get; set; }

        [global::SQLite.Column("BatteryDepassivationAttempts")]
        public Int32? BatteryDepassivationAttempts { get; set; }

        [global::SQLite.Column("TemperatureCelsius")]
        public Int32? TemperatureCelsius { get; set; }

        [global::SQLite.Column("ResistorValueBefore")]
        public Int32? ResistorValueBefore { get; set; }

        [global::SQLite.Column("ResistorValueAfter")]
        public Int32? ResistorValueAfter { get; set; }

        /// <summary>
        /// Copied unchanged in both directions; no unit conversion happens in this class.
        /// </summary>
        [global::SQLite.Column("EnergyCost")]
        public Int32? EnergyCost { get; set; }

        #endregion

        #region Override

        public override bool MapFromModel(object modelObject)
        {
            if(!base.MapFromModel(modelObject)) return false;

            var report = modelObject as DalviDex.AssistedLiving.DigitalKey.Model.Reports.BatteryStatusLockReport;

            // Any model that is not a BatteryStatusLockReport fails the cast here, which returns
            // false after the shared columns were already filled.
            if (report != default)
            {
                this.ValueBefore = report.ValueBefore;
                this.ValueAfter = report.ValueAfter;
                this.BatteryDepassivationAttempts = report.BatteryDepassivationAttempts;

                this.TemperatureCelsius = report.TemperatureCelsius;
                this.ResistorValueBefore = report.ResistorValueBefore;
                this.ResistorValueAfter = report.ResistorValueAfter;

                this.EnergyCost = report.EnergyCost;

                return true;
            }

            return false;
        }


        public override bool MapToModel(object modelObject)
        {
            // If the base mapping fails, no battery fields are written to the model.
            if (!base.MapToModel(modelObject)) return false;

            var report = modelObject as DalviDex.AssistedLiving.DigitalKey.Model.Reports.BatteryStatusLockReport;

            if (report != default)
            {
                report.ValueBefore = this.ValueBefore;
                report.ValueAfter = this.ValueAfter;
                report.BatteryDepassivationAttempts = this.BatteryDepassivationAttempts;

                report.TemperatureCelsius = this.TemperatureCelsius;
                report.ResistorValueAfter = this.ResistorValueAfter;
                report.ResistorValueBefore = this.ResistorValueBefore;

                report.EnergyCost = this.EnergyCost;
                return true;
            }

            return false;
        }

        #endregion
    }
}
