/*
 * JSON response body that carries location records under a "Locations" key.
 */
using System.Collections.Generic;
using Newtonsoft.Json;
using DalviDex.AssistedLiving.DigitalKey.Server.Model;

namespace DalviDex.AssistedLiving.DigitalKey.Server.Response
{
    public class JsonLocationsResponse
    {
        [JsonProperty("Locations")]
        public List<JsonLocation> Locations { get; set; } = new List<JsonLocation>();
    }
}
