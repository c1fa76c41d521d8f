using System.Collections.Generic;
using Newtonsoft.Json;
using DalviDex.AssistedLiving.DigitalKey.Server.Model;

namespace DalviDex.AssistedLiving.DigitalKey.Server.Response
{
    internal class JsonBluetoothTagsResponse
    {
        /// <summary>
        /// Stays an empty list when the reply omits BluetoothTags; an explicit null replaces it.
        /// </summary>
        [JsonProperty("BluetoothTags")]
        public List<JsonBluetoothTag> BluetoothTags { get; set; } = new List<JsonBluetoothTag>();
    }
}
