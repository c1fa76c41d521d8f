/*
 * Finished timesheet headers, split into two lists. In JSON they appear under the keys Signed and
 * Cosigned, not the property names, and both lists start empty.
 */
using System.Collections.Generic;
using DalviDex.AssistedLiving.PersonalAssistance.Server.Objects;
using Newtonsoft.Json;

namespace DalviDex.AssistedLiving.PersonalAssistance.Server.Response
{
    public class JsonTimesheetsDoneResponse
    {
        [JsonProperty("Signed")]
        public List<JsonBaseTimesheet> SignedTimesheets { get; set; } = new List<JsonBaseTimesheet>();

        [JsonProperty("Cosigned")]
        public List<JsonBaseTimesheet> CosignedTimesheets { get; set; } = new List<JsonBaseTimesheet>();
    }
}
