/*
 * Target for a server reply listing online devices under Devices. Unlike the message wrapper, it
 * has no base class and no mapping methods.
 */
using Newtonsoft.Json;
using System.Collections.Generic;
using DalviDex.AssistedLiving.Communication.Server.Objects;
using DalviDex.AssistedLiving.Server.Objects;

namespace DalviDex.AssistedLiving.Communication.Server.Response
{
    public class JsonOnlineDevicesResponse
    {
        #region Exposed Methods
        #endregion

        #region Properties
        [JsonProperty("Devices")]
        public List<JsonOnlineDevice> OnlineDevices { get; set; } = new List<JsonOnlineDevice>();
        #endregion
    }
}
