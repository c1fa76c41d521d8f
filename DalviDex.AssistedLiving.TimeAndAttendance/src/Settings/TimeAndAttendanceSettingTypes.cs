/*
 * Declares this module's settings as shared static instances, each pairing a storage key and
 * display name with a default value and the Type that value should have. RegisterCoreSettingTypes
 * hands all of them to a settings manager.
 */
using SharedCore.Settings;
using SharedCore.Settings.Model;
using System;

namespace DalviDex.AssistedLiving.TimeAndAttendance.Settings
{
    public class TimeAndAttendanceSettingTypes : CoreSettingType
    {
        #region Properties

        /// <summary>
        /// The default value is typed object, so the compiler does not check it against the Type
        /// argument. Keep the two in step when changing either; here an enum member is paired with
        /// its enum type and false with bool.
        /// </summary>
        public static readonly TimeAndAttendanceSettingTypes ServicesDisplayModeType = new TimeAndAttendanceSettingTypes("RenritoSystems_ServicesDisplayMode", "ServicesDisplayMode", ServicesDisplayMode.All, typeof(ServicesDisplayMode));
        public static readonly TimeAndAttendanceSettingTypes NationalIdNumberDisplayModeType = new TimeAndAttendanceSettingTypes("RenritoSystems_NationalIdNumberDisplayMode", "NationalIdNumberDisplayMode", NationalIdNumberDisplayMode.Full, typeof(NationalIdNumberDisplayMode));
        public static readonly TimeAndAttendanceSettingTypes ClearCacheAfterEndedWorkShift = new TimeAndAttendanceSettingTypes("RenritoSystems_ClearCacheAfterEndedWorkShift", "ClearCacheAfterEndedWorkShift", false, typeof(bool));
        public static readonly TimeAndAttendanceSettingTypes DisplayPlannedTravelTime = new TimeAndAttendanceSettingTypes("RenritoSystems_DisplayPlannedTravelTime", "DisplayPlannedTravelTime", false, typeof(bool));

        #endregion

        #region Constructors

        public TimeAndAttendanceSettingTypes()
        {
        }

        public TimeAndAttendanceSettingTypes(string settingKey, string name, object defaultValue, Type type) : base(settingKey, name, defaultValue, type)
        {
        }

        #endregion

        #region Methods

        /// <summary>
        /// Each registration is awaited in turn, not in parallel, so they run in the order GetAll
        /// yields. An exception from any one ends the loop and leaves the later types unregistered.
        /// </summary>
        public static async System.Threading.Tasks.Task RegisterCoreSettingTypes(ISettingsManager settingsManager)
        {
            foreach (TimeAndAttendanceSettingTypes settingType in GetAll<TimeAndAttendanceSettingTypes>())
            {
                await settingsManager.RegisterCoreSetting(settingType);
            }
        }

        #endregion
    }
}
