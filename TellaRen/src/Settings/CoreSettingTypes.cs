/*
 * Defines the core setting type, plus a helper that registers each instance GetAll yields with a
 * settings manager.
 */
using System;
using System.Threading.Tasks;
using SharedCore.Logging;
using SharedCore.Settings;

namespace TellaRen.Settings
{
    public class CoreSettingTypes : SharedCore.Settings.Model.CoreSettingType
    {
        public CoreSettingTypes()
        {
        }

        public CoreSettingTypes(string settingKey, string name, object defaultValue, Type type)
            : base(settingKey, name, defaultValue, type)
        {
            
        }

        /// <summary>
        /// Awaits each registration before starting the next, so settings register one at a time in
        /// the order GetAll returns them. If one registration throws, the loop stops and the
        /// remaining settings stay unregistered.
        /// </summary>
        public static async Task RegisterCoreSettingTypes(ISettingsManager settingsManager)
        {
            foreach (CoreSettingTypes setting in GetAll<CoreSettingTypes>())
            {
                await settingsManager.RegisterCoreSetting(setting);
            }
        }
    }
}
