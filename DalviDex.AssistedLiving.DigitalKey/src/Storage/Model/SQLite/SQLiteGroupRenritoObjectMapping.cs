/*
 * Records that a group is linked to some object by that object's id and kind. It copies the group
 * id, object id and kind to and from the domain GroupRenritoObjectMapping. Unlike the fixed group
 * mappings, one table serves every kind of target, and the type column decides which one a row
 * points at. Both map methods defer to the base mapping first and return false when it fails or
 * the argument is not that model type.
 */
using SQLite;

using SharedCore.Storage.BaseSQLite.Model;

namespace DalviDex.AssistedLiving.DigitalKey.Storage.Model.SQLite
{
    /// <summary>
    /// Generic link row joining a group to an object of any kind; RenritoObjectType tells which
    /// table RenritoObjectId refers to.
    /// </summary>
    class SQLiteGroupRenritoObjectMapping : SQLiteMappingObject
    {
        internal static readonly string TABLE_NAME = "GroupRenritoObjectMappings";
        internal static readonly string COLUMN_GROUP_ID = "GroupId";
        internal static readonly string COLUMN_RENRITO_OBJECT_ID = "RenritoObjectId";
        internal static readonly string COLUMN_RENRITO_OBJECT_TYPE = "RenritoObjectType";

        /// <summary>
        /// Indexed so all links of one group, of any kind, can be listed through the index.
        /// </summary>
        [Column("GroupId")]
        [MaxLength(12)]
        [Indexed]
        public string GroupId { get; set; } = string.Empty;

        /// <summary>
        /// Only the id is indexed, not the type. A search for one object's groups therefore filters
        /// on RenritoObjectType after the index lookup, and equal ids of different kinds fall in
        /// the same index range.
        /// </summary>
        [Column("RenritoObjectId")]
        [MaxLength(12)]
        [Indexed]
        public string RenritoObjectId { get; set; } = string.Empty;

        /// <summary>
        /// Stored as the enum's integer value, so renumbering RenritoObjectType breaks the link to
        /// stored rows.
        /// </summary>
        [Column("RenritoObjectType")]
        public DalviDex.AssistedLiving.DigitalKey.Model.RenritoObjectType RenritoObjectType { get; set; }

        public override bool MapFromModel(object modelObject)
        {
            if (!base.MapFromModel(modelObject)) return false;

            DalviDex.AssistedLiving.DigitalKey.Model.GroupRenritoObjectMapping groupRenritoObjectMapping = modelObject as DalviDex.AssistedLiving.DigitalKey.Model.GroupRenritoObjectMapping;
            if (groupRenritoObjectMapping != null)
            {
                this.GroupId = groupRenritoObjectMapping.GroupId;
                this.RenritoObjectId = groupRenritoObjectMapping.RenritoObjectId;
                this.RenritoObjectType = groupRenritoObjectMapping.RenritoObjectType;

                return true;
            }

            return false;
        }

        public override bool MapToModel(object modelObject)
        {
            if (!base.MapToModel(modelObject)) return false;

            DalviDex.AssistedLiving.DigitalKey.Model.GroupRenritoObjectMapping groupRenritoObjectMapping = modelObject as DalviDex.AssistedLiving.DigitalKey.Model.GroupRenritoObjectMapping;
            if (groupRenritoObjectMapping != null)
            {
                groupRenritoObjectMapping.GroupId = this.GroupId;
                groupRenritoObjectMapping.RenritoObjectId = this.RenritoObjectId;
                groupRenritoObjectMapping.RenritoObjectType = this.RenritoObjectType;

                return true;
            }

            return false;
        }
    }
}
