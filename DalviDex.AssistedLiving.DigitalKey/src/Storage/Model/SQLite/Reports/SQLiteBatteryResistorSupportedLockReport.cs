/*
 * Stores whether a lock supports a battery resistor as one boolean column on top of the shared
 * lock-report columns. Mapping runs through SQLiteLockReport first and then copies
 * IsResistorSupported to or from a BatteryResistorSupportedLockReport model. The class declares no
 * TABLE_NAME of its own.
 */
using System;

namespace DalviDex.AssistedLiving.DigitalKey.Storage.Model.SQLite.Reports
{
    class SQLiteBatteryResistorSupportedLockReport : SQLiteLockReport
    {
        #region Variables

        // SQLite backed variables
        [global::SQLite.Column("IsResistorSupported")]
        public Boolean IsResistorSupported { get; set; }

        #endregion

        #region Methods

        // Public Methods

        public override bool MapFromModel(object modelObject)
        {
            if (!base.MapFromModel(modelObject)) return false;

            // as yields null for any other model type, so the method returns false instead of
            // throwing.
            DalviDex.AssistedLiving.DigitalKey.Model.Reports.BatteryResistorSupportedLockReport report = modelObject as DalviDex.AssistedLiving.DigitalKey.Model.Reports.BatteryResistorSupportedLockReport;

            if (report != null)
            {
                this.IsResistorSupported = report.IsResistorSupported;

                return true;
            }

            return false;
        }


        public override bool MapToModel(object modelObject)
        {
            // Returns false without writing IsResistorSupported when the base mapping fails.
            if (!base.MapToModel(modelObject)) return false;

            DalviDex.AssistedLiving.DigitalKey.Model.Reports.BatteryResistorSupportedLockReport report = modelObject as DalviDex.AssistedLiving.DigitalKey.Model.Reports.BatteryResistorSupportedLockReport;

            if (report != null)
            {
                report.IsResistorSupported = this.IsResistorSupported;

                return true;
            }

            return false;
        }

        #endregion
    }
}
