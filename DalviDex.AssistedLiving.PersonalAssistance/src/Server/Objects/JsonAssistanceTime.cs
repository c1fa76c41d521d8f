/*
 * JSON form of one assistance time entry (day, from, to and type), copied to and from the
 * AssistanceTime model. Both mapping methods first call the JsonBaseObject mapping and return
 * false if it fails. They then copy fields only when the object is an AssistanceTime, and return
 * false for any other type.
 */
using Newtonsoft.Json;
using System;
using SharedCore.Server.Json.Objects;
using DalviDex.AssistedLiving.PersonalAssistance.Model;

namespace DalviDex.AssistedLiving.PersonalAssistance.Server.Objects
{
    public class JsonAssistanceTime : JsonBaseObject
    {
        [JsonProperty("Day")]
        public int Day { get; set; }

        [JsonProperty("From")]
        public TimeSpan From { get; set; }

        [JsonProperty("To")]
        public TimeSpan To { get; set; }

        [JsonProperty("Type")]
        public AssistanceTimeType Type { get; set; }

        public override bool MapFromModel(object modelObject)
        {
            if (!base.MapFromModel(modelObject))
                return false;

            switch (modelObject)
            {
                case AssistanceTime assistanceTime:

                    Day = assistanceTime.Day;
                    From = assistanceTime.From;
                    To = assistanceTime.To;
                    Type = assistanceTime.Type;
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
                case AssistanceTime assistanceTime:

                    // Every mapping to the model gives the AssistanceTime a new random Guid string
                    // as ObjectId, replacing its previous id. Mapping the same JSON twice
                    // therefore yields two different ids.
                    assistanceTime.ObjectId = Guid.NewGuid().ToString();
                    assistanceTime.Day = Day;
                    assistanceTime.From = From;
                    assistanceTime.To = To;
                    assistanceTime.Type = Type;
                    return true;
            }
            return false;
        }
    }
}
