/*
 * Request body for creating a timesheet, holding the period, the resource and client ids, and the
 * assistance time items. The class has no access modifier, so it is internal.
 */
using System.Collections.Generic;
using DalviDex.AssistedLiving.PersonalAssistance.Server.Objects;
using SharedCore.Server.Json;
using Newtonsoft.Json;

namespace DalviDex.AssistedLiving.PersonalAssistance.Server.Request
{
    class JsonCreateTimesheetRequest
    {
        [JsonProperty("Year")]
        public int Year { get; set; }
        
        [JsonProperty("Month")]
        public int Month { get; set; }

        /// <summary>
        /// Both ids are strings here, while JsonTimesheet uses ints for ResourceId and ClientId.
        /// </summary>
        [JsonProperty("ResourceId")]
        public string ResourceId { get; set; } = string.Empty;

        [JsonProperty("ClientId")]
        public string ClientId { get; set; } = string.Empty;

        [JsonProperty("AssistanceTimesheetItems")]
        public List<JsonAssistanceTime> AssistanceTimesheetItems { get; set; } = new List<JsonAssistanceTime>();
    }
}
