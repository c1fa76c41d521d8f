/*
 * Reads an online device from JSON into an OnlineDevice model. Mapping runs only toward the model:
 * after the base mapping succeeds, it copies Name and the PhoneNumber value.
 */
using Newtonsoft.Json;
using DalviDex.AssistedLiving.Communication.Model;
using DalviDex.AssistedLiving.Server.Objects;

namespace DalviDex.AssistedLiving.Communication.Server.Objects
{
    public class JsonOnlineDevice : JsonIdentifiableObject
    {
        #region Exposed Methods
        public override bool MapToModel(object modelObject)
        {
            if (!base.MapToModel(modelObject)) { return false; }
            if (modelObject is OnlineDevice device)
            {
                device.Phonenumber = this.Phonenumber;
                device.Name = this.Name;
                return true;
            }
            return false;
        }
        #endregion

        #region Properties

        [JsonProperty("Name")]
        public string Name { get; internal set; } = string.Empty;

        [JsonProperty("PhoneNumber")]
        public string Phonenumber { get; internal set; } = string.Empty;
        #endregion
    }
}
