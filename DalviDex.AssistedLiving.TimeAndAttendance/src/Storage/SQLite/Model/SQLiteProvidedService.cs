/*
 * Stores a ProvidedService row that inherits every SQLiteService column. It adds a service id, a
 * status, an optional quantity and estimated time, and a client activity id. Here
 * base.MapFromModel is SQLiteService's mapping, which requires a Service. So a ProvidedService is
 * mapped only when it also passes that check, and the same holds for MapToModel.
 */
using DalviDex.AssistedLiving.TimeAndAttendance.Model;
using SQLite;
using SharedCore.Storage.BaseSQLite.Model;

namespace DalviDex.AssistedLiving.TimeAndAttendance.Storage.SQLite.Model
{
    class SQLiteProvidedService : SQLiteService
    {
        /// <summary>
        /// Hides SQLiteService.TABLE_NAME: read through this class it is ProvidedServices, while
        /// read through SQLiteService it stays Services.
        /// </summary>
        internal static readonly string TABLE_NAME = "ProvidedServices";
        internal static readonly string COLUMN_SERVICE_ID = "ServiceId";
        internal static readonly string COLUMN_STATUS = "Status";
        internal static readonly string COLUMN_QUANTITY = "Quantity";
        internal static readonly string COLUMN_CLIENT_ACTIVITY_ID = "ClientActivityId";

        #region Column mappings

        [Column("ServiceId")]
        public string ServiceId { get; set; } = string.Empty;
        /// <summary>
        /// sqlite-net stores enum values as integers unless the enum is marked StoreAsText, so
        /// reordering ServiceStatus members would change the meaning of rows already stored.
        /// </summary>
        [Column("Status")]
        public ServiceStatus Status { get; set; }
        /// <summary>
        /// Nullable, so an unset quantity is stored as NULL and stays distinct from zero.
        /// EstimatedTime behaves the same but has no column constant.
        /// </summary>
        [Column("Quantity")]
        public int? Quantity { get; set; }
        [Column("EstimatedTime")]
        public int? EstimatedTime { get; set; }
        [Column("ClientActivityId")]
        public string ClientActivityId { get; set; } = string.Empty;

        #endregion

        public SQLiteProvidedService()
        {
        }

        public SQLiteProvidedService(ProvidedService providedService)
        {
            this.MapFromModel(providedService);
        }

        public override bool MapFromModel(object modelObject)
        {
            if (!base.MapFromModel(modelObject)) return false;
            if (modelObject is ProvidedService providedService)
            {
                this.ServiceId = providedService.ServiceId;
                this.Status = providedService.Status;
                this.Quantity = providedService.Quantity;
                this.EstimatedTime = providedService.EstimatedTime;
                this.ClientActivityId = providedService.ClientActivityId;

                return true;
            }
            return false;
        }
        
        public override bool MapToModel(object modelObject)
        {
            if (!base.MapToModel(modelObject)) return false;
            if (modelObject is ProvidedService providedService)
            {
                providedService.ServiceId = this.ServiceId;
                providedService.Status = this.Status;
                providedService.Quantity = this.Quantity;
                providedService.EstimatedTime = this.EstimatedTime;
                providedService.ClientActivityId = this.ClientActivityId;
                return true;
            }
            return false;
        }
    }
}
