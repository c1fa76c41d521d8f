/*
 * Picks the local time for the next cache update: today's configured start hour plus a random
 * minute offset, moved to tomorrow if that moment has passed.
 */
using System;
using SharedCore.Helpers;
using SharedCore.Settings;
using SharedCore.Time;
using static DalviDex.AssistedLiving.Settings.AssistedLivingSettingTypes;

namespace DalviDex.AssistedLiving.Settings
{
    class SettingsHelpers : BaseSettingsHelpers
    {
        private const string DEBUG_TAG = nameof(SettingsHelpers);
        public static DateTime GetNextCacheUpdateTime(ISettingsManager settingsManager)
        {
            var updateHour = settingsManager.GetCoreSetting<int>(UpdateHourStart);
            var delay = settingsManager.GetCoreSetting<int>(UpdateHourRandomDelay)*60;

            var nextTime = SecureRandom.RandomInt32(0, delay);

            var currentTime = TimeManager.GetTimeLocal();

            // Throws ArgumentOutOfRangeException if the stored start hour is outside 0 to 23.
            var nextDateTime = new DateTime(currentTime.Year, currentTime.Month, currentTime.Day, updateHour, 0, 0);

            nextDateTime = nextDateTime.AddMinutes(nextTime);

            // Rereads the clock; a moment already passed shifts one day and keeps the same random
            // offset.
            if(TimeManager.GetTimeLocal() >= nextDateTime) return nextDateTime.AddDays(1);

            return nextDateTime;
        }
    }
}
