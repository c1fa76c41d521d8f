/*
 * Stores one client-to-service pair per row, and copies both ids to and from a
 * ClientOrderedServiceMapping model after the base mapping object has mapped its part.
 */
using SQLite;
using SharedCore.Storage.BaseSQLite.Model;
using DalviDex.AssistedLiving.TimeAndAttendance.Model;

namespace DalviDex.AssistedLiving.TimeAndAttendance.Storage.SQLite.Model
{
    class SQLiteClientOrderedServiceMapping : SQLiteMappingObject
    {
        /// <summary>
        /// These are const rather than static readonly because attribute arguments must be
        /// compile-time constants. That lets the Column attributes use them, so column names and
        /// queries stay in step.
        /// </summary>
        internal const string TABLE_NAME = "ClientOrderedServiceMapping";
        internal const string COLUMN_CLIENT_ID = "ClientId";
        internal const string COLUMN_SERVICE_ID = "ServiceId";

        #region Column mappings
        /// <summary>
        /// Indexed because rows are picked by client. A client who orders two services has two rows
        /// here.
        /// </summary>
        [Column(COLUMN_CLIENT_ID), MaxLength(32), Indexed]
        public string ClientId { get; set; } = string.Empty;

        [Column(COLUMN_SERVICE_ID), MaxLength(32)]
        public string ServiceId { get; set; } = string.Empty;
        #endregion

        public override bool MapFromModel(object modelObject)
        {
            if (!base.MapFromModel(modelObject)) return false;
            if (modelObject is ClientOrderedServiceMapping mapping)
            {
                this.ClientId = mapping.ClientId;
                this.ServiceId = mapping.ServiceId;
                return true;
            }
            return false;
        }

        public override bool MapToModel(object modelObject)
        {
            if (!base.MapToModel(modelObject)) return false;
            if (modelObject is ClientOrderedServiceMapping mapping)
            {
                mapping.ClientId = this.ClientId;
                mapping.ServiceId = this.ServiceId;
                return true;
            }
            return false;
        }
    }
}
