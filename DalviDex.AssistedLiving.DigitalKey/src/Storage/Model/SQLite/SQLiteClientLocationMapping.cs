/*
 * Links a client to a location through one row of two ids and copies them to and from the domain
 * ClientLocationMapping. Both map methods defer to the base mapping first. A failed base call, a
 * null argument or an object of another type gives false.
 */
using SQLite;

using SharedCore.Storage.BaseSQLite.Model;

namespace DalviDex.AssistedLiving.DigitalKey.Storage.Model.SQLite
{
    class SQLiteClientLocationMapping : SQLiteMappingObject
    {
        internal static readonly string TABLE_NAME = "ClientLocationMappings";
        internal static readonly string COLUMN_CLIENT_ID = "ClientId";
        internal static readonly string COLUMN_LOCATION_ID = "LocationId";

        /// <summary>
        /// Indexed on its own, like LocationId, so finding every location of a client and every
        /// client at a location can both use an index. Neither index is unique, so repeated pairs
        /// are kept as separate rows.
        /// </summary>
        [Column("ClientId")]
        [MaxLength(12)]
        [Indexed]
        public string ClientId { get; set; } = string.Empty;

        [Column("LocationId")]
        [MaxLength(12)]
        [Indexed]
        public string LocationId { get; set; } = string.Empty;

        public override bool MapFromModel(object modelObject)
        {
            if (!base.MapFromModel(modelObject)) return false;

            DalviDex.AssistedLiving.DigitalKey.Model.ClientLocationMapping clientLocationMapping = modelObject as DalviDex.AssistedLiving.DigitalKey.Model.ClientLocationMapping;
            if (clientLocationMapping != null)
            {
                this.ClientId = clientLocationMapping.ClientId;
                this.LocationId = clientLocationMapping.LocationId;

                return true;
            }

            return false;
        }

        public override bool MapToModel(object modelObject)
        {
            if (!base.MapToModel(modelObject)) return false;

            DalviDex.AssistedLiving.DigitalKey.Model.ClientLocationMapping clientLocationMapping = modelObject as DalviDex.AssistedLiving.DigitalKey.Model.ClientLocationMapping;
            if (clientLocationMapping != null)
            {
                clientLocationMapping.ClientId = this.ClientId;
                clientLocationMapping.LocationId = this.LocationId;

                return true;
            }

            return false;
        }
    }
}
