/*
 * Stores one link between a Renrito object and its holder, holding both ids and both type enums.
 * Both ids are indexed, so links can be looked up from either side. The class derives from
 * SQLiteMappingObject, and each mapping method calls that base before copying the four fields,
 * returning false for any other model type.
 */
namespace DalviDex.AssistedLiving.DigitalKey.Storage.Model.SQLite
{
    using SharedCore.Storage.BaseSQLite.Model;
    using global::SQLite;
    using DalviDex.AssistedLiving.DigitalKey.Model;
    using DalviDex.AssistedLiving.Model;

    /// <summary>
    /// The constants give the table and column names for queries that join objects to holders.
    /// </summary>
    internal class SQLiteRenritoObjectRenritoObjectHolderMapping : SQLiteMappingObject
    {
        internal static readonly string TABLE_NAME = "RenritoObjectRenritoObjectHolderMappings";
        internal static readonly string COLUMN_RENRITO_OBJECT_ID = "RenritoObjectId";
        internal static readonly string COLUMN_RENRITO_OBJECT_TYPE = "RenritoObjectType";
        internal static readonly string COLUMN_RENRITO_OBJECT_HOLDER_ID = "RenritoObjectHolderId";
        internal static readonly string COLUMN_RENRITO_OBJECT_HOLDER_TYPE = "RenritoObjectHolderType";

        /// <summary>
        /// Both id columns are indexed and declared with 12 characters, matching the Renrito
        /// DeviceAddress size.
        /// </summary>
        [Column("RenritoObjectId")]
        [MaxLength(12)]
        [Indexed]
        public string RenritoObjectId { get; set; } = string.Empty;

        /// <summary>
        /// The type enums are stored as integers by sqlite-net, so they must stay numerically
        /// stable for existing links to keep their meaning.
        /// </summary>
        [Column("RenritoObjectType")]
        public RenritoObjectType RenritoObjectType { get; set; }

        [Column("RenritoObjectHolderId")]
        [MaxLength(12)]
        [Indexed]
        public string RenritoObjectHolderId { get; set; } = string.Empty;

        [Column("RenritoObjectHolderType")]
        public RenritoObjectHolderType RenritoObjectHolderType { get; set; }

        /// <summary>
        /// Returns false when the mapping base fails or the object is not a
        /// RenritoObjectRenritoObjectHolderMapping, and true after the ids and types are copied.
        /// </summary>
        public override bool MapFromModel(object modelObject)
        {
            if (base.MapFromModel(modelObject) == false)
            {
                return false;
            }

            RenritoObjectRenritoObjectHolderMapping? mapping = modelObject as RenritoObjectRenritoObjectHolderMapping;
            if (mapping != null)
            {
                RenritoObjectId = mapping.RenritoObjectId;
                RenritoObjectType = mapping.RenritoObjectType;
                RenritoObjectHolderId = mapping.RenritoObjectHolderId;
                RenritoObjectHolderType = mapping.RenritoObjectHolderType;
                return true;
            }
            return false;
        }

        /// <summary>
        /// Returns false when the base mapping fails or the object is not a
        /// RenritoObjectRenritoObjectHolderMapping.
        /// </summary>
        public override bool MapToModel(object modelObject)
        {
            if (base.MapToModel(modelObject) == false)
            {
                return false;
            }

            // A null cast result returns false after the base step has already written into the
            // object.
            RenritoObjectRenritoObjectHolderMapping? mapping = modelObject as RenritoObjectRenritoObjectHolderMapping;
            if (mapping != null)
            {
                mapping.RenritoObjectId = RenritoObjectId;
                mapping.RenritoObjectType = RenritoObjectType;
                mapping.RenritoObjectHolderId = RenritoObjectHolderId;
                mapping.RenritoObjectHolderType = RenritoObjectHolderType;
                return true;
            }
            return false;
        }
    }
}
