/*
 * Stores the latchbolt state of a lock as one boolean column next to the shared lock-report
 * columns. Its mapping methods run SQLiteLockReport's version first and then copy Latchbolt to or
 * from a LatchboltLockReport model.
 */
using System;

namespace DalviDex.AssistedLiving.DigitalKey.Storage.Model.SQLite.Reports
{
    class SQLiteLatchboltLockReport : SQLiteLockReport
    {
        #region Constants

        #region DB
        /// <summary>
        /// Holds the same text as the Column attribute below; the two are not linked.
        /// </summary>
        readonly internal static String COLUMN_LATCHBOLT = "Latchbolt";
        #endregion

        #endregion

        #region Variables

        // SQLite backed variables
        [global::SQLite.Column("Latchbolt")]
        public Boolean Latchbolt { get; set; }

        #endregion

        #region Methods

        // Public Methods

        public override bool MapFromModel(object modelObject)
        {
            if (!base.MapFromModel(modelObject)) return false;

            DalviDex.AssistedLiving.DigitalKey.Model.Reports.LatchboltLockReport report = modelObject as DalviDex.AssistedLiving.DigitalKey.Model.Reports.LatchboltLockReport;

            // Returns false, with Latchbolt untouched, when the model is not a
            // LatchboltLockReport.
            if (report != null)
            {
                this.Latchbolt = report.Latchbolt;

                return true;
            }

            return false;
        }


        public override bool MapToModel(object modelObject)
        {
            if (!base.MapToModel(modelObject)) return false;

            DalviDex.AssistedLiving.DigitalKey.Model.Reports.LatchboltLockReport report = modelObject as DalviDex.AssistedLiving.DigitalKey.Model.Reports.LatchboltLockReport;

            if (report != null)
            {
                report.Latchbolt = this.Latchbolt;

                return true;
            }

            return false;
        }

        #endregion
    }
}
