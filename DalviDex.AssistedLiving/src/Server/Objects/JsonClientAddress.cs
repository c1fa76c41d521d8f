/*
 * Maps one client address between the ClientAddress model and JSON. Both mappers run the base
 * JsonBaseObject mapping first, and return false if it fails or if the argument is not a
 * ClientAddress. Every property is internal. Those marked JsonProperty are still serialized by
 * Newtonsoft, while ClientId is neither serialized nor mapped here.
 */
using SharedCore.Server.Json.Objects;
using Newtonsoft.Json;
using DalviDex.AssistedLiving.Model;

namespace DalviDex.AssistedLiving.Server.Objects
{
    public class JsonClientAddress : JsonBaseObject
    {
        #region Internal

        /// <summary>
        /// This internal property has no JsonProperty, so Newtonsoft skips it. Neither mapper sets
        /// it, so it holds only what in-process callers assign.
        /// </summary>
        internal string ClientId { get; set; } = string.Empty;

        [JsonProperty("IsSecret")]
        internal bool IsSecret { get; set; }

        /// <summary>
        /// The ClientAddressType enum sent as its underlying integer.
        /// </summary>
        [JsonProperty("AddressType")]
        internal int AddressType { get; set; }

        #endregion
        #region Properties

        [JsonProperty("MainAddress")]
        internal string MainAddress { get; set; } = string.Empty;
        [JsonProperty("CareOf")]
        internal string CareOf { get; set; } = string.Empty;
        [JsonProperty("ZipCode")]
        internal string ZipCode { get; set; } = string.Empty;
        [JsonProperty("City")]
        internal string City { get; set; } = string.Empty;
        [JsonProperty("DoorCode")]
        internal string DoorCode { get; set; } = string.Empty;

        #endregion
        #region Override - SharedCore.Server.Json.JsonBaseObject

        public override bool MapFromModel(object modelObject)
        {
            // Base
            if (base.MapFromModel(modelObject) == false)
                return false;

            // ClientAddress of this Client
            if (modelObject is ClientAddress address)
            {
                MainAddress = address.MainAddress;
                CareOf = address.CareOf;
                ZipCode = address.ZipCode;
                City = address.City;
                DoorCode = address.DoorCode;
                IsSecret = address.IsSecret;
                // The cast sends the enum's numeric value, so renumbering ClientAddressType
                // members changes what is sent.
                AddressType = (int) address.AddressType;

                return true;
            }
            return false;
        }
        public override bool MapToModel(object modelObject)
        {
            // Base
            if (base.MapToModel(modelObject) == false)
                return false;

            // ClientAddress of this Client
            if (modelObject is ClientAddress address)
            {
                address.MainAddress = MainAddress;
                address.CareOf = CareOf;
                address.ZipCode = ZipCode;
                address.City = City;
                address.DoorCode = DoorCode;
                address.IsSecret = IsSecret;
                // The cast back does not check that the integer is a defined ClientAddressType
                // member, so an unknown number reaches the model as an unnamed enum value.
                address.AddressType = (ClientAddressType)AddressType;

                return true;
            }
            return false;
        }

        #endregion
	}
}
