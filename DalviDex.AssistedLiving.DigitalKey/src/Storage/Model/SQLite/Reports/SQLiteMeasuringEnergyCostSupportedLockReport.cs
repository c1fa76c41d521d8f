/*
 * Stores whether a lock supports measuring energy cost as one boolean column next to the shared
 * lock-report columns. It defines no TABLE_NAME or column constants. Mapping runs
 * SQLiteLockReport's version first and then copies the flag to or from a
 * MeasuringEnergyCostSupportedLockReport model.
 */
using System;

namespace DalviDex.AssistedLiving.DigitalKey.Storage.Model.SQLite.Reports
{
    class SQLiteMeasuringEnergyCostSupportedLockReport : SQLiteLockReport
    {
        #region Variables

        /// <summary>
        /// The column text is given only here, as no constant mirrors it.
        /// </summary>
        [global::SQLite.Column("IsMeasuringEnergyCostSupported")]
        public Boolean IsMeasuringEnergyCostSupported { get; set; }

        #endregion

        #region Methods

        public override bool MapFromModel(object modelObject)
        {
            if (!base.MapFromModel(modelObject)) return false;

            DalviDex.AssistedLiving.DigitalKey.Model.Reports.MeasuringEnergyCostSupportedLockReport report = modelObject as DalviDex.AssistedLiving.DigitalKey.Model.Reports.MeasuringEnergyCostSupportedLockReport;

            // Null here means another model type, so false is returned after the shared columns
            // were already set.
            if (report != null)
            {
                this.IsMeasuringEnergyCostSupported = report.IsMeasuringEnergyCostSupported;

                return true;
            }

            return false;
        }


        public override bool MapToModel(object modelObject)
        {
            if (!base.MapToModel(modelObject)) return false;

            DalviDex.AssistedLiving.DigitalKey.Model.Reports.MeasuringEnergyCostSupportedLockReport report = modelObject as DalviDex.AssistedLiving.DigitalKey.Model.Reports.MeasuringEnergyCostSupportedLockReport;

            if (report != null)
            {
                report.IsMeasuringEnergyCostSupported = this.IsMeasuringEnergyCostSupported;

                return true;
            }

            return false;
        }

        #endregion
    }
}
