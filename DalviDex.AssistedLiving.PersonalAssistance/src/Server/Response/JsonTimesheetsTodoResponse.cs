/*
 * Groups timesheet headers into four lists: Rejected, Unsigned, Pending and Awaiting. In JSON each
 * list is keyed by that short name, not the property name. Each list starts empty, so a key absent
 * from the JSON leaves an empty list, not null.
 */
using System.Collections.Generic;
using DalviDex.AssistedLiving.PersonalAssistance.Server.Objects;
using Newtonsoft.Json;

namespace DalviDex.AssistedLiving.PersonalAssistance.Server.Response
{
    public class JsonTimesheetsTodoResponse
    {
        [JsonProperty("Rejected")]
        public List<JsonBaseTimesheet> RejectedTimesheets { get; set; } = new List<JsonBaseTimesheet>();

        [JsonProperty("Unsigned")]
        public List<JsonBaseTimesheet> UnsignedTimesheets { get; set; } = new List<JsonBaseTimesheet>();

        [JsonProperty("Pending")]
        public List<JsonBaseTimesheet> PendingTimesheets { get; set; } = new List<JsonBaseTimesheet>();

        [JsonProperty("Awaiting")]
        public List<JsonBaseTimesheet> AwaitingTimesheets { get; set; } = new List<JsonBaseTimesheet>();

    }
}
