/*
 * Reports which app version a device runs, mapping to and from an AppVersionReport. Unlike the
 * JsonBaseObject types, it implements IMappedModelObject directly, so no base mapping runs. Each
 * mapper returns false only when the argument is not an AppVersionReport. Both methods are
 * virtual, so subclasses can extend them.
 */
using Newtonsoft.Json;
using SharedCore.Helpers;
using SharedCore.Model;
using SharedCore.Model.Mapper;
using DalviDex.AssistedLiving.Model.Reports;

namespace DalviDex.AssistedLiving.Server.Request
{
    internal class JsonMobilePhonesVersionRequest : IMappedModelObject
    {
        #region Properties

        [JsonProperty("DeviceId")]
        internal string DeviceId { get; set; } = string.Empty;
        [JsonProperty("Version")]
        internal string Version { get; set; } = string.Empty;
        /// <summary>
        /// The JSON key is UpdatedAt, but it carries the report's Created timestamp as text.
        /// </summary>
        [JsonProperty("UpdatedAt")]
        internal string UpdatedAt { get; set; } = string.Empty;
        [JsonProperty("AppType")]
        public AppType AppType { get; set; }
        [JsonProperty("OperatingSystemName")]
        public string OperatingSystemName { get; set; } = string.Empty;
        [JsonProperty("OperatingSystemVersion")]
        public string OperatingSystemVersion { get; set; } = string.Empty;
        #endregion

        public virtual bool MapFromModel(object modelObject)
        {
            if (modelObject is AppVersionReport appVersion)
            {
                DeviceId = appVersion.DeviceId;
                Version = appVersion.Version;
                // Converted with DateTimeHandler's ISO 8601 helper. MapToModel parses the same
                // string back into Created, so both sides must use matching formats.
                UpdatedAt = DateTimeHandler.GetISO8601UTCString(appVersion.Created);
                OperatingSystemName = appVersion.OperatingSystemName;
                OperatingSystemVersion = appVersion.OperatingSystemVersion;
                AppType = appVersion.AppType;

                return true;
            }

            return false;
        }

        public virtual bool MapToModel(object modelObject)
        {
            if (modelObject is AppVersionReport appVersion)
            {
                appVersion.DeviceId = DeviceId;
                appVersion.Version = Version;
                appVersion.Created = DateTimeHandler.GetUTCDateTimeFromISO8601UTCString(UpdatedAt);
                appVersion.OperatingSystemName = OperatingSystemName;
                appVersion.OperatingSystemVersion = OperatingSystemVersion;
                // AppType is copied as the enum itself, unlike the integer casts used for client
                // address and phone number types.
                appVersion.AppType = AppType;

                return true;
            }

            return false;
        }
    }
}
