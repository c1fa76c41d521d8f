/*
 * Maps an AdministrationMessage to and from the server's JSON shape, and JsonProperty renames
 * fields on the wire, for example Message to Text and ValidTo to VisibleTo. Both mapping methods
 * run the base mapping first and return false if it fails or the object is not an
 * AdministrationMessage. They copy only the text and the three timestamps. Signature, Receivers
 * and ReadBy are left to serialization and to their own classes; the signature class maps the same
 * AdministrationMessage itself.
 */
using Newtonsoft.Json;
using SharedCore.Server.Json.Objects;
using System;
using System.Collections.Generic;
using DalviDex.AssistedLiving.Communication.Model;
using DalviDex.AssistedLiving.Server.Objects;

namespace DalviDex.AssistedLiving.Communication.Server.Objects
{
    internal class JsonAdministrationMessage : JsonIdentifiableObject
    {
        #region Exposed Methods
        public override bool MapFromModel(object modelObject)
        {
            if (!base.MapFromModel(modelObject)) { return false; }
            if (modelObject is AdministrationMessage message)
            {
                this.Message = message.Message;
                this.WrittenAt = message.WrittenAt;
                // ValidTo is sent one tick later than the model value. For example, a model value
                // of 23:59:59.9999999 goes out as midnight of the next day, and MapToModel
                // subtracts the tick again.
                this.ValidTo = message.ValidTo.AddTicks(1);
                this.LastChangedAt = message.LastChangedAt;
                return true;
            }
            return false;
        }

        public override bool MapToModel(object modelObject)
        {
            if (!base.MapToModel(modelObject)) { return false; }
            if (modelObject is AdministrationMessage message)
            {
                message.Message = this.Message;
                message.WrittenAt = this.WrittenAt;
                // Reverses the one-tick shift from MapFromModel; DateTime.MinValue is kept as is,
                // since subtracting a tick from it would throw ArgumentOutOfRangeException.
                message.ValidTo = this.ValidTo == DateTime.MinValue ? DateTime.MinValue : this.ValidTo.AddTicks(-1);
                message.LastChangedAt = this.LastChangedAt;
                return true;
            }
            return false;
        }

        #endregion

        #region Properties
        [JsonProperty("Text")]
        public string Message { get; set; } = String.Empty;

        /// <summary>
        /// The signature is a separate JSON object, but it maps onto the same AdministrationMessage
        /// as this class.
        /// </summary>
        [JsonProperty("Signature")]
        public JsonAdministrationMessageSignature Signature { get; set; } = new JsonAdministrationMessageSignature();

        [JsonProperty("WrittenAt")]
        public DateTime WrittenAt { get; set; }

        [JsonProperty("VisibleTo")]
        public DateTime ValidTo { get; set; }

        [JsonProperty("LastChangedAt")]
        public DateTime LastChangedAt { get; set; }

        /// <summary>
        /// Receivers and ReadBy start as empty lists, so when the JSON omits either array the list
        /// stays empty instead of becoming null.
        /// </summary>
        [JsonProperty("SentTo")]
        public List<JsonAdministrationMessageReceiver> Receivers { get; set; } = new List<JsonAdministrationMessageReceiver>();

        [JsonProperty("ReadBy")]
        public List<JsonAdministrationMessageReadBy> ReadBy { get; set; } = new List<JsonAdministrationMessageReadBy>();

        #endregion
    }
}
