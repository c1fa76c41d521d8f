/*
 * Returns the result of a device registration. It maps to and from a DeviceRegistration model
 * after the JsonBaseResponse mapping succeeds.
 */
using Newtonsoft.Json;
using SharedCore.Model;

namespace DalviDex.AssistedLiving.Server.Response
{
    internal class JsonDeviceRegistrationResponse : JsonBaseResponse
    {
        #region Properties

        [JsonProperty("DeviceId")]
        public string DeviceId { get; set; } = string.Empty;
        /// <summary>
        /// The JSON key contains a hyphen, so it differs from the C# property name.
        /// </summary>
        [JsonProperty("App-Token")]
        public string AppToken { get; set; } = string.Empty;
        [JsonProperty("EnableDataEncryption")]
        public bool EnableDataEncryption { get; set; }

        #endregion

        #region IModelMapperObjectFromModel

        public override bool MapFromModel(object modelObject)
        {
            if (!base.MapFromModel(modelObject))
            {
                return false;
            }
            else if (modelObject is DeviceRegistration deviceRegistration)
            {
                AppToken = deviceRegistration.AppToken;
                DeviceId = deviceRegistration.DeviceId;
                // EnableDataEncryption on the wire corresponds to the model's EnableHMAC256 flag.
                // Renaming either side needs the pair kept in step.
                EnableDataEncryption = deviceRegistration.EnableHMAC256;

                return true;
            }

            return false;
        }

        public override bool MapToModel(object modelObject)
        {
            if (!base.MapToModel(modelObject))
            {
                return false;
            }
            else if (modelObject is DeviceRegistration deviceRegistration)
            {
                // Mirrors MapFromModel by copying the three values back onto the model. False
                // means the base mapping failed or the argument was not a DeviceRegistration.
                deviceRegistration.AppToken = AppToken;
                deviceRegistration.DeviceId = DeviceId;
                deviceRegistration.EnableHMAC256 = EnableDataEncryption;

                return true;
            }

            return false;
        }

        #endregion
    }
}
