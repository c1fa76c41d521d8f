/*
 * Internal reply holding a timesheet's assistance time items. JsonProperty lets Newtonsoft.Json
 * read and write the internal list.
 */
using System.Collections.Generic;
using DalviDex.AssistedLiving.PersonalAssistance.Server.Objects;
using SharedCore.Server.Json;
using Newtonsoft.Json;

namespace DalviDex.AssistedLiving.PersonalAssistance.Server.Response
{
    class JsonTimesheetsItemsResponse 
    {
        [JsonProperty("AssistanceTimesheetItems")]
        internal List<JsonAssistanceTime> AssistanceTimesheetItems { get; set; } = new List<JsonAssistanceTime>();
    }
}
