/*
 * Links a service to a planned client activity by storing the two ids as strings, with identity
 * handled by SQLiteIdentifiableObject. The model constructor fills the row through MapFromModel.
 * MapToModel copies both ids back once the base mapping has succeeded and the object is a
 * PlannedService.
 */
using SQLite;
using SharedCore.Storage.BaseSQLite.Model;
using DalviDex.AssistedLiving.TimeAndAttendance.Model;

namespace DalviDex.AssistedLiving.TimeAndAttendance.Storage.SQLite.Model
{
    class SQLitePlannedService : SQLiteIdentifiableObject
    {
        internal static readonly string COLUMN_SERVICE_ID = "ServiceId";
        internal static readonly string COLUMN_PLANNED_CLIENT_ACTIVITY_ID = "PlannedClientActivityId";

        #region Column mappings

        /// <summary>
        /// Both ids default to an empty string, so a row that was never mapped holds empty ids
        /// rather than NULL.
        /// </summary>
        [Column("ServiceId"), MaxLength(32)]
        public string ServiceId { get; set; } = string.Empty;
        [Column("PlannedClientActivityId"), MaxLength(32)]
        public string PlannedClientActivityId { get; set; } = string.Empty;
        #endregion

        public SQLitePlannedService()
        {
        }

        public SQLitePlannedService(PlannedService plannedService)
        {
            // The result is ignored; a failed mapping leaves both ids empty.
            this.MapFromModel(plannedService);
        }

        public override bool MapFromModel(object modelObject)
        {
            if (!base.MapFromModel(modelObject)) return false;
            if (modelObject is PlannedService service)
            {
                this.ServiceId = service.ServiceId;
                this.PlannedClientActivityId = service.PlannedClientActivityId;
                return true;
            }
            return false;
        }
        
        public override bool MapToModel(object modelObject)
        {
            if (!base.MapToModel(modelObject)) return false;
            if (modelObject is PlannedService service)
            {
                service.ServiceId = this.ServiceId;
                service.PlannedClientActivityId = this.PlannedClientActivityId;
                return true;
            }
            return false;
        }
    }
}
