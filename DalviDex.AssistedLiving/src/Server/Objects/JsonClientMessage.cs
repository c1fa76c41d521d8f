/*
 * Carries a message written about a client between the ClientMessage model and JSON. Both mappers
 * run the base mapping first. They then copy the ids and text, and convert the WrittenAt timestamp
 * to and from a string through DateTimeHandler. ReadBy is serialized with the message, but neither
 * mapper fills it.
 */
using Newtonsoft.Json;
using SharedCore.Helpers;
using SharedCore.Server.Json.Objects;
using System.Collections.Generic;
using DalviDex.AssistedLiving.Model;

namespace DalviDex.AssistedLiving.Server.Objects
{
    public class JsonClientMessage : JsonBaseObject
    {
        #region Properties

        /// <summary>
        /// Holds the model's ObjectId under a different JSON name.
        /// </summary>
        [JsonProperty("InternalId")]
        public string InternalId { get; set; } = string.Empty;
        [JsonProperty("ClientId")]
        public string ClientId { get; set; } = string.Empty;
        [JsonProperty("ResourceId")]
        public string ResourceId { get; set; } = string.Empty;
        [JsonProperty("Text")]
        public string Text { get; set; } = string.Empty;
        [JsonProperty("WrittenAt")]
        public string WrittenAt { get; set; } = string.Empty;
        [JsonProperty("ReadBy")]
        public List<JsonClientMessageReadBy> ReadBy { get; set; } = new List<JsonClientMessageReadBy>();

        #endregion

        #region Override - SharedCore.Server.Json.JsonBaseObject

        public override bool MapFromModel(object modelObject)
        {
            // Base
            if (base.MapFromModel(modelObject) == false)
                return false;

            // ClientMessage of this Client
            if (modelObject is ClientMessage clientMessage)
            {
                InternalId = clientMessage.ObjectId;
                ClientId = clientMessage.ClientId;
                // The model calls the author WrittenByResourceId and the text Message, while the
                // JSON keys are ResourceId and Text.
                ResourceId = clientMessage.WrittenByResourceId;
                Text = clientMessage.Message;
                // The timestamp travels as text. MapToModel parses it back with the matching
                // DateTimeHandler helper, so both sides must use the same format.
                WrittenAt = DateTimeHandler.GetISO8601UTCString(clientMessage.WrittenAt);

                return true;
            }
            return false;
        }
        public override bool MapToModel(object modelObject)
        {
            // Base
            if (base.MapToModel(modelObject) == false)
                return false;

            // ClientMessage of this Client
            if (modelObject is ClientMessage clientMessage)
            {
                clientMessage.ObjectId = InternalId;
                clientMessage.ClientId = ClientId;
                clientMessage.WrittenByResourceId = ResourceId;
                clientMessage.Message = Text;
                clientMessage.WrittenAt = DateTimeHandler.GetUTCDateTimeFromISO8601UTCString(WrittenAt);

                return true;
            }
            return false;
        }

        #endregion
    }
}
