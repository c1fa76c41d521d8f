/*
 * Maps one client phone number between the ClientPhoneNumber model and JSON, after the base
 * mapping succeeds. It carries the number, its secrecy flag, and its type as an integer.
 */
using Newtonsoft.Json;
using SharedCore.Server.Json.Objects;
using DalviDex.AssistedLiving.Model;

namespace DalviDex.AssistedLiving.Server.Objects
{
    public class JsonClientPhoneNumber : JsonBaseObject
    {
        #region Internal

        /// <summary>
        /// Internal and not marked JsonProperty, so Newtonsoft neither writes nor reads it, and the
        /// mappers leave it untouched.
        /// </summary>
        internal string ClientId { get; set; } = string.Empty;
        [JsonProperty("Number")]
        internal string Number { get; set; } = string.Empty;
        [JsonProperty("IsSecret")]
        internal bool IsSecret { get; set; }
        [JsonProperty("PhoneNumberType")]
        internal int PhoneNumberType { get; set; }

        #endregion
        #region Override - SharedCore.Server.Json.JsonBaseObject

        public override bool MapFromModel(object modelObject)
        {
            // Base
            if (base.MapFromModel(modelObject) == false)
                return false;

            // ClientPhoneNumber of this Client
            if (modelObject is ClientPhoneNumber phoneNumber)
            {
                Number = phoneNumber.Number;
                IsSecret = phoneNumber.IsSecret;
                // Sends the ClientPhoneNumberType enum's numeric value, so the wire format depends
                // on how the enum's members are numbered.
                PhoneNumberType = (int) phoneNumber.PhoneNumberType;

                return true;
            }
            return false;
        }

        public override bool MapToModel(object modelObject)
        {
            // Base
            if (base.MapToModel(modelObject) == false)
                return false;

            // ClientPhoneNumber of this Client
            if (modelObject is ClientPhoneNumber phoneNumber)
            {
                phoneNumber.Number = Number;
                phoneNumber.IsSecret = IsSecret;
                // Any integer casts to the enum without a check, so a number outside the defined
                // members reaches the model as it is.
                phoneNumber.PhoneNumberType = (ClientPhoneNumberType)PhoneNumberType;

                return true;
            }
            return false;
        }

        #endregion
	}
}
