using System;
using System.Collections.Generic;
using Newtonsoft.Json;
using DalviDex.AssistedLiving.DigitalKey.Model;
using DalviDex.AssistedLiving.Server.Objects;
using SharedCore.Helpers;

namespace DalviDex.AssistedLiving.DigitalKey.Server.Model
{
    /// <summary>
    /// Converts a lock access schedule between its domain model and a JSON form, in both
    /// directions, and hands each schedule item to JsonLockAccessScheduleItem for its own mapping.
    /// </summary>
    public class JsonLockAccessSchedule : JsonIdentifiableObject
    {
        /// <summary>
        /// Holds the schedule type enum as its integer value, so the JSON carries a number rather
        /// than a name.
        /// </summary>
        [JsonProperty("ScheduleType")]
        public int ScheduleType
        {
            get; set;
        }

        [JsonProperty("OrganizationId")]
        public int? OrganizationId
        {
            get; set;
        }

        /// <summary>
        /// Starts as an empty list, so MapToModel can still loop over it when the JSON has no
        /// "Items" property.
        /// </summary>
        [JsonProperty("Items")]
        public List<JsonLockAccessScheduleItem> Items { get; set; } = new List<JsonLockAccessScheduleItem>();

        public override bool MapFromModel(object modelObject)
        {
            // If base mapping fails, no schedule field is touched.
            if (!base.MapFromModel(modelObject))
            {
                return false;
            }

            // A model that is not a LockAccessSchedule gives false, even though base mapping has
            // already run on it.
            LockAccessSchedule item = modelObject as LockAccessSchedule;

            if (item != null)
            {
                ScheduleType = (int)item.ScheduleType;
                // An empty or null id becomes null; any other text must parse as an Int32 or
                // Convert throws, so "12" gives 12.
                OrganizationId = string.IsNullOrEmpty(item.OrganizationId) ? (int?)null : Convert.ToInt32(item.OrganizationId);
                // The list is rebuilt from the model's items.
                Items = new List<JsonLockAccessScheduleItem>();
                foreach (LockAccessScheduleItem scheduleItem in item.Items)
                {
                    var jsonItem = new JsonLockAccessScheduleItem();
                    // The result of the item mapping is not checked, so each model item gets a
                    // JSON item either way.
                    jsonItem.MapFromModel(scheduleItem);
                    Items.Add(jsonItem);
                }

                return true;
            }

            return false;
        }

        public override bool MapToModel(object modelObject)
        {
            if (!base.MapToModel(modelObject))
            {
                return false;
            }

            LockAccessSchedule item = modelObject as LockAccessSchedule;

            if (item != null)
            {
                // Organization is passed to the parse as the fallback value.
                item.ScheduleType = EnumUtils.ParseEnum<LockAccessScheduleType>(ScheduleType, LockAccessScheduleType.Organization);
                // Mirrors MapFromModel: a missing id becomes an empty string, which maps back to
                // null.
                item.OrganizationId = OrganizationId.HasValue ? OrganizationId.ToString() : string.Empty;
                // The model's item collection is replaced with a new one rather than merged, so it
                // ends up holding only the JSON items.
                item.Items = new LockAccessScheduleItemCollection();
                foreach (JsonLockAccessScheduleItem jsonItem in Items)
                {
                    // ScheduleId is taken from the schedule's ObjectId after base mapping has run,
                    // and it is set before the item's own fields are mapped.
                    var scheduleItem = new LockAccessScheduleItem { ScheduleId = item.ObjectId };
                    jsonItem.MapToModel(scheduleItem);
                    item.Items.Add(scheduleItem);
                }

                return true;
            }

            return false;
        }
    }
}
