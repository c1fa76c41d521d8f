/*
 * Stores a key for one lock as a row with the lock id and two timestamps marking when its accesses
 * were created and when they expire, on top of the identifiable base columns. The constants name
 * the table and columns for hand-written queries. Both mapping methods run the base step first and
 * copy the three fields only for a LockKey.
 */
namespace DalviDex.AssistedLiving.DigitalKey.Storage.Model.SQLite
{
    using System;
    using SharedCore.Storage.BaseSQLite.Model;
    using global::SQLite;
    using DalviDex.AssistedLiving.DigitalKey.Model;

    internal class SQLiteLockKey : SQLiteIdentifiableObject
    {
        internal static readonly string TABLE_NAME = "LockKeys";

        internal static readonly string COLUMN_LOCK_ID = "LockId";

        internal static readonly string COLUMN_ACCESSES_CREATED_AT = "AccessesCreatedAt";

        internal static readonly string COLUMN_ACCESSES_EXPIRES_AT = "AccessesExpiresAt";

        /// <summary>
        /// Indexed so the keys for one lock can be queried directly; the id is declared with 12
        /// characters.
        /// </summary>
        [Column("LockId")]
        [MaxLength(12)]
        [Indexed]
        public string LockId { get; set; } = string.Empty;

        /// <summary>
        /// Unlike the battery timestamp in SQLiteLock, these DateTime values are copied back
        /// without any SpecifyKind call, so they keep whatever kind the read produced.
        /// </summary>
        [Column("AccessesCreatedAt")]
        public DateTime AccessesCreatedAt { get; set; }

        [Column("AccessesExpiresAt")]
        public DateTime AccessesExpiresAt { get; set; }

        public override bool MapFromModel(object modelObject)
        {
            if (base.MapFromModel(modelObject) == false)
            {
                return false;
            }

            LockKey? lockKey = modelObject as LockKey;
            if (lockKey != null)
            {
                LockId = lockKey.LockId;
                AccessesCreatedAt = lockKey.AccessesCreatedAt;
                AccessesExpiresAt = lockKey.AccessesExpiresAt;
                return true;
            }
            return false;
        }

        /// <summary>
        /// Copies the row into a caller-supplied LockKey and returns false for any other type or if
        /// the base step fails.
        /// </summary>
        public override bool MapToModel(object modelObject)
        {
            if (base.MapToModel(modelObject) == false)
            {
                return false;
            }

            LockKey? lockKey = modelObject as LockKey;
            if (lockKey != null)
            {
                lockKey.LockId = LockId;
                lockKey.AccessesCreatedAt = AccessesCreatedAt;
                lockKey.AccessesExpiresAt = AccessesExpiresAt;
                return true;
            }
            return false;
        }
    }
}
