/*
 * Request body that wraps a list of JsonLog entries under the key Logs, empty when none are given.
 */
using Newtonsoft.Json;
using System.Collections.Generic;
using DalviDex.AssistedLiving.Server.Objects;

namespace DalviDex.AssistedLiving.Server.Request
{
    internal class JsonClientInformaionViewedReport
    {
        [JsonProperty("Logs")]
        public List<JsonLog> Logs { get; set; } = new List<JsonLog>();
    }
}
