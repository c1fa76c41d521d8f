/*
 * Defines the core settings as static instances, each pairing a storage key, a short name, a
 * default value and that value's type. RegisterCoreSettingTypes hands every instance found by the
 * inherited GetAll helper to ISettingsManager.RegisterCoreSetting, and code such as
 * SettingsHelpers then reads values by passing these instances to GetCoreSetting<T>.
 */
using System;
using System.Threading.Tasks;
using SharedCore.Settings;
using SharedCore.Settings.Model;
using static SharedCore.Settings.Model.CoreSettingType;

namespace DalviDex.AssistedLiving.Settings
{     
    /// <summary>
    /// The static readonly fields below are the setting descriptors, and callers pass them to the
    /// settings manager as lookup keys.
    /// </summary>
    public class AssistedLivingSettingTypes : CoreSettingType
    {
#region Static
        /// <summary>
        /// Every key has the same prefix; the second argument is the short name, which for ApiKey
        /// is CareApiKey.
        /// </summary>
        public static readonly AssistedLivingSettingTypes ApiKey                            = new("RenritoSystems_CareApiKey",                      "CareApiKey",                       string.Empty,                   typeof(string));
        public static readonly AssistedLivingSettingTypes WebServiceURL                     = new("RenritoSystems_WebServiceURL",                   "WebServiceURL",                    string.Empty,                   typeof(string));
        public static readonly AssistedLivingSettingTypes SystemVersion                     = new("RenritoSystems_SystemVersion",                   "SystemVersion",                    string.Empty,                   typeof(string));
        public static readonly AssistedLivingSettingTypes DefaultTab                        = new("RenritoSystems_DefaultTab",                      "DefaultTab",                       DefaultClientsTab.Clients,      typeof(DefaultClientsTab));
        public static readonly AssistedLivingSettingTypes Language                          = new("RenritoSystems_Language",                        "Language",                         "en",                           typeof(string));
        public static readonly AssistedLivingSettingTypes CacheDuration                     = new("RenritoSystems_CacheDuration",                   "CacheDuration",                    10080,                          typeof(int)); //minutes equals to 1 week
        public static readonly AssistedLivingSettingTypes DeviceBluetoothAddress            = new("RenritoSystems_DeviceBluetoothAddress",          "DeviceBluetoothAddress",           string.Empty,                   typeof(string));
        /// <summary>
        /// Here, and for DataSecurityType and LoginMethodType, the key and name drop the field's
        /// Type suffix, so searching stored keys by field name will not find them.
        /// </summary>
        public static readonly AssistedLivingSettingTypes SystemLockProtocolType            = new("RenritoSystems_SystemLockProtocol",              "SystemLockProtocol",               SystemLockProtocols.Mixed,      typeof(SystemLockProtocols));
        public static readonly AssistedLivingSettingTypes LegacyModeActivated               = new("RenritoSystems_LegacyModeActivated",             "LegacyModeActivated",              true,                           typeof(bool));
        
        public static readonly AssistedLivingSettingTypes DataSecurityType                  = new("RenritoSystems_DataSecurity",                    "DataSecurity",                     DataSecurity.Default,           typeof(DataSecurity));

        /// <summary>
        /// The field name says Server while the key and name say Local; the default is
        /// TimeZoneInfo.Local.Id, read once during static initialization, so it reflects the
        /// device's zone at that moment.
        /// </summary>
        public static readonly AssistedLivingSettingTypes ServerTimeZoneInfoId              = new("RenritoSystems_LocalTimeZoneInfoId",             "LocalTimeZoneInfoId",              TimeZoneInfo.Local.Id,          typeof(string));
        public static readonly AssistedLivingSettingTypes RequireAutomaticTimeAndTimeZone   = new("RenritoSystems_RequireAutomaticTimeAndTimeZone",  "RequireAutomaticTimeAndTimeZone",  true,                           typeof(bool));


        /// <summary>
        /// GetNextCacheUpdateTime uses this as the hour of the day for its base time, so stored
        /// values must lie in 0 to 23 or the DateTime constructor throws.
        /// </summary>
        public static readonly AssistedLivingSettingTypes UpdateHourStart                   = new("RenritoSystems_UpdateHourStart",                 "UpdateHourStart",                  2,  typeof(int));
        /// <summary>
        /// GetNextCacheUpdateTime multiplies this by 60 and uses the product as the upper bound of
        /// a random offset that it adds in minutes; with the default 60 the bound is 3600.
        /// </summary>
        public static readonly AssistedLivingSettingTypes UpdateHourRandomDelay             = new("RenritoSystems_UpdateHourRandomDelay",           "UpdateHourRandomDelay",            60, typeof(int));
        
        public static readonly AssistedLivingSettingTypes SyncAllTimeTaken                  = new("RenritoSystems_SyncAllTimeTaken",                "SyncAllTimeTaken",                 0,              typeof(int));
        public static readonly AssistedLivingSettingTypes SyncBasicDataTimeTaken            = new("RenritoSystems_SyncBasicDataTimeTaken",          "SyncBasicDataTimeTaken",           0,              typeof(int));
        /// <summary>
        /// With DateTime.MinValue as the default, any real sync timestamp compares later than the
        /// unset value.
        /// </summary>
        public static readonly AssistedLivingSettingTypes DataSyncedTime                    = new("RenritoSystems_DataSyncedTime",                  "DataSyncedTime",                   DateTime.MinValue, typeof(DateTime));

        public static readonly AssistedLivingSettingTypes LockScreenDelay                   = new("RenritoSystems_LockScreenDelay",                 "LockScreenDelay",                  60,             typeof(int));

        public static readonly AssistedLivingSettingTypes LighthouseEnabled                 = new("RenritoSystems_LighthouseEnabled",               "LighthouseEnabled",                false,          typeof(bool));
        public static readonly AssistedLivingSettingTypes LighthouseServerUrl               = new("RenritoSystems_LighthouseServerUrl",             "LighthouseServerUrl",              string.Empty,   typeof(string));
        public static readonly AssistedLivingSettingTypes LighthouseLogLevel                = new("RenritoSystems_LighthouseLogLevel",              "LighthouseLogLevel",               2,              typeof(int));
        public static readonly AssistedLivingSettingTypes RestrictedResourcesSupported      = new("RenritoSystems_RestrictedResourcesSupported",    "RestrictedResourcesSupported",     true,           typeof(bool));
        public static readonly AssistedLivingSettingTypes LoginMethodType                   = new("RenritoSystems_LoginMethod",                     "LoginMethod",                      LoginMethod.Basic, typeof(LoginMethod));
#endregion

#region Constructors
        public AssistedLivingSettingTypes() : base() {}
        /// <summary>
        /// defaultValue is typed object, so int, bool, enum and DateTime defaults arrive boxed; the
        /// separate Type argument records the declared type for the base class.
        /// </summary>
        public AssistedLivingSettingTypes(string settingKey, string name, object defaultValue, Type type) : base(settingKey, name, defaultValue, type) {}
#endregion

#region Handling
        /// <summary>
        /// Returns after every registration has completed, or faults with the first failure.
        /// </summary>
        public static async Task RegisterCoreSettingTypes(ISettingsManager settingsManager)
        {
            foreach(var ctype in GetAll<AssistedLivingSettingTypes>())
            {
                // Awaiting inside the loop registers one setting at a time; an exception here
                // stops the loop and leaves the remaining settings unregistered.
                await settingsManager.RegisterCoreSetting(ctype);
            }
        }
#endregion
    }
}
