/*
 * Full timesheet JSON, adding resource id, status and assistance items to the header fields.
 */
using System.Collections.Generic;
using Newtonsoft.Json;
using DalviDex.AssistedLiving.PersonalAssistance.Model;

namespace DalviDex.AssistedLiving.PersonalAssistance.Server.Objects
{
    public class JsonTimesheet : JsonBaseTimesheet
    {
        [JsonProperty("ResourceId")]
        public int ResourceId { get; set; }

        [JsonProperty("Status")]
        public TimesheetStatus Status { get; set; }

        [JsonProperty("AssistanceTimesheetItems")]
        public List<JsonAssistanceTime> AssistanceTimesheetItems { get; set; } = new List<JsonAssistanceTime>();

        /// <summary>
        /// Runs the header mapping first, so a non-Timesheet or a base failure stops before Status
        /// and ResourceId are copied. MapFromModel is inherited unchanged, so mapping from a
        /// Timesheet fills only the header fields.
        /// </summary>
        public override bool MapToModel(object modelObject)
        {
            if (!base.MapToModel(modelObject))
                return false;

            switch (modelObject)
            {
                case Timesheet timesheet:

                    timesheet.Status = Status;
                    timesheet.ResourceId = ResourceId;
                    return true;
            }
            return false;
        }
    }
}
