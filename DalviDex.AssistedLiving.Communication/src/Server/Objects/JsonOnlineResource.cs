/*
 * Reads one online-resource entry from JSON and maps it onto a ResourceOnlineStatusMappings model.
 * App becomes AppType, ResourceId is copied and DeviceId becomes OnlineDeviceId. There is no
 * mapping back to JSON, and the method returns false if the base mapping fails or the object is of
 * another type.
 */
using Newtonsoft.Json;
using SharedCore.Model;
using SharedCore.Server.Json.Objects;
using DalviDex.AssistedLiving.Communication.Model;

namespace DalviDex.AssistedLiving.Communication.Server.Objects
{
    public class JsonOnlineResource : JsonBaseObject
    {
        #region Exposed Methods
        public override bool MapToModel(object modelObject)
        {
            if (!base.MapToModel(modelObject)) { return false; }
            if (modelObject is ResourceOnlineStatusMappings resource)
            {
                resource.AppType = this.App;
                resource.ResourceId = this.ResourceId;
                resource.OnlineDeviceId = this.DeviceId;
                return true;
            }
            return false;
        }
        #endregion

        #region Properties
        [JsonProperty("App")]
        public AppType App { get; internal set; }

        [JsonProperty("DeviceId")]
        public string DeviceId { get; internal set; } = string.Empty;

        [JsonProperty("ResourceId")]
        public string ResourceId { get; internal set; } = string.Empty;
        #endregion
    }
}
