/*
 * Carries a Bluetooth tag between the server's JSON form and the BluetoothTag model, copying
 * values in both directions. Each mapping method first lets the JsonIdentifiableObject base map
 * its own part and stops with false if that fails. It then copies the tag fields only when the
 * given object really is a BluetoothTag, and returns false for any other type.
 */
using System.Linq;
using Newtonsoft.Json;
using SharedCore.Helpers;
using DalviDex.AssistedLiving.DigitalKey.Model;
using DalviDex.AssistedLiving.Server.Objects;

namespace DalviDex.AssistedLiving.DigitalKey.Server.Model
{
    /// <summary>
    /// OptIn means Newtonsoft serializes only the members marked with JsonProperty, internal ones
    /// included; a new field needs the attribute to appear in the JSON.
    /// </summary>
    [JsonObject(MemberSerialization.OptIn)]
    internal class JsonBluetoothTag : JsonIdentifiableObject
    {
        #region JsonProperties

        /// <summary>
        /// On the model side this value is called DeviceAddress; only the JSON name is
        /// BluetoothAddress.
        /// </summary>
        [JsonProperty("BluetoothAddress")]
        internal string BluetoothAddress { get; set; } = string.Empty;

        [JsonProperty("SerialNumber")]
        internal string SerialNumber { get; set; } = string.Empty;

        /// <summary>
        /// LockTransportType is carried as its underlying integer, so the JSON holds a number
        /// rather than the enum name.
        /// </summary>
        [JsonProperty("Transport")]
        internal int Transport { get; set; }

        [JsonProperty("ClientId")]
        internal string ClientId { get; set; } = string.Empty;

        #endregion JsonProperties

        #region Mapping

        /// <summary>
        /// Create a JSON object from model object
        /// </summary>
        /// <param name="modelObject">The model object</param>
        /// <returns>True if ok, false on error</returns>
        public override bool MapFromModel(object modelObject)
        {
            // The base part is mapped first; if it fails, none of the tag fields are written.
            if (!base.MapFromModel(modelObject))
            {
                return false;
            }

            // Any other model type leaves this object's tag fields unchanged and reports failure.
            if (modelObject is BluetoothTag bluetoothTag)
            {
                BluetoothAddress = bluetoothTag.DeviceAddress;
                SerialNumber = bluetoothTag.SerialNumber;
                Transport = (int)bluetoothTag.Transport;
                ClientId = bluetoothTag.ClientId;
                return true;
            }
            else
            {
                return false;
            }
        }

        /// <summary>
        /// Create a model object from JSON object.
        /// </summary>
        /// <param name="modelObject">The model object</param>
        /// <returns>True if ok, false on error</returns>
        public override bool MapToModel(object modelObject)
        {
            if (!base.MapToModel(modelObject))
            {
                return false;
            }

            if (modelObject is BluetoothTag bluetoothTag)
            {
                bluetoothTag.DeviceAddress = BluetoothAddress;
                bluetoothTag.SerialNumber = SerialNumber;
                // The integer is cast back to LockTransportType without a range check, so a number
                // with no matching member still ends up on the model as that raw value.
                bluetoothTag.Transport = (LockTransportType)Transport;
                bluetoothTag.ClientId = ClientId;
                return true;
            }
            else
            {
                return false;
            }
        }

        #endregion Mapping
    }
}
