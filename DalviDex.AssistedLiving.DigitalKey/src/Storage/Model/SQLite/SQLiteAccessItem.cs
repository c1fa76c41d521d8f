/*
 * Keeps one access item per row: the lock key it belongs to, its position among that key's items
 * and a short content string. MapFromModel fills the row from a domain AccessItem, and MapToModel
 * writes the row back into one. Each first runs the base mapping and stops with false if that
 * fails or if the argument is not an AccessItem.
 */
using SQLite;

using SharedCore.Storage.BaseSQLite.Model;

namespace DalviDex.AssistedLiving.DigitalKey.Storage.Model.SQLite
{
    class SQLiteAccessItem : SQLiteBaseObject
    {
        /// <summary>
        /// These constants repeat the literals in the Column attributes because attribute arguments
        /// must be compile-time constants, and static readonly fields are not. Queries built from
        /// the constants go wrong if the two drift apart.
        /// </summary>
        internal static readonly string TABLE_NAME = "AcccessItems";
        internal static readonly string COLUMN_LOCK_KEY_ID = "LockKeyId";
        internal static readonly string COLUMN_ACCESS_ITEM_INDEX = "AccessItemIndex";
        internal static readonly string COLUMN_CONTENT = "Content";

        [Column("LockKeyId")]
        [MaxLength(12)]
        [Indexed]
        public string LockKeyId { get; set; } = string.Empty;

        [Column("AccessItemIndex")]
        [Indexed]
        public int AccessItemIndex { get; set; }

        [Column("Content")]
        [MaxLength(32)]
        public string Content { get; set; } = string.Empty;

        public override bool MapFromModel(object modelObject)
        {
            if (!base.MapFromModel(modelObject)) return false;

            DalviDex.AssistedLiving.DigitalKey.Model.AccessItem accessItem = modelObject as DalviDex.AssistedLiving.DigitalKey.Model.AccessItem;
            if (accessItem != null)
            {
                this.LockKeyId = accessItem.LockKeyId;
                this.AccessItemIndex = accessItem.AccessItemIndex;
                this.Content = accessItem.Content;

                return true;
            }

            return false;
        }

        public override bool MapToModel(object modelObject)
        {
            if (!base.MapToModel(modelObject)) return false;

            DalviDex.AssistedLiving.DigitalKey.Model.AccessItem accessItem = modelObject as DalviDex.AssistedLiving.DigitalKey.Model.AccessItem;
            if (accessItem != null)
            {
                accessItem.LockKeyId = this.LockKeyId;
                accessItem.AccessItemIndex = this.AccessItemIndex;
                accessItem.Content = this.Content;

                return true;
            }

            return false;
        }
    }
}
