/*
 * Extension and static helpers that interpret a Lock's stored state. They cover battery-critical
 * timing measured against settings, which Bluetooth transport to use given the device's radio
 * support, whether a protocol needs a transport, and which hardware model a protocol, serial
 * prefix, transport and software version map to. TimeLeftUntilBlockedLockOperation is the core
 * battery check. CheckForCriticalAndDischargedBatteryStatus runs it over many locks and folds the
 * results, while CalculateBatteryStatusDischarged applies the same threshold in memory only.
 * GetLockModel is the single model lookup, and SupportsB3fotaDuringEngineControl reuses it.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using SharedCore.Logging;
using SharedCore.Settings;
using SharedCore.Settings.Model;
using SharedCore.Time;
using DalviDex.AssistedLiving.DigitalKey.Model;
using DalviDex.AssistedLiving.DigitalKey.Settings;
using DalviDex.Bluetooth.Interfaces;

namespace DalviDex.AssistedLiving.DigitalKey.Helpers
{
    /// <summary>
    /// Helpers class for the <see cref="DigitalKey.Model.Lock"/> model
    /// </summary>
    public static class LockHelpers
    {
        /// <summary>
        /// The debug tag of this helper
        /// </summary>
        private const string DEBUG_TAG = nameof(LockHelpers);

        /// <summary>
        /// Returns the time left until we do not allow a lock operation with a critical battery status
        /// </summary>
        /// <returns>The calculated time left, otherwise it returns the maximum value</returns>
        /// <param name="settingsManager">SettingsManager to use</param>
        /// <param name="model">Model to use</param>
        /// <returns>The time left untill we do not send locak/unlock/hands-free back messages</returns>
        public static async Task<TimeSpan> TimeLeftUntilBlockedLockOperation(this Lock lockObject, ISettingsManager settingsManager, ModelManager model)
        {
            // All four conditions must hold before any countdown starts: a recorded critical
            // timestamp, a battery-powered lock, the deny-communication setting switched on, and a
            // last status ordered at or above Critical. If any one fails, the method skips to
            // MaxValue, which means no block is pending.
            if (lockObject.BatteryStatusCriticalSince.HasValue &&
                lockObject.BatteryPowered &&
                settingsManager.GetCoreSetting<bool>(DigitalKeySettingTypes.CriticalBatteryDenyLockCommunication) &&
                lockObject.LastKnownBatteryStatus >= BatteryStatus.Critical)
            {
                // Worked example with a deny delay of 48 h and a warning delay of 24 h. A lock
                // critical for 50 h gives 50 > 48, so it counts as blocked. A lock critical for 30
                // h gives 48 − 30 = 18 h left. A lock critical for 10 h is under the warning delay
                // and yields MaxValue.
                var criticalDelayEndure = settingsManager.GetCoreSetting<TimeSpan>(DigitalKeySettingTypes.CriticalBatteryDenyLockCommunicationDelay);
                var timeSinceCritical = TimeManager.GetTimeUTC() - lockObject.BatteryStatusCriticalSince.Value;
                if (timeSinceCritical > criticalDelayEndure)
                {
                    // The Discharged status and the deny delay are written through the model
                    // manager only on the first crossing. Once the stored status is already
                    // Discharged, later calls return Zero without another write.
                    if (lockObject.LastKnownBatteryStatus != BatteryStatus.Discharged)
                    {
                        await model.UpdateLockBatteryStatus(lockObject.ObjectId, BatteryStatus.Discharged,
                            lockObject.BatteryStatusCriticalSince, criticalDelayEndure);
                    }
                    
                    // Zero is the blocked signal that CheckForCriticalAndDischargedBatteryStatus
                    // tests for.
                    return TimeSpan.Zero;
                }

                // Between the warning delay and the deny delay, the remaining time is returned. At
                // exactly the warning delay, the strict comparison still falls through to
                // MaxValue.
                if (timeSinceCritical > settingsManager.GetCoreSetting<TimeSpan>(DigitalKeySettingTypes.CriticalBatteryDenyLockCommunicationWarningDelay))
                {
                    return settingsManager.GetCoreSetting<TimeSpan>(DigitalKeySettingTypes.CriticalBatteryDenyLockCommunicationDelay).Subtract(timeSinceCritical);
                }
            }

            // MaxValue stands for "no warning". Callers compare against it instead of treating it
            // as a real duration.
            return TimeSpan.MaxValue;
        }

        /// <summary>
        /// Caclulates the Discharged status to be returned if used
        /// </summary>
        /// <param name="lockObject">The lock</param>
        /// <param name="settingsManager">Settings to use</param>
        public static void CalculateBatteryStatusDischarged(Lock lockObject, ISettingsManager settingsManager)
        {
            // Uses the same threshold as TimeLeftUntilBlockedLockOperation, but with no warning
            // window and no persistence. The passed lock's LastKnownBatteryStatus is overwritten
            // in memory only, and nothing is returned, so callers read the change from the object
            // itself.
            if (settingsManager.GetCoreSetting<bool>(DigitalKeySettingTypes.CriticalBatteryDenyLockCommunication) &&
                lockObject.BatteryPowered)
            {
                if (lockObject.BatteryStatusCriticalSince.HasValue &&
                    lockObject.LastKnownBatteryStatus >= BatteryStatus.Critical)
                {
                    var timeSinceCritical = TimeManager.GetTimeUTC() - lockObject.BatteryStatusCriticalSince.Value;
                    // With a 48 h deny delay, a lock critical for 49 h becomes Discharged. One
                    // critical for exactly 48 h does not, because the comparison is strict.
                    if (timeSinceCritical > settingsManager.GetCoreSetting<TimeSpan>(DigitalKeySettingTypes.CriticalBatteryDenyLockCommunicationDelay))
                    {
                        lockObject.LastKnownBatteryStatus = BatteryStatus.Discharged;
                    }
                }
            }
        }

        /// <summary>
        /// Extracts the default <see cref="LockTransportType"/> of the given <see cref="Lock"/>
        /// This also depents on the configured <see cref="IBluetoothManager"/> device capablities
        /// </summary>
        /// <returns>The extracted <see cref="LockTransportType"/></returns>
        /// <param name="lockObject">The <see cref="Lock"/> to extract the transport from</param>
        /// <param name="bluetoothManager">The <see cref="IBluetoothManager"/> to extract the transport from</param>
        public static LockTransportType ExtractDefaultLockTransport(this Lock lockObject, IBluetoothManager bluetoothManager)
        {
            // A null lock, a transport the phone cannot drive, or any transport value outside the
            // listed cases all give Unknown.
            if (lockObject != null)
            {
                switch (lockObject.Transport)
                {
                    // BT5 locks are driven over BLE, so both values need only LE support.
                    case LockTransportType.BLE:
                    case LockTransportType.BT5:
                        if (bluetoothManager.IsBluetoothLESupported)
                        {
                            return LockTransportType.BLE;
                        }
                        break;
                    case LockTransportType.Classic:
                        if (bluetoothManager.IsBluetoothClassicSupported)
                        {
                            return LockTransportType.Classic;
                        }
                        break;
                    // MixedMode prefers BLE here, while ExtractUpgradeLockTransport checks the
                    // same two radios in the opposite order. For example, a MixedMode lock on a
                    // phone with both radios gives BLE here and Classic there. With only Classic
                    // support, both methods give Classic.
                    case LockTransportType.MixedMode:
                        if (bluetoothManager.IsBluetoothLESupported)
                        {
                            return LockTransportType.BLE;
                        }
                        if (bluetoothManager.IsBluetoothClassicSupported)
                        {
                            return LockTransportType.Classic;
                        }
                        break;
                }
            }
            return LockTransportType.Unknown;
        }

        /// <summary>
        /// Extracts the MixedMode upgrade <see cref="LockTransportType"/> of the given <see cref="Lock"/>
        /// This also depents on the configured <see cref="IBluetoothManager"/> device capablities
        /// </summary>
        /// <returns>The extracted <see cref="LockTransportType"/></returns>
        /// <param name="lockObject">The <see cref="Lock"/> to extract the transport from</param>
        /// <param name="bluetoothManager">The <see cref="IBluetoothManager"/> to extract the transport from</param>
        public static LockTransportType ExtractUpgradeLockTransport(this Lock lockObject, IBluetoothManager bluetoothManager)
        {
            if (lockObject != null)
            {
                switch (lockObject.Transport)
                {
                    case LockTransportType.BLE:
                    case LockTransportType.BT5:
                        if (bluetoothManager.IsBluetoothLESupported)
                        {
                            return LockTransportType.BLE;
                        }
                        break;
                    case LockTransportType.Classic:
                        if (bluetoothManager.IsBluetoothClassicSupported)
                        {
                            return LockTransportType.Classic;
                        }
                        break;
                    // Classic is tried first for MixedMode, which is the one difference from
                    // ExtractDefaultLockTransport.
                    case LockTransportType.MixedMode:
                        if (bluetoothManager.IsBluetoothClassicSupported)
                        {
                            return LockTransportType.Classic;
                        }
                        if (bluetoothManager.IsBluetoothLESupported)
                        {
                            return LockTransportType.BLE;
                        }
                        break;
                }
            }
            return LockTransportType.Unknown;
        }

        /// <summary>
        /// Determines if a <see cref="LockProtocolType"/> required an <see cref="ITransportInterface"/>
        /// </summary>
        /// <param name="lockObject">The <see cref="Lock"/></param>
        /// <returns>True, if the <see cref="LockProtocolType"/> requires an <see cref="ITransportInterface"/></returns>
        public static bool IsLockTransportRequired(Lock lockObject)
        {
            // Only Harald, Tyra and Gunhild return true. Any other protocol, and a null lock,
            // return false.
            if (lockObject != null)
            {
                switch (lockObject.Protocol)
                {
                    case LockProtocolType.Harald:
                    case LockProtocolType.Tyra:
                    case LockProtocolType.Gunhild:
                        return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Validates if the given <see cref="Model.Lock"/> is compatible with the
        /// given <see cref="LockTransportType"/>
        /// </summary>
        /// <param name="lockObject">The <see cref="Lock"/> to check for compatiblity</param>
        /// <param name="transport">The <see cref="LockTransportType"/> to validate for</param>
        /// <returns>True, if compatible</returns>
        public static bool IsCompatibleWithLockTransport(this Lock lockObject, LockTransportType transport)
        {
            if (lockObject != null)
            {
                // Compatibility is decided from the requested transport. Asking for Classic
                // accepts Classic or MixedMode locks, and asking for BLE accepts BLE, MixedMode or
                // BT5 locks. Any other requested value, including MixedMode or BT5 itself, returns
                // false.
                switch (transport)
                {
                    case LockTransportType.Classic:
                        if (lockObject.Transport == LockTransportType.Classic ||
                            lockObject.Transport == LockTransportType.MixedMode)
                        {
                            return true;
                        }
                        break;
                    case LockTransportType.BLE:
                        if (lockObject.Transport == LockTransportType.BLE ||
                            lockObject.Transport == LockTransportType.MixedMode ||
                            lockObject.Transport == LockTransportType.BT5)
                        {
                            return true;
                        }
                        break;
                }
            }

            return false;
        }

        /// <summary>
        /// Extracts the <see cref="LockModelType"/> for the given <see cref="Model.Lock"/>
        /// </summary>
        /// <param name="lockObject">The lock to evaluate</param>
        /// <param name="version">Allows to overwrite the version to detect explicit</param>
        /// <returns>The <see cref="LockModelType"/> or <see cref="LockModelType.UNKNOWN"/></returns>
        public static LockModelType GetLockModel(this Lock lockObject, SharedCore.Model.SoftwareVersion version = null)
        {
            Logger.Debug(DEBUG_TAG, $"Getting LockModel for lock {lockObject}using explicit version {version}");
            // When an explicit version is given, it replaces the lock's stored SoftwareVersion in
            // every branch below. The serial number and transport always come from the lock.
            var usedVersion = lockObject.SoftwareVersion;
            if (version != null)
            {
                usedVersion = version;
            }

            // Selection goes in this order: protocol, then a case-insensitive serial-number
            // prefix, then software version and, for Tyra, transport.
            switch (lockObject.Protocol)
            {
                case LockProtocolType.Harald:
                    if (lockObject.SerialNumber.StartsWith("KE", StringComparison.OrdinalIgnoreCase))
                    {
                        // Harald KE locks are decided by major version. Major 5 also splits on
                        // minor, so 5.49 gives KE330_H2 and 5.50 gives KE350_H2. Major 10 here and
                        // major 6 on ME serials both map to ME04_H2.
                        switch (usedVersion.Major)
                        {
                            case 2:
                                return LockModelType.KE300_H2;
                            case 4:
                                return LockModelType.KE301_H2;
                            case 5:
                                if (usedVersion.Minor < 50)
                                {
                                    return LockModelType.KE330_H2;
                                }
                                else
                                {
                                    return LockModelType.KE350_H2;   
                                }
                            case 9:
                                return LockModelType.KE380_H2;
                            case 10:
                                return LockModelType.ME04_H2;
                            default:
                                return LockModelType.UNKNOWN;
                        }

                    }
                    else if (lockObject.SerialNumber.StartsWith("ME", StringComparison.OrdinalIgnoreCase))
                    {
                        // A matching major wins. Otherwise a minor of 10 with any unlisted major,
                        // for example 7.10, still gives ME04_H2.
                        switch (usedVersion.Major)
                        {
                            case 6:
                                return LockModelType.ME04_H2;
                            case 11:
                                return LockModelType.ME06_H2;
                            case 17:
                                return LockModelType.ME07_H2;
                            case 19:
                                return LockModelType.ME08_H2;
                        }

                        if (usedVersion.Minor == 10)
                        {
                            return LockModelType.ME04_H2;
                        }

                        return LockModelType.UNKNOWN;
                    }
                    else if (lockObject.SerialNumber.StartsWith("KS", StringComparison.OrdinalIgnoreCase))
                    {
                        switch (usedVersion.Major)
                        {
                               
                        }
                    }
                    else if (lockObject.SerialNumber.StartsWith("MC", StringComparison.OrdinalIgnoreCase))
                    {
                        switch (usedVersion.Major)
                        {
                            case 19:
                                return LockModelType.MC03_H2;  
                        }
                    }
                    // Any Harald prefix or version not matched above falls through to UNKNOWN.
                    return LockModelType.UNKNOWN;
                case LockProtocolType.Gunhild:
                    // Gunhild models depend only on the serial prefix, and the software version is
                    // not consulted.
                    if (lockObject.SerialNumber.StartsWith("KE", StringComparison.OrdinalIgnoreCase))
                    {
                        return LockModelType.KE390_G5;
                    }
                    if (lockObject.SerialNumber.StartsWith("MC", StringComparison.OrdinalIgnoreCase))
                    {
                        return LockModelType.MC04_G5;
                    }
                    if (lockObject.SerialNumber.StartsWith("ME", StringComparison.OrdinalIgnoreCase))
                    {
                        return LockModelType.ME09_G5;
                    }
                    return LockModelType.UNKNOWN;
                default:
                    // Tyra is the only protocol handled in the default branch, and it also needs a
                    // non-empty serial number. Every other protocol ends at UNKNOWN.
                    if (!string.IsNullOrEmpty(lockObject.SerialNumber) && lockObject.Protocol == LockProtocolType.Tyra)
                    {
                        if (lockObject.SerialNumber.StartsWith("KE", StringComparison.OrdinalIgnoreCase))
                        {
                            // For Tyra, a BLE transport selects the T4 variant. Any other
                            // transport, including BT5 or MixedMode, selects the T6 variant.
                            if (lockObject.Transport == LockTransportType.BLE)
                            {
                                return LockModelType.KE380_T4;
                            }
                            return LockModelType.KE380_T6;
                        }

                        if (lockObject.SerialNumber.StartsWith("ME", StringComparison.OrdinalIgnoreCase))
                        {
                            if (lockObject.Transport == LockTransportType.BLE)
                            {
                                return LockModelType.ME08_T4;
                            }
                            return LockModelType.ME08_T6;
                        }

                        // KS and MC Tyra locks also need a known major version. For example, a
                        // Tyra lock with a lowercase KS prefix, version 2.x and MixedMode
                        // transport gives KS02_T6, while version 4.x falls through to UNKNOWN.
                        if (lockObject.SerialNumber.StartsWith("KS", StringComparison.OrdinalIgnoreCase))
                        {
                            if (usedVersion.Major == 1)
                            {
                                if (lockObject.Transport == LockTransportType.BLE)
                                {
                                    return LockModelType.KS01_T4;
                                }
                                return LockModelType.KS01_T6;
                            }

                            if (usedVersion.Major == 2)
                            {
                                if (lockObject.Transport == LockTransportType.BLE)
                                {
                                    return LockModelType.KS02_T4;
                                }
                                return LockModelType.KS02_T6;
                            }

                            if (usedVersion.Major == 3)
                            {
                                if (lockObject.Transport == LockTransportType.BLE)
                                {
                                    return LockModelType.KS03_T4;
                                }
                                return LockModelType.KS03_T6;
                            }
                        }
                        if (lockObject.SerialNumber.StartsWith("MC", StringComparison.OrdinalIgnoreCase))
                        {
                            if (usedVersion.Major == 1)
                            {
                                if (lockObject.Transport == LockTransportType.BLE)
                                {
                                    return LockModelType.MC01_T4;
                                }
                                return LockModelType.MC01_T6;
                            }

                            // Majors 2 and 3 share the MC03 variants, so no separate result exists
                            // for major 2.
                            if (usedVersion.Major == 2 || usedVersion.Major == 3)
                            {
                                if (lockObject.Transport == LockTransportType.BLE)
                                {
                                    return LockModelType.MC03_T4;
                                }
                                return LockModelType.MC03_T6;
                            }
                        }
                    }
                    return LockModelType.UNKNOWN;
            }
        }

        /// <summary>
        /// Checks the locks for a given state and call the callback with the state of the lock and the least time left
        /// </summary>
        /// <param name="locks">The locks to check</param>
        /// <param name="settingsManager">SettingsManager to use</param>
        /// <param name="modelManager">Model to use</param>
        /// <param name="func">The callback to invoke</param>
        /// <returns>Awaitable Task</returns>
        public static async Task CheckForCriticalAndDischargedBatteryStatus(List<Lock> locks, ISettingsManager settingsManager, ModelManager modelManager, Func<bool, bool, TimeSpan, Task> func)
        {
            // Worked example: locks returning Zero, 18 h and MaxValue give (true, true, 18 h). A
            // MaxValue result never beats the starting MaxValue, so locks outside the warning
            // window set neither flag.
            bool hasDischagerdLocks = false;
            bool hasCriticalLocks = false;
            TimeSpan criticalTimeLeft = TimeSpan.MaxValue;
            foreach (var lockObject in locks)
            {
                // Locks are checked one after another. Each check may write a Discharged status
                // through the model manager before the next one starts.
                var leftTime = await LockHelpers.TimeLeftUntilBlockedLockOperation(lockObject, settingsManager, modelManager);
                if (leftTime == TimeSpan.Zero)
                {
                    hasDischagerdLocks = true;
                }
                else if (leftTime < criticalTimeLeft)
                {
                    hasCriticalLocks = true;
                    criticalTimeLeft = leftTime;
                }
            }

            // The callback runs once, even for an empty list, which passes (false, false,
            // MaxValue). If every lock is blocked, the time passed is also MaxValue.
            await func(hasDischagerdLocks, hasCriticalLocks, criticalTimeLeft);
        }

        /// <summary>
        /// Determines if a given lock supporte B3Fota during engine control on
        /// </summary>
        /// <returns><c>true</c>, if the lock has this capability <c>false</c> otherwise.</returns>
        /// <param name="lockObject">The <see cref="Lock"/></param>
        public static bool SupportsB3fotaDuringEngineControl(this Lock lockObject)
        {
            // GetLockModel is called with the lock's own version. KE380_T4 and KE380_T6 come only
            // from Tyra locks with a KE serial, so a Harald lock resolved to KE380_H2 returns
            // false.
            if (GetLockModel(lockObject) == LockModelType.KE380_T4 || GetLockModel(lockObject) == LockModelType.KE380_T6)
            {
                return true;
            }
            return false;
        }
    }
}
