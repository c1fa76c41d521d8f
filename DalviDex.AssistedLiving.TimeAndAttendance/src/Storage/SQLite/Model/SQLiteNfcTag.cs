/*
 * Maps an NfcTag's client link to and from its row and leaves the device fields to
 * SQLiteRenritoObject, whose mapping runs first and must succeed.
 */
using SQLite;
using DalviDex.AssistedLiving.DigitalKey.Storage.Model.SQLite;
using DalviDex.AssistedLiving.TimeAndAttendance.Model;

namespace DalviDex.AssistedLiving.TimeAndAttendance.Storage.SQLite.Model
{
    /// <summary>
    /// NFC tag record. It adds the owning client to the device columns of SQLiteRenritoObject.
    /// </summary>
    class SQLiteNfcTag : SQLiteRenritoObject
    {
        internal static readonly string TABLE_NAME = "NfcTags";
        internal static readonly string COLUMN_CLIENT_ID = "ClientId";

        #region Column mappings
        /// <summary>
        /// An empty ClientId makes GetClientsByNfcRequest return an empty response, as if no tag
        /// had matched the scanned identifier.
        /// </summary>
        [Column("ClientId"), MaxLength(32)]
        public string ClientId { get; set; } = string.Empty;
        #endregion

        /// <summary>
        /// Returns false for any model that is not an NfcTag, even when the base mapping succeeded.
        /// </summary>
        public override bool MapFromModel(object modelObject)
        {
            if (!base.MapFromModel(modelObject)) return false;
            if (modelObject is NfcTag nfcTag)
            {
                this.ClientId = nfcTag.ClientId;
                return true;
            }
            return false;
        }

        public override bool MapToModel(object modelObject)
        {
            if (!base.MapToModel(modelObject)) return false;
            if (modelObject is NfcTag nfcTag)
            {
                nfcTag.ClientId = this.ClientId;
                return true;
            }
            return false;
        }
    }
}
