/*
 * Converts an NFC tag between its JSON form and the NfcTag model in both directions. It runs the
 * base identifiable-object mapping first and returns false if that fails or the object is not an
 * NfcTag.
 */
using Newtonsoft.Json;
using System;
using SharedCore.Server.Json.Objects;
using DalviDex.AssistedLiving.Server.Objects;

namespace DalviDex.AssistedLiving.TimeAndAttendance.Server.Model
{
    public class JsonNfcTag : JsonIdentifiableObject
    {
        [JsonProperty("Identifier")]
        public string Identifier { get; set; } = string.Empty;
        [JsonProperty("ClientId")]
        public string ClientId { get; set; } = string.Empty;


        public override bool MapFromModel(object modelObject)
        {
            if (!base.MapFromModel(modelObject)) return false;

            if (modelObject is TimeAndAttendance.Model.NfcTag nfcTag)
            {
                Identifier = nfcTag.DeviceAddress;
                ClientId = nfcTag.ClientId;
                return true;
            }

            return false;
        }

        public override bool MapToModel(object modelObject)
        {
            if (!base.MapToModel(modelObject)) return false;

            if (modelObject is TimeAndAttendance.Model.NfcTag nfcTag)
            {
                // Uppercased with the current culture, so "04a1ff" is stored as "04A1FF", and the
                // same value also becomes the serial number.
                nfcTag.DeviceAddress = Identifier.ToUpper();
                nfcTag.SerialNumber = Identifier.ToUpper();
                nfcTag.Description = String.Empty;
                // A null or empty ClientId marks the tag as disconnected, so "" gives Disconnected
                // true.
                nfcTag.Disconnected = String.IsNullOrEmpty(this.ClientId);
                nfcTag.ClientId = this.ClientId;
                return true;
            }

            return false;
        }
    }
}
