/*
 * Links a group to a key safe through a row of two ids, and moves that pair between the row and
 * the domain GroupKeySafeMapping. It has the same shape as the client-to-key-safe link, keyed by
 * group instead of client. Both directions stop with false when the base mapping fails or the
 * argument is not the expected model.
 */
using SQLite;

using SharedCore.Storage.BaseSQLite.Model;

namespace DalviDex.AssistedLiving.DigitalKey.Storage.Model.SQLite
{
    class SQLiteGroupKeySafeMapping : SQLiteMappingObject
    {
        internal static readonly string TABLE_NAME = "GroupKeySafeMapping";
        internal static readonly string COLUMN_GROUP_ID = "GroupId";
        internal static readonly string COLUMN_KEYSAFE_ID = "KeySafeId";

        /// <summary>
        /// Separate non-unique indexes on GroupId and KeySafeId let either side be looked up by
        /// index. They also allow the same pair to be inserted twice.
        /// </summary>
        [Column("GroupId")]
        [MaxLength(12)]
        [Indexed]
        public string GroupId { get; set; } = string.Empty;

        [Column("KeySafeId")]
        [MaxLength(12)]
        [Indexed]
        public string KeySafeId { get; set; } = string.Empty;

        public override bool MapFromModel(object modelObject)
        {
            if (!base.MapFromModel(modelObject)) return false;

            DalviDex.AssistedLiving.DigitalKey.Model.GroupKeySafeMapping groupKeySafeMapping = modelObject as DalviDex.AssistedLiving.DigitalKey.Model.GroupKeySafeMapping;
            if (groupKeySafeMapping != null)
            {
                this.GroupId = groupKeySafeMapping.GroupId;
                this.KeySafeId = groupKeySafeMapping.KeySafeId;

                return true;
            }

            return false;
        }

        public override bool MapToModel(object modelObject)
        {
            if (!base.MapToModel(modelObject)) return false;

            DalviDex.AssistedLiving.DigitalKey.Model.GroupKeySafeMapping groupKeySafeMapping = modelObject as DalviDex.AssistedLiving.DigitalKey.Model.GroupKeySafeMapping;
            if (groupKeySafeMapping != null)
            {
                groupKeySafeMapping.GroupId = this.GroupId;
                groupKeySafeMapping.KeySafeId = this.KeySafeId;

                return true;
            }

            return false;
        }
    }
}
