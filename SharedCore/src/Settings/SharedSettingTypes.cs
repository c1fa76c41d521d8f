/*
 * Declares the shared core's settings as static instances of a CoreSettingType subclass. Each
 * pairs a storage key with a display name, a default and a value type, which SettingsManager uses
 * to parse the stored text. Because they are public static readonly fields of their own type,
 * CoreSettingType.GetAll<SharedSettingTypes>() can list them by reflection.
 */
using System;
using SharedCore.Settings.Model;

namespace SharedCore.Settings
{
    /// <summary>
    /// The settings of the shared core, stored under "RenritoSystems_" keys.
    /// </summary>
    public class SharedSettingTypes : CoreSettingType
    {
        /// <summary>
        /// Every string setting defaults to an empty string, so reading one that was never stored
        /// gives "" rather than null. The key, not the field name, is what gets stored, so changing
        /// a key leaves the row under the old key unread.
        /// </summary>
        public static readonly SharedSettingTypes AppToken = new("RenritoSystems_AppToken", "AppToken", string.Empty, typeof(string));
        public static readonly SharedSettingTypes DeviceId = new("RenritoSystems_DeviceId", "DeviceId", string.Empty, typeof(string));
        public static readonly SharedSettingTypes CoreToken = new("RenritoSystems_CoreToken", "CoreToken", string.Empty, typeof(string));
        public static readonly SharedSettingTypes ApplicationId = new("RenritoSystems_ApplicationId", "ApplicationId", string.Empty, typeof(string));
        public static readonly SharedSettingTypes CustomerName = new("RenritoSystems_CustomerName", "CustomerName", string.Empty, typeof(string));
        public static readonly SharedSettingTypes LicenseKey = new("RenritoSystems_LicenseKey", "LicenseKey", string.Empty, typeof(string));
        public static readonly SharedSettingTypes DeviceName = new("RenritoSystems_DeviceName", "DeviceName", string.Empty, typeof(string));
        public static readonly SharedSettingTypes PhoneNumber = new("RenritoSystems_PhoneNumber", "PhoneNumber", string.Empty, typeof(string));
        public static readonly SharedSettingTypes Identifier = new("RenritoSystems_Identifier", "Identifier", string.Empty, typeof(string));
        public static readonly SharedSettingTypes PartnerIdentifier = new("RenritoSystems_PartnerIdentifier", "PartnerIdentifier", string.Empty, typeof(string));
        public static readonly SharedSettingTypes AppVersion = new("RenritoSystems_AppVersion", "AppVersion", string.Empty, typeof(string));
        public static readonly SharedSettingTypes OperatingSystemVersion = new("RenritoSystems_OperatingSystemVersion", "OperatingSystemVersion", string.Empty, typeof(string));
        public static readonly SharedSettingTypes NotificationsNativeDeviceToken = new("RenritoSystems_NotificationsNativeDeviceToken", "NotificationsNativeDeviceToken", string.Empty, typeof(string));
        public static readonly SharedSettingTypes InitiateSamlSsoUrl = new("RenritoSystems_InitiateSamlSsoUrl", "InitiateSamlSsoUrl", string.Empty, typeof(string));
        /// <summary>
        /// TimeSpan.Zero turns automatic logout off.
        /// </summary>
        public static readonly SharedSettingTypes AutoLogoutDelay = new("RenritoSystems_AutoLogoutDelay", "AutoLogoutDelay", TimeSpan.Zero, typeof(TimeSpan));
        /// <summary>
        /// The NLog name of the lowest level written to the log.
        /// </summary>
        public static readonly SharedSettingTypes LogLevel = new("RenritoSystems_LogLevel", "LogLevel", "Info", typeof(string));
        /// <summary>
        /// Enum settings are stored by name, such as "Alphanumeric", and parsed back ignoring case.
        /// The key ends in LoginNameCharacters, not in the field name LoginNameCharactersType.
        /// </summary>
        public static readonly SharedSettingTypes LoginNameCharactersType = new("RenritoSystems_LoginNameCharacters", "LoginNameCharacters", LoginNameCharacters.Alphanumeric, typeof(LoginNameCharacters));
        public static readonly SharedSettingTypes PasswordCharactersType = new("RenritoSystems_PasswordCharacters", "PasswordCharacters", PasswordCharacters.Alphanumeric, typeof(PasswordCharacters));

        /// <summary>
        /// Leaves key, name, default and type null. Every setting above uses the four-argument
        /// constructor.
        /// </summary>
        public SharedSettingTypes()
        {
        }

        /// <summary>
        /// When nothing is stored, GetCoreSetting&lt;T&gt; returns the default as given and
        /// converts it only when it is not already a T. This is why each default matches its
        /// declared type, such as TimeSpan.Zero with typeof(TimeSpan).
        /// </summary>
        public SharedSettingTypes(string settingKey, string name, object defaultValue, Type type)
            : base(settingKey, name, defaultValue, type)
        {
        }
    }
}
