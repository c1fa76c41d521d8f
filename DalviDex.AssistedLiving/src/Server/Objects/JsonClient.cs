/*
 * Carries a client between the Client model and JSON. MapFromModel copies a Client's fields into
 * this object before it is written, and MapToModel writes deserialized values back onto a Client.
 * Each mapper runs the base JsonIdentifiableObject mapping first, and returns false if that fails
 * or if the argument is not a Client. The four child lists are serialized with the client, but
 * neither mapper assigns them.
 */
using System.Collections.Generic;
using Newtonsoft.Json;
using System;
using DalviDex.AssistedLiving;
using DalviDex.AssistedLiving.Model;

namespace DalviDex.AssistedLiving.Server.Objects
{
    public class JsonClient : JsonIdentifiableObject
	{
        #region Internal

        /// <summary>
        /// This property is internal, but Newtonsoft still writes and reads it because it carries
        /// JsonProperty. It holds the model's string ClientNumber as a number, with 0 standing for
        /// none.
        /// </summary>
        [JsonProperty("ClientNumber")]
        internal int ClientNumber { get; set; }

        #endregion
        #region Properties

        [JsonProperty("FirstName")]
        public string FirstName { get; set; } = string.Empty;
        [JsonProperty("LastName")]
        public string LastName { get; set; } = string.Empty;
        [JsonProperty("NationalIdNumber")]
        internal string NationalIdNumber { get; set; } = string.Empty;
        [JsonProperty("ExternalId")]
        public string ExternalId { get; set; } = string.Empty;
        [JsonProperty("SyncId")]
        public string SyncId { get; set; } = string.Empty;
        [JsonProperty("QRCode")]
        public string QRCode { get; set; } = string.Empty;
        [JsonProperty("ConfidentialityFlagged")]
        public bool IsConfidentialityFlagged { get; set; } = true;
        [JsonProperty("Addresses")]
        public List<JsonClientAddress> Addresses { get; set; } = new List<JsonClientAddress>();
        [JsonProperty("PhoneNumbers")]
        public List<JsonClientPhoneNumber> PhoneNumbers { get; set; } = new List<JsonClientPhoneNumber>();
        [JsonProperty("Comments")]
        public List<JsonClientComment> Comments { get; set; } = new List<JsonClientComment>();
        [JsonProperty("Associations")]
        public List<JsonClientAssociation> Associations { get; set; } = new List<JsonClientAssociation>();

        #endregion

        public override bool MapFromModel(object modelObject)
        {
            if (base.MapFromModel(modelObject) == false)
                return false;

            // Client of this Client
            if (modelObject is Client client)
            {
                FirstName = client.Firstname;
                LastName = client.Lastname;
                NationalIdNumber = client.NationalIdNumber;
                ExternalId = client.ExternalId;
                SyncId = client.SyncId;
                QRCode = client.QRCode;
                IsConfidentialityFlagged = client.IsConfidentialityFlagged;
                // Null or empty becomes 0. Otherwise Convert.ToInt32 parses the text, and it
                // throws FormatException on non-numeric text or OverflowException on out-of-range
                // text. For example, "0042" gives 42, which MapToModel writes back as "42".
                ClientNumber = string.IsNullOrEmpty(client.ClientNumber) ? 0 : Convert.ToInt32(client.ClientNumber);

                return true;
            }
            return false;
        }

        public override bool MapToModel(object modelObject)
        {
            if (base.MapToModel(modelObject) == false)
                return false;

            // Client of this Client
            if (modelObject is Client client)
            {
                client.Firstname = FirstName;
                client.Lastname = LastName;
                client.NationalIdNumber = NationalIdNumber;
                client.ExternalId = ExternalId;
                client.SyncId = SyncId;
                client.QRCode = QRCode;
                // The inverse of MapFromModel: 0 becomes an empty string, so a client with no
                // number does not gain "0".
                client.ClientNumber = ClientNumber == 0 ? string.Empty : ClientNumber.ToString();
                // Fullname is built here and not carried in JSON. FirstName "X" and LastName "Y"
                // give "X Y".
                client.Fullname = FirstName + " " + LastName;
                client.IsConfidentialityFlagged = IsConfidentialityFlagged;

                return true;
            }
            return false;
        }
    }
}
