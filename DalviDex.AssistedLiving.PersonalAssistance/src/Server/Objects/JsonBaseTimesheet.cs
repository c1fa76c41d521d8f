using System;
using Newtonsoft.Json;
using SharedCore.Server.Json.Objects;
using DalviDex.AssistedLiving.PersonalAssistance.Model;

namespace DalviDex.AssistedLiving.PersonalAssistance.Server.Objects
{
    public class JsonBaseTimesheet : JsonBaseObject
    {
        [JsonProperty("InternalId")]
        public string InternalId { get; set; } = string.Empty;

        [JsonProperty("ClientId")]
        public int ClientId { get; set; }

        [JsonProperty("Year")]
        public int Year { get; set; }

        [JsonProperty("Month")]
        public int Month { get; set; }

        [JsonProperty("UnapprovedClientActivities")]
        public bool UnapprovedClientActivities { get; set; }

        public override bool MapFromModel(object modelObject)
        {
            if (!base.MapFromModel(modelObject))
                return false;

            switch (modelObject)
            {
                case Timesheet timesheet:

                    InternalId = timesheet.ObjectId;
                    // The model keeps ClientId as a string, while the JSON uses an int.
                    // Convert.ToInt32 turns "42" into 42 and a null string into 0. It throws
                    // FormatException for non-numeric text and OverflowException for values
                    // outside the int range.
                    ClientId = Convert.ToInt32(timesheet.ClientId);
                    Year = timesheet.Year;
                    Month = timesheet.Month;
                    UnapprovedClientActivities = timesheet.UnapprovedClientActivities;

                    return true;
            }
            return false;
        }

        public override bool MapToModel(object modelObject)
        {
            if (!base.MapToModel(modelObject))
                return false;

            switch (modelObject)
            {
                case Timesheet timesheet:

                    timesheet.ObjectId = InternalId;
                    // The reverse conversion writes the int back as decimal text, so 0 becomes
                    // "0", not null.
                    timesheet.ClientId = ClientId.ToString();
                    timesheet.Year = Year;
                    timesheet.Month = Month;
                    timesheet.UnapprovedClientActivities = UnapprovedClientActivities;

                    return true;
            }
            return false;
        }
    }
}
