/*
 * Abstract base for the lock-report row classes, adding five identifier columns (lock,
 * organization, resource, mobile phone, location) to what SQLiteReport provides. Subclasses
 * override MapFromModel and MapToModel, call this class's version first, and add their own fields
 * only when it returns true. A subclass mapping therefore succeeds only after these ids have been
 * copied. Both methods chain to SQLiteReport in turn and accept any LockReport model.
 */
using System;
using DalviDex.AssistedLiving.DigitalKey.Model.Reports;
using DalviDex.AssistedLiving.Storage.SQLite.Model.Reports;

namespace DalviDex.AssistedLiving.DigitalKey.Storage.Model.SQLite.Reports
{
    abstract class SQLiteLockReport : SQLiteReport
    {
        #region Constants

        #region DB

        /// <summary>
        /// These constants repeat the Column attribute strings of the five properties below.
        /// </summary>
        readonly internal static String COLUMN_LOCK_ID = "LockId";
        readonly internal static String COLUMN_ORGANIZATION_ID = "OrganizationId";
        readonly internal static String COLUMN_RESOURCE_ID = "ResourceId";
        readonly internal static String COLUMN_MOBILE_PHONE_ID = "MobilePhoneId";
        readonly internal static String COLUMN_LOCATION_ID = "LocationId";

        #endregion

        #endregion

        #region Variables

        // SQLite backed properties
        [global::SQLite.Column("LockId")]
        public String LockId { get; set; } = String.Empty;

        [global::SQLite.Column("OrganizationId")]
        public String OrganizationId { get; set; } = String.Empty;

        [global::SQLite.Column("ResourceId")]
        public String ResourceId { get; set; } = String.Empty;

        [global::SQLite.Column("MobilePhoneId")]
        public String MobilePhoneId { get; set; } = String.Empty;

        [global::SQLite.Column("LocationId")]
        public String LocationId { get; set; } = String.Empty;

        #endregion

        #region Override

        public override bool MapFromModel(object modelObject)
        {
            if (!base.MapFromModel(modelObject)) return false;

            LockReport report = modelObject as LockReport;

            // as yields null for anything that is not a LockReport, giving false so that
            // subclasses stop before their own fields.
            if(report != default)
            {
                this.LockId = report.LockId;
                this.OrganizationId = report.OrganizationId;
                this.ResourceId = report.ResourceId;
                this.MobilePhoneId = report.MobilePhoneId;
                this.LocationId = report.LocationId;

                return true;
            }

            return false;
        }

        public override bool MapToModel(object modelObject)
        {
            // Runs SQLiteReport's mapping first; if it returns false, the model's lock ids are
            // left unwritten.
            if (!base.MapToModel(modelObject)) return false;

            LockReport report = modelObject as LockReport;

            if (report != default)
            {
                report.LockId = this.LockId;
                report.OrganizationId = this.OrganizationId;
                report.ResourceId = this.ResourceId;
                report.MobilePhoneId = this.MobilePhoneId;
                report.LocationId = this.LocationId;

                return true;
            }

            return false;
        }

        #endregion

        #region Constructors

        /// <summary>
        /// Protected and parameterless, so it is reached only through subclass constructors.
        /// </summary>
        protected SQLiteLockReport() : base()
        {
            // Intentionally left blank
        }

        #endregion
    }
}
