/*
 * Target for a server reply listing online resources; if the array is omitted, the list stays
 * empty instead of null.
 */
using Newtonsoft.Json;
using System.Collections.Generic;
using DalviDex.AssistedLiving.Communication.Server.Objects;

namespace DalviDex.AssistedLiving.Communication.Server.Response
{
    public class JsonOnlineResourcesResponse
    {
        #region Exposed Methods
        #endregion

        #region Properties
        [JsonProperty("OnlineResources")]
        public List<JsonOnlineResource> OnlineResources { get; set; } = new List<JsonOnlineResource>();
        #endregion
    }
}
