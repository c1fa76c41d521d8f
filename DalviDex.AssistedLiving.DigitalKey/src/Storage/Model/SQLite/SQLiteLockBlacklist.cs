/*
 * Stores a versioned blacklist for one lock as a row with a lock id, a version number and a
 * content string, on top of the identifiable base columns. The constants give the table and column
 * names for hand-written queries. Both mapping methods call the base first and copy the three
 * fields only when the object is a LockBlacklist.
 */
namespace DalviDex.AssistedLiving.DigitalKey.Storage.Model.SQLite
{
    using System;
    using SharedCore.Storage.BaseSQLite.Model;
    using global::SQLite;
    using DalviDex.AssistedLiving.DigitalKey.Model;

    internal class SQLiteLockBlacklist : SQLiteIdentifiableObject
    {
        internal static readonly string TABLE_NAME = "LockBlacklists";

        internal static readonly string COLUMN_LOCK_ID = "LockId";

        internal static readonly string COLUMN_VERSION = "Version";

        internal static readonly string COLUMN_CONTENT = "Content";

        /// <summary>
        /// The lock id is indexed so blacklists can be fetched per lock. It is declared with 12
        /// characters, the same size as the Renrito DeviceAddress column.
        /// </summary>
        [Column("LockId")]
        [MaxLength(12)]
        [Indexed]
        public string LockId { get; set; } = string.Empty;

        [Column("Version")]
        public int Version { get; set; }

        /// <summary>
        /// MaxLength(32) only sets the declared column type, since SQLite does not reject longer
        /// strings by itself.
        /// </summary>
        [Column("Content")]
        [MaxLength(32)]
        public string Content { get; set; } = string.Empty;

        /// <summary>
        /// Returns false when the base fails or the object is not a LockBlacklist; base columns may
        /// already have been copied at that point.
        /// </summary>
        public override bool MapFromModel(object modelObject)
        {
            if (base.MapFromModel(modelObject) == false)
            {
                return false;
            }

            LockBlacklist? lockBlacklist = modelObject as LockBlacklist;
            if (lockBlacklist != null)
            {
                LockId = lockBlacklist.LockId;
                Version = lockBlacklist.Version;
                Content = lockBlacklist.Content;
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

            LockBlacklist? lockBlacklist = modelObject as LockBlacklist;
            if (lockBlacklist != null)
            {
                lockBlacklist.LockId = LockId;
                lockBlacklist.Version = Version;
                lockBlacklist.Content = Content;
                return true;
            }
            return false;
        }
    }
}
