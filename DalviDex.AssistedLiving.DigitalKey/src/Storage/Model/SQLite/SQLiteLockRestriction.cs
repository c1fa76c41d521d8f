/*
 * Stores a link between an organization, a permission GUID and a lock as a row with three indexed
 * string columns. Each of the three columns has its own index, so rows can be found from any one
 * of them. Both mapping methods call SQLiteBaseObject first and copy the three fields only when
 * the object is a LockRestriction. The class is sealed, so these mapping rules cannot be extended
 * further.
 */
namespace DalviDex.AssistedLiving.DigitalKey.Storage.Model.SQLite
{
    using SharedCore.Storage.BaseSQLite.Model;
    using global::SQLite;
    using DalviDex.AssistedLiving.DigitalKey.Model;

    internal sealed class SQLiteLockRestriction : SQLiteBaseObject
    {
        internal static readonly string TABLE_NAME = "GroupKeySafeMapping";

        internal static readonly string COLUMN_GROUP_ID = "GroupId";

        internal static readonly string COLUMN_KEYSAFE_ID = "KeySafeId";

        /// <summary>
        /// Only this column carries a 12-character declared size; PermissionGuid and LockId have no
        /// MaxLength.
        /// </summary>
        [Column("OrganizationId")]
        [MaxLength(12)]
        [Indexed]
        public string OrganizationId { get; set; } = string.Empty;

        [Column("PermissionGuid")]
        [Indexed]
        public string PermissionGuid { get; set; } = string.Empty;

        [Column("LockId")]
        [Indexed]
        public string LockId { get; set; } = string.Empty;

        /// <summary>
        /// Returns false when the base step fails or the object is not a LockRestriction, and true
        /// once all three ids are copied.
        /// </summary>
        public override bool MapFromModel(object modelObject)
        {
            if (base.MapFromModel(modelObject) == false)
            {
                return false;
            }

            LockRestriction? lockRestriction = modelObject as LockRestriction;
            if (lockRestriction != null)
            {
                OrganizationId = lockRestriction.OrganizationId;
                PermissionGuid = lockRestriction.PermissionGuid;
                LockId = lockRestriction.LockId;
                return true;
            }
            return false;
        }

        public override bool MapToModel(object modelObject)
        {
            if (base.MapToModel(modelObject) == false)
            {
                return false;
            }

            LockRestriction? lockRestriction = modelObject as LockRestriction;
            if (lockRestriction != null)
            {
                lockRestriction.OrganizationId = OrganizationId;
                lockRestriction.PermissionGuid = PermissionGuid;
                lockRestriction.LockId = LockId;
                return true;
            }
            return false;
        }
    }
}
