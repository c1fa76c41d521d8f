/*
 * Parses a lock's settings response, made of four-byte records, into a dictionary keyed by setting
 * index, and exposes three known settings as typed properties. FromLockResponse is the only way to
 * build an instance. Each record goes through SetProperty, which sends known indexes through the
 * property setters so their values are clamped, and stores unknown ones unchanged. Getters fall
 * back to defaults when the lock did not report a setting, and GetSettings hands back every stored
 * pair.
 */
using System.Collections.Generic;
using System.Linq;
using SharedCore.Helpers;
using SharedCore.Logging;

namespace DalviDex.AssistedLiving.DigitalKey.Model
{
    public class GunhildLockSettings
    {
        private const string DEBUG_TAG = nameof(GunhildLockSettings);

        /// <summary>
        /// Holds only settings that were received or set; a missing key is what makes the matching
        /// Supports property false.
        /// </summary>
        private readonly Dictionary<GunhildLockSettingIndex, short> gunhildSettings;


        private GunhildLockSettings()
        {
            gunhildSettings = new Dictionary<GunhildLockSettingIndex, short>();
        }

        #region Misc lock settings

        public bool SupportsReleaseRotationPercent => gunhildSettings.ContainsKey(GunhildLockSettingIndex.ReleaseRotationPercentIndex);
        public short ReleaseRotationPercent
        {
            // Returns 100 when the lock sent no value for this index.
            get => gunhildSettings.GetValueOrDefault(GunhildLockSettingIndex.ReleaseRotationPercentIndex, (short)100);
            // Clamps into 0..200 through SetConfigurationValue, so 250 is stored as 200 and -5 as
            // 0; setting it also adds the key, which turns SupportsReleaseRotationPercent true.
            set => SetConfigurationValue(GunhildLockSettingIndex.ReleaseRotationPercentIndex, value, 0, 200);
        }

        #endregion

        #region BLE settings

        public bool SupportsBLETransmitStrength => gunhildSettings.ContainsKey(GunhildLockSettingIndex.BLETransmitStrength);
        public short BLETransmitStrength
        {
            get => gunhildSettings.GetValueOrDefault(GunhildLockSettingIndex.BLETransmitStrength, (short)6);
            // The range is -8..8, so a received 10 is stored as 8.
            set => SetConfigurationValue(GunhildLockSettingIndex.BLETransmitStrength, value, -8, 8);
        }

        #endregion

        #region Motor settings

        public bool SupportsLatchBoltHoldTime => gunhildSettings.ContainsKey(GunhildLockSettingIndex.LatchBoltHoldTime);
        public short LatchBoltHoldTime
        {
            get => gunhildSettings.GetValueOrDefault(GunhildLockSettingIndex.LatchBoltHoldTime, (short)4);
            set => SetConfigurationValue(GunhildLockSettingIndex.LatchBoltHoldTime, value, 1, 15);
        }

        #endregion

        internal static GunhildLockSettings FromLockResponse(byte[] data)
        {
            const int chunkSize = 4;
            // Groups consecutive bytes by index / 4, so bytes 0–3 form the first record and 4–7
            // the second; in each record the first two bytes are the setting index and the last
            // two are its signed value.
            var chunked = data.Select((v, i) => new { value = v, index = i }).GroupBy(x => x.index / chunkSize).Select(g => g.Select(x => x.value).ToArray()).ToArray();

            var settingsObject = new GunhildLockSettings();

            foreach (var dataChunk in chunked)
            {
                var index = ByteHelper.ByteArrayToUShort(dataChunk, 0);
                var value = ByteHelper.ByteArrayToShort(dataChunk, 2);

                Logger.Debug(DEBUG_TAG, $"Raw bytes: {ByteHelper.ByteArrayToString(dataChunk)} Index: {index}, Value: {value}");

                // Unknown indexes are logged but still kept, through the default branch of
                // SetProperty.
                if (!System.Enum.IsDefined(typeof(GunhildLockSettingIndex), index))
                {
                    Logger.Warn(DEBUG_TAG, $"Unsupported setting found on index {index}");
                }

                SetProperty(settingsObject, (GunhildLockSettingIndex)index, value);
            }

            return settingsObject;
        }

        /// <summary>
        /// Copies the current pairs into a new array, so changing the array does not alter the
        /// settings.
        /// </summary>
        internal KeyValuePair<GunhildLockSettingIndex, short>[] GetSettings()
        {
            return gunhildSettings.ToArray();
        }

        /// <summary>
        /// Out-of-range values are clamped to the nearest bound rather than rejected; for example,
        /// a LatchBoltHoldTime of 0 becomes 1.
        /// </summary>
        private void SetConfigurationValue(GunhildLockSettingIndex settingIndex, short newValue, short min, short max)
        {
            if (newValue < min)
            {
                gunhildSettings[settingIndex] = min;
            }
            else if (newValue > max)
            {
                gunhildSettings[settingIndex] = max;
            }
            else
            {
                gunhildSettings[settingIndex] = newValue;
            }
        }

        /// <summary>
        /// For a repeated index, known settings end with the last value seen because the setter
        /// overwrites, while unknown ones keep the first because TryAdd does not replace.
        /// </summary>
        private static void SetProperty(GunhildLockSettings settings, GunhildLockSettingIndex index, short value)
        {
            switch (index)
            {
                case GunhildLockSettingIndex.LatchBoltHoldTime:
                    settings.LatchBoltHoldTime = value;
                    break;
                case GunhildLockSettingIndex.BLETransmitStrength:
                    settings.BLETransmitStrength = value;
                    break;
                case GunhildLockSettingIndex.ReleaseRotationPercentIndex:
                    settings.ReleaseRotationPercent = value;
                    break;
                default:
                    settings.gunhildSettings.TryAdd(index, value);
                    break;
            }
        }
    }
}
