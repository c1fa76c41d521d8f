/*
 * Maps a LockBlacklist to and from its JSON form, copying Version, Content and LockId only after
 * JsonIdentifiableObject's own mapping succeeds. Either direction returns false without copying
 * these three fields when the base mapping fails or the object is not a LockBlacklist.
 */
using System;
using Newtonsoft.Json;
using DalviDex.AssistedLiving.DigitalKey.Model;
using DalviDex.AssistedLiving.Server.Objects;

namespace DalviDex.AssistedLiving.DigitalKey.Server.Model
{
    internal class JsonBlacklistItem : JsonIdentifiableObject
    {
        [JsonProperty("Version")]
        internal Int32 Version { get; set; }

        [JsonProperty("Content")]
        internal String Content { get; set; } = String.Empty;

        [JsonProperty("LockId")]
        internal String LockId { get; set; } = String.Empty;

        public override Boolean MapFromModel(Object modelObject)
        {
            if (!base.MapFromModel(modelObject))
            {
                return false;
            }

            if (modelObject is LockBlacklist item)
            {
                Version = item.Version;
                Content = item.Content;
                LockId = item.LockId;
                return true;
            }

            return false;
        }

        /// <summary>
        /// The base mapping runs first, so its fields reach the model before the blacklist fields
        /// do, and a false from it stops the method here.
        /// </summary>
        public override Boolean MapToModel(Object modelObject)
        {
            if (!base.MapToModel(modelObject))
            {
                return false;
            }

            if (modelObject is LockBlacklist item)
            {
                item.Version = Version;
                item.Content = Content;
                item.LockId = LockId;
                return true;
            }

            return false;
        }
    }
}
