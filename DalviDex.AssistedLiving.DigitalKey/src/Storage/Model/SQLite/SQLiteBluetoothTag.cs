/*
 * Maps a Bluetooth tag between its domain object and a row holding the client id, the transport
 * kind and the discovered identifier, on top of whatever the SQLiteRenritoObject base maps. Each
 * direction calls the base first. It returns false, copying nothing of its own, when that call
 * fails or when the argument is null or not a BluetoothTag.
 */
using SQLite;

namespace DalviDex.AssistedLiving.DigitalKey.Storage.Model.SQLite
{
    class SQLiteBluetoothTag : SQLiteRenritoObject
    {
        internal static readonly string TABLE_NAME = "BluetoothTags";
        internal static readonly string COLUMN_BLUETOOTH_TAG_CLIENTID = "ClientId";
        internal static readonly string COLUMN_BLUETOOTH_TAG_TRANSPORT = "Transport";
        internal static readonly string COLUMN_DISCOVERED_IDENTIFIER = "DiscoveredIdentifier";

        [Column("ClientId")]
        public string ClientId { get; set; } = string.Empty;

        /// <summary>
        /// sqlite-net stores the enum as its integer value, so renumbering LockTransportType
        /// changes how existing rows read back.
        /// </summary>
        [Column("Transport")]
        public DalviDex.AssistedLiving.DigitalKey.Model.LockTransportType Transport { get; set; }

        [Column("DiscoveredIdentifier")]
        public string DiscoveredIdentifier { get; set; } = string.Empty;

        public override bool MapFromModel(object modelObject)
        {
            if (!base.MapFromModel(modelObject))
                return false;

            DalviDex.AssistedLiving.DigitalKey.Model.BluetoothTag bluetoothTag = modelObject as DalviDex.AssistedLiving.DigitalKey.Model.BluetoothTag;
            if (bluetoothTag != null)
            {
                this.ClientId = bluetoothTag.ClientId;
                this.Transport = bluetoothTag.Transport;
                this.DiscoveredIdentifier = bluetoothTag.DiscoveredIdentifier;

                return true;
            }

            return false;
        }

        public override bool MapToModel(object modelObject)
        {
            if (!base.MapToModel(modelObject))
                return false;

            DalviDex.AssistedLiving.DigitalKey.Model.BluetoothTag bluetoothTag = modelObject as DalviDex.AssistedLiving.DigitalKey.Model.BluetoothTag;
            // Writes into the caller's object in place; a false result here does not undo what the
            // base mapping already set.
            if (bluetoothTag != null)
            {
                bluetoothTag.ClientId = this.ClientId;
                bluetoothTag.Transport = this.Transport;
                bluetoothTag.DiscoveredIdentifier = this.DiscoveredIdentifier;

                return true;
            }

            return false;
        }
    }
}
