using System.Collections.Generic;
using System.Threading.Tasks;
using SharedCore.Settings.Model;

namespace SharedCore.Settings
{
    public delegate Task CoreSettingChangedHandler(CoreSettingType settingType);

    /// <summary>
    /// The app's settings, kept in the app's database under each setting's key.
    /// </summary>
    public interface ISettingsManager
    {
        /// <summary>
        /// True once the settings table could be read.
        /// </summary>
        bool IsInitialized { get; }

        /// <summary>
        /// Raised after a setting got a new value.
        /// </summary>
        event CoreSettingChangedHandler CoreSettingChanged;

        /// <summary>
        /// The stored value, or the setting's default value when nothing is stored.
        /// </summary>
        T GetCoreSetting<T>(CoreSettingType settingType);

        object GetCoreSetting(CoreSettingType settingType);

        Task UpdateCoreSetting(CoreSettingType settingType, object value);

        Task UpdateCoreSetting<T>(CoreSettingType settingType, T value);

        /// <summary>
        /// Makes the setting known to the manager (for listing and clearing).
        /// </summary>
        Task RegisterCoreSetting(CoreSettingType settingType);

        /// <summary>
        /// Reads the setting from the database again, for example after a rolled-back
        /// transaction.
        /// </summary>
        Task ReloadCachedCoreSetting(CoreSettingType settingType);

        /// <summary>
        /// Reads every setting from the database again for the resource (user) that logged in.
        /// </summary>
        Task LoadResourceSettings(string resourceId);

        /// <summary>
        /// Deletes every stored setting except the ones listed; true when that succeeded.
        /// </summary>
        Task<bool> ClearSettings(List<CoreSettingType> settingsToKeep);
    }
}
