/*
 * Stores a piece of offline content for a lock as a row holding a lock id and a content string, on
 * top of the identifiable base columns. Both mapping methods run the base step first and copy the
 * two fields only when the object is an OfflinePassthru.
 */
namespace DalviDex.AssistedLiving.DigitalKey.Storage.Model.SQLite
{
    using SharedCore.Storage.BaseSQLite.Model;
    using global::SQLite;
    using DalviDex.AssistedLiving.DigitalKey.Model;

    internal class SQLiteOfflinePassthru : SQLiteIdentifiableObject
    {
        internal static readonly string COLUMN_CONTENT = "Content";

        internal static readonly string COLUMN_LOCK_ID = "LockId";

        /// <summary>
        /// Unlike the LockId columns in the blacklist and key tables, this one has neither an index
        /// nor a MaxLength.
        /// </summary>
        [Column("LockId")]
        public string LockId { get; set; } = string.Empty;

        [Column("Content")]
        public string Content { get; set; } = string.Empty;

        /// <summary>
        /// Returns false when the base fails or the object is not an OfflinePassthru, and true
        /// after LockId and Content are copied.
        /// </summary>
        public override bool MapFromModel(object modelObject)
        {
            if (base.MapFromModel(modelObject) == false)
            {
                return false;
            }

            OfflinePassthru? blobject = modelObject as OfflinePassthru;
            if (blobject != null)
            {
                LockId = blobject.LockId;
                Content = blobject.Content;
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

            OfflinePassthru? blobject = modelObject as OfflinePassthru;
            if (blobject != null)
            {
                blobject.LockId = LockId;
                blobject.Content = Content;
                return true;
            }
            return false;
        }
    }
}
