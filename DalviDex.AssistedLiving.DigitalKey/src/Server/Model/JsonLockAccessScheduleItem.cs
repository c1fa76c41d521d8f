/*
 * Carries one daily time window, with a start and an end time, between JSON and the
 * LockAccessScheduleItem model. Both directions map the JsonBaseObject base part first and return
 * false if that fails or if the object is not a LockAccessScheduleItem. The two times are copied
 * as they are, and no check is made that the start comes before the end.
 */
using System;
using System.Linq;
using Newtonsoft.Json;
using SharedCore.Helpers;
using SharedCore.Server.Json.Objects;
using DalviDex.AssistedLiving.DigitalKey.Model;

namespace DalviDex.AssistedLiving.DigitalKey.Server.Model
{
    [JsonObject(MemberSerialization.OptIn)]
    public class JsonLockAccessScheduleItem : JsonBaseObject
    {
        #region JsonProperties

        /// <summary>
        /// Newtonsoft writes TimeSpan by default in its "c" text form, so 8 hours 30 minutes
        /// appears as "08:30:00".
        /// </summary>
        [JsonProperty("StartTime")]
        public TimeSpan StartTime { get; set; }

        [JsonProperty("EndTime")]
        public TimeSpan EndTime { get; set; }

        #endregion JsonProperties

        #region Mapping

        /// <summary>
        /// Mapping from model to JSON
        /// </summary>
        /// <param name="modelObject">Model object</param>
        /// <returns>True on success</returns>
        public override bool MapFromModel(object modelObject)
        {
            if (!base.MapFromModel(modelObject))
            {
                return false;
            }

            // Both times are copied unchanged, so a window whose end is earlier than its start
            // passes through as is.
            if (modelObject is LockAccessScheduleItem accessSchedule)
            {
                StartTime = accessSchedule.StartTime;
                EndTime = accessSchedule.EndTime;
                return true;
            }
            else
            {
                return false;
            }
        }

        /// <summary>
        /// Mapping from JSON to model
        /// </summary>
        /// <param name="modelObject">Model object</param>
        /// <returns>True on success</returns>
        public override bool MapToModel(object modelObject)
        {
            if (!base.MapToModel(modelObject))
            {
                return false;
            }

            if (modelObject is LockAccessScheduleItem accessSchedule)
            {
                accessSchedule.StartTime = StartTime;
                accessSchedule.EndTime = EndTime;
                return true;
            }
            else
            {
                return false;
            }
        }

        #endregion Mapping
    }
}
