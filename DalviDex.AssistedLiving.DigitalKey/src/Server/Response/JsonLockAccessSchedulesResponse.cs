using System.Collections.Generic;
using Newtonsoft.Json;
using DalviDex.AssistedLiving.DigitalKey.Server.Model;

namespace DalviDex.AssistedLiving.DigitalKey.Server.Response
{
    public class JsonLockAccessSchedulesResponse
    {
        /// <summary>
        /// Access schedules grouped by lock; stays an empty list when the reply omits Schedules.
        /// </summary>
        [JsonProperty("Schedules")]
        public List<JsonLockAccessSchedule> Schedules { get; set; } = new List<JsonLockAccessSchedule>();
    }
}
