using System.Collections.Generic;
using Newtonsoft.Json;
using DalviDex.AssistedLiving.DigitalKey.Server.Model;

namespace DalviDex.AssistedLiving.DigitalKey.Server.Response
{
    public class JsonMedicineCabinetsResponse
    {
        /// <summary>
        /// Stays an empty list when the reply omits MedicineCabinets; an explicit null replaces it.
        /// </summary>
        [JsonProperty("MedicineCabinets")]
        public List<JsonMedicineCabinet> MedicineCabinets { get; set; } = new List<JsonMedicineCabinet>();
    }
}
