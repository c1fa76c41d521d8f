/*
 * Carries a lock key between JSON and the LockKey model: the lock it belongs to, and the time its
 * accesses were created and expire. Both directions run the JsonIdentifiableObject base mapping
 * first and fail on a base failure or on a non-LockKey object. The two times travel as ISO 8601
 * UTC strings and are produced and parsed through DateTimeHandler.
 */
using Newtonsoft.Json;
using SharedCore.Helpers;
using System.Collections.Generic;
using DalviDex.AssistedLiving.DigitalKey.Model;
using DalviDex.AssistedLiving.Server.Objects;

namespace DalviDex.AssistedLiving.DigitalKey.Server.Model
{
    [JsonObject(MemberSerialization.OptIn)]
    internal class JsonLockKey : JsonIdentifiableObject
    {
        #region JsonProperties

        [JsonProperty("LockId")]
        internal string LockId { get; set; } = string.Empty;

        /// <summary>
        /// Times are held as strings in this class, not as DateTime, so their format is decided by
        /// DateTimeHandler during mapping.
        /// </summary>
        [JsonProperty("AccessesCreatedAt")]
        internal string AccessesCreatedAt { get; set; } = string.Empty;

        [JsonProperty("AccessesExpiresAt")]
        internal string AccessesExpiresAt { get; set; } = string.Empty;

        /// <summary>
        /// Neither mapping method reads or writes this list; it is filled only when the JSON is
        /// read.
        /// </summary>
        [JsonProperty("Accesses")]
        internal List<JsonAccessItem> Accesses { get; set; } = new List<JsonAccessItem>();

        #endregion JsonProperties

        #region Mapping

        public override bool MapFromModel(object modelObject)
        {
            if (!base.MapFromModel(modelObject))
            {
                return false;
            }

            if (modelObject is LockKey lockKey)
            {
                LockId = lockKey.LockId;
                // Both times are turned into ISO 8601 UTC text with the same helper.
                AccessesCreatedAt = DateTimeHandler.GetISO8601UTCString(lockKey.AccessesCreatedAt);
                AccessesExpiresAt = DateTimeHandler.GetISO8601UTCString(lockKey.AccessesExpiresAt);
                return true;
            }
            else
            {
                return false;
            }
        }

        public override bool MapToModel(object modelObject)
        {
            if (!base.MapToModel(modelObject))
            {
                return false;
            }

            if (modelObject is LockKey lockKey)
            {
                lockKey.LockId = LockId;
                // The two times are read back through different DateTimeHandler methods: the
                // general string parser for the creation time and the ISO 8601 UTC parser for the
                // expiry time.
                lockKey.AccessesCreatedAt = DateTimeHandler.GetDateTimeFromString(AccessesCreatedAt);
                lockKey.AccessesExpiresAt = DateTimeHandler.GetUTCDateTimeFromISO8601UTCString(AccessesExpiresAt);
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
