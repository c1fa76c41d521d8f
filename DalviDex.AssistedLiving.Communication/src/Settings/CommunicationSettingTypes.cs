/*
 * Declares the communication module's persisted timestamps as typed setting entries and registers
 * them with a settings manager. Each entry pairs a storage key with a display name and the
 * DateTime type, with DateTime.MinValue as its default.
 */
using SharedCore.Settings;
using SharedCore.Settings.Model;
using System;
using System.Threading.Tasks;

namespace DalviDex.AssistedLiving.Communication.Settings
{
    public class CommunicationSettingTypes : CoreSettingType
    {
        public static readonly CommunicationSettingTypes LastOnlineResourcesRefresh = new CommunicationSettingTypes("RenritoSystems_LastOnlineResourcesRefresh", "LastOnlineResourcesRefresh", DateTime.MinValue, typeof(DateTime));

        public static readonly CommunicationSettingTypes AdministrationMessagesLastRefresh = new CommunicationSettingTypes("RenritoSystems_AdministrationMessagesLastRefresh", "AdministrationMessagesLastRefresh", DateTime.MinValue, typeof(DateTime));
        /// <summary>
        /// This entry is separate from AdministrationMessagesLastRefresh and has its own key, so
        /// the two timestamps are stored independently.
        /// </summary>
        public static readonly CommunicationSettingTypes AdministrationMessagesLastBackendRefresh = new CommunicationSettingTypes("RenritoSystems_AdministrationMessagesLastBackendRefresh", "AdministrationMessagesLastBackendRefresh", DateTime.MinValue, typeof(DateTime));

        public CommunicationSettingTypes()
        { }

        public CommunicationSettingTypes(string settingKey, string name, object defaultValue, Type type) : base(settingKey, name, defaultValue, type)
        { }

        /// <summary>
        /// Each registration is awaited before the next one starts, so they run in the order GetAll
        /// yields them. An exception from one stops the rest.
        /// </summary>
        public static async Task RegisterCoreSettingTypes(ISettingsManager settingsManager)
        {
            foreach (var setting in GetAll<CommunicationSettingTypes>())
                await settingsManager.RegisterCoreSetting(setting);
        }
    }
}
