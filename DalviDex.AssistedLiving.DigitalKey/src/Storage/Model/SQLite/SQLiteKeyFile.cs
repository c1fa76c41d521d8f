/*
 * Stores a key file for a lock, with its version number and content string, and maps them to and
 * from the domain KeyFile after the base mapping succeeds. A null argument or an object of another
 * type makes either method return false.
 */
using System;
using SQLite;

using SharedCore.Storage.BaseSQLite.Model;

namespace DalviDex.AssistedLiving.DigitalKey.Storage.Model.SQLite
{
    class SQLiteKeyFile : SQLiteIdentifiableObject
    {
        internal static readonly string COLUMN_VERSION = "Version";
        internal static readonly string COLUMN_CONTENT = "Content";
        internal static readonly string COLUMN_LOCK_ID = "LockId";

        /// <summary>
        /// LockId has no index or length limit; it is the only field here that relates a key file
        /// to a lock.
        /// </summary>
        [Column("LockId")]
        public string LockId { get; set; } = string.Empty;

        [Column("Version")]
        [MaxLength(12)]
        public int Version { get; set; }

        [Column("Content")]
        public string Content { get; set; } = string.Empty;

        public override bool MapFromModel(object modelObject)
        {
            if (!base.MapFromModel(modelObject))
                return false;

            DalviDex.AssistedLiving.DigitalKey.Model.KeyFile keyFile = modelObject as DalviDex.AssistedLiving.DigitalKey.Model.KeyFile;
            if (keyFile != null)
            {
                this.LockId = keyFile.LockId;
                this.Version  = keyFile.Version;
                this.Content = keyFile.Content;

                return true;
            }

            return false;
        }

        public override bool MapToModel(object modelObject)
        {
            if (!base.MapToModel(modelObject))
                return false;

            DalviDex.AssistedLiving.DigitalKey.Model.KeyFile keyFile = modelObject as DalviDex.AssistedLiving.DigitalKey.Model.KeyFile;
            // The three fields are copied as they are, so Version keeps whatever integer the row
            // held, zero included.
            if (keyFile != null)
            {
                keyFile.LockId = this.LockId;
                keyFile.Version = this.Version;
                keyFile.Content = this.Content;

                return true;
            }

            return false;
        }
    }
}
