/*
 * Request body for editing a timesheet. It carries only the assistance time items, which start as
 * an empty list.
 */
using System.Collections.Generic;
using DalviDex.AssistedLiving.PersonalAssistance.Server.Objects;
using SharedCore.Server.Json;
using Newtonsoft.Json;

namespace DalviDex.AssistedLiving.PersonalAssistance.Server.Request
{
    class JsonEditTimesheetRequest
    {
        [JsonProperty("AssistanceTimesheetItems")]
        public List<JsonAssistanceTime> AssistanceTimesheetItems { get; set; } = new List<JsonAssistanceTime>();
    }
}
