/*
 * Represents one link between a client and a key safe as a row of two ids, and copies that pair to
 * and from the domain ClientKeySafeMapping after the base mapping succeeds. Many rows may share a
 * client id or a key safe id, which gives a many-to-many relation.
 */
using SQLite;

using SharedCore.Storage.BaseSQLite.Model;

namespace DalviDex.AssistedLiving.DigitalKey.Storage.Model.SQLite
{
    class SQLiteClientKeySafeMapping : SQLiteMappingObject
    {
        internal static readonly string TABLE_NAME = "ClientKeySafeMappings";
        internal static readonly string COLUMN_CLIENT_ID = "ClientId";
        internal static readonly string COLUMN_KEYSAFE_ID = "KeySafeId";

        /// <summary>
        /// Each id has its own non-unique index. Lookups from either side can use an index, and the
        /// same pair can be stored twice. MaxLength(12) only sets the declared size, which SQLite
        /// does not enforce.
        /// </summary>
        [Column("ClientId")]
        [MaxLength(12)]
        [Indexed]
        public string ClientId { get; set; } = string.Empty;

        [Column("KeySafeId")]
        [MaxLength(12)]
        [Indexed]
        public string KeySafeId { get; set; } = string.Empty;

        public override bool MapFromModel(object modelObject)
        {
            if (!base.MapFromModel(modelObject)) return false;

            DalviDex.AssistedLiving.DigitalKey.Model.ClientKeySafeMapping clientKeySafeMapping = modelObject as DalviDex.AssistedLiving.DigitalKey.Model.ClientKeySafeMapping;
            if (clientKeySafeMapping != null)
            {
                this.ClientId = clientKeySafeMapping.ClientId;
                this.KeySafeId = clientKeySafeMapping.KeySafeId;

                return true;
            }

            return false;
        }

        public override bool MapToModel(object modelObject)
        {
            if (!base.MapToModel(modelObject)) return false;

            DalviDex.AssistedLiving.DigitalKey.Model.ClientKeySafeMapping clientKeySafeMapping = modelObject as DalviDex.AssistedLiving.DigitalKey.Model.ClientKeySafeMapping;
            if (clientKeySafeMapping != null)
            {
                clientKeySafeMapping.ClientId = this.ClientId;
                clientKeySafeMapping.KeySafeId = this.KeySafeId;

                return true;
            }

            return false;
        }
    }
}
