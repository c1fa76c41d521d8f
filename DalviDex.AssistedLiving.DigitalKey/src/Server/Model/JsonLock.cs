/*
 * Converts a lock between its JSON form and the Lock model. It covers Bluetooth addresses,
 * protocol and transport, battery thresholds and status, firmware and bootloader versions, and
 * behaviour flags. MapFromModel uppercases the identifiers, turns enums into numbers or numeric
 * strings, and clears the three owner ids. MapToModel parses those values back, fills null
 * thresholds with fixed fallbacks, and derives the lock's category from whichever owner id is set.
 * LockWakeUpResolver is a separate helper: from the owner ids, the manual wake-up flag, the
 * transport and the Bluetooth manager's LE support, it picks how a lock is woken.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json;
using SharedCore.Helpers;

using DalviDex.AssistedLiving.DigitalKey.Model;
using DalviDex.AssistedLiving.Server.Objects;

namespace DalviDex.AssistedLiving.DigitalKey.Server.Model
{
    [JsonObject(MemberSerialization.OptIn)]
    public class JsonLock : JsonIdentifiableObject
    {
        #region JsonProperties

        [JsonProperty("BluetoothAddress")]
        public string BluetoothAddress { get; set; } = string.Empty;

        [JsonProperty("BluetoothAddress2")]
        public string BluetoothAddress2 { get; set; } = string.Empty;

        [JsonProperty("SerialNumber")]
        public string SerialNumber { get; set; } = string.Empty;

        [JsonProperty("LocationId")]
        public string LocationId { get; set; } = string.Empty;

        [JsonProperty("KeySafeId")]
        public string KeySafeId { get; set; } = string.Empty;

        [JsonProperty("MedicineCabinetId")]
        public string MedicineCabinetId { get; set; } = string.Empty;

        [JsonProperty("Protocol")]
        public string Protocol { get; set; } = string.Empty;

        [JsonProperty("Transport")]
        public int Transport { get; set; }

        [JsonProperty("BatteryPowered")]
        public bool BatteryPowered { get; set; }

        /// <summary>
        /// A value of -1 marks a battery status not yet taken from a model; MapFromModel replaces
        /// it with the integer of the model's last known status.
        /// </summary>
        [JsonProperty("BatteryStatus")]
        public int BatteryStatus { get; set; } = -1;

        [JsonProperty("ManualWakeUp")]
        internal bool ManualWakeUp { get; set; }

        [JsonProperty("UnlockOnly")]
        internal bool UnlockOnly { get; set; }

        [JsonProperty("Latchbolt")]
        internal bool Latchbolt { get; set; }

        [JsonProperty("RequiresLiftedDoorHandleBeforeLocking")]
        public bool RequiresLiftedDoorHandleBeforeLocking { get; set; }

        [JsonProperty("SluggishDoor")]
        public bool SluggishDoor { get; set; }

        /// <summary>
        /// These initializers are only the values used when the JSON omits the property. MapToModel
        /// applies its own fallbacks when a value arrives as null.
        /// </summary>
        [JsonProperty("BatteryLevelCritical")]
        public int? BatteryLevelCritical { get; set; } = 210;

        [JsonProperty("BatteryDepassivationLevel")]
        internal int? BatteryDepassivationLevel { get; set; } = 0;

        [JsonProperty("BatteryLevelDisastrousBeforeLockOperation")]
        internal int? BatteryLevelDisastrousBeforeLockOperation { get; set; } = 220;

        /// <summary>
        /// The C# name differs from the JSON name: this value travels as "BatteryLevelDisastrous".
        /// </summary>
        [JsonProperty("BatteryLevelDisastrous")]
        internal int? BatteryLevelDisastrousAfterLockOperation { get; set; } = 200;

        [JsonProperty("SupportsBatteryLevelDisastrous")]
        public bool SupportsBatteryLevelDisastrous { get; set; }

        /// <summary>
        /// Serialized under the longer name "BitByBitFirmwareDistributionSupported"; the C#
        /// property name is only an internal short form.
        /// </summary>
        [JsonProperty("BitByBitFirmwareDistributionSupported")]
        internal bool B3FotaSupported { get; set; }

        /// <summary>
        /// Serialized as "BatteryCriticalSinceUtc"; this class does not convert the time zone of
        /// the DateTime.
        /// </summary>
        [JsonProperty("BatteryCriticalSinceUtc")]
        public DateTime? BatteryCriticalSince { get; set; }

        [JsonProperty("ResistorBatteryLevelCritical")]
        public int? ResistorBatteryLevelCritical { get; set; }

        [JsonProperty("ResistorBatteryLevelDisastrous")]
        public int? ResistorBatteryLevelDisastrous { get; set; }

        [JsonProperty("BatteryResistorSupported")]
        public bool BatteryResistorSupported { get; set; }

        [JsonProperty("MeasuringEnergyCostSupported")]
        public bool MeasuringEnergyCostSupported { get; set; }

        /// <summary>
        /// MapFromModel and MapToModel do not touch this list; it is filled only when Newtonsoft
        /// reads JSON into this object.
        /// </summary>
        [JsonProperty("ClientIds")]
        public List<string> ClientIds { get; set; } = new List<string>();

        /// <summary>
        /// The version objects start non-null. An explicit JSON null can still make them null,
        /// which MapToModel checks before it builds model versions.
        /// </summary>
        [JsonProperty("SoftwareVersion")]
        public JsonLockSoftwareVersion SoftwareVersion { get; set; } = new JsonLockSoftwareVersion();

        [JsonProperty("BootloaderVersion")]
        internal JsonLockSoftwareVersion BootloaderVersion { get; set; } = new JsonLockSoftwareVersion();

        [JsonProperty("HardwareVersion")]
        public string HardwareVersion { get; set; } = string.Empty;

        [JsonProperty("Usage")]
        public int Usage { get; set; }

        #endregion JsonProperties

        #region Mapping

        /// <summary>
        /// Mapping from model to JSON
        /// </summary>
        /// <param name="modelObject">Model object</param>
        /// <returns>True on success</returns>
        public override bool MapFromModel(object modelObject)
        {
            if (!base.MapFromModel(modelObject))
            {
                return false;
            }

            if (modelObject is Lock lockObj)
            {
                // ToUpper is called directly on these three model strings, so each must be
                // non-null here. Uppercasing keeps the addresses and serial numbers in one letter
                // case on both sides.
                BluetoothAddress = lockObj.DeviceAddress.ToUpper();
                BluetoothAddress2 = lockObj.SecondaryDeviceAddress.ToUpper();
                SerialNumber = lockObj.SerialNumber.ToUpper();
                // The owner ids are always cleared when mapping from the model. A lock produced
                // this way and then mapped back resolves to ClientLock unless an id is set in
                // between.
                LocationId = string.Empty;
                KeySafeId = string.Empty;
                MedicineCabinetId = string.Empty;
                // The protocol travels as a decimal string of the enum's underlying value; for
                // example, a value of 2 becomes "2". MapToModel parses it back with int.Parse.
                Protocol = $"{(int)lockObj.Protocol}";
                Transport = (int)lockObj.Transport;
                BatteryPowered = lockObj.BatteryPowered;
                BatteryStatus = (int)lockObj.LastKnownBatteryStatus;
                ManualWakeUp = lockObj.ManualWakeUp;
                UnlockOnly = lockObj.UnlockOnly;
                Latchbolt = lockObj.Latchbolt;
                RequiresLiftedDoorHandleBeforeLocking = lockObj.RequiresLiftedDoorHandleBeforeLocking;
                SluggishDoor = lockObj.SluggishDoor;
                BatteryLevelCritical = lockObj.BatteryLevelCritical;
                ResistorBatteryLevelCritical = lockObj.ResistorBatteryLevelCritical;
                BatteryDepassivationLevel = lockObj.BatteryDepassivationLevel;

                // Each version part is written as text through interpolation, so numeric parts 1,
                // 4 and 0 become "1", "4" and "0". SoftwareVersion.Build turns them back into a
                // version in MapToModel.
                SoftwareVersion = new JsonLockSoftwareVersion()
                {
                    Major = $"{lockObj.SoftwareVersion.Major}",
                    Minor = $"{lockObj.SoftwareVersion.Minor}",
                    Revision = $"{lockObj.SoftwareVersion.Revision}"
                };

                BootloaderVersion = new JsonLockSoftwareVersion()
                {
                    Major = $"{lockObj.BootloaderVersion.Major}",
                    Minor = $"{lockObj.BootloaderVersion.Minor}",
                    Revision = $"{lockObj.BootloaderVersion.Revision}"
                };
                BatteryLevelDisastrousAfterLockOperation = lockObj.BatteryLevelDisastrousAfterLockOperation;
                BatteryLevelDisastrousBeforeLockOperation = lockObj.BatteryLevelDisastrousBeforeLockOperation;
                ResistorBatteryLevelDisastrous = lockObj.ResistorBatteryLevelDisastrous;
                SupportsBatteryLevelDisastrous = lockObj.SupportsBatteryLevelDisastrous;
                B3FotaSupported = lockObj.B3FotaSupported;
                BatteryCriticalSince = lockObj.BatteryStatusCriticalSince;
                BatteryResistorSupported = lockObj.BatteryResistorSupported;
                MeasuringEnergyCostSupported = lockObj.MeasuringEnergyCostSupported;
                HardwareVersion = lockObj.HardwareVersion;
                Usage = (int)lockObj.Usage;
                return true;
            }
            else
            {
                return false;
            }
        }

        /// <summary>
        /// Mapping from JSON to model
        /// </summary>
        /// <param name="modelObject">Model object</param>
        /// <returns>True on success</returns>
        public override bool MapToModel(object modelObject)
        {
            if (!base.MapToModel(modelObject))
            {
                return false;
            }

            if (modelObject is Lock lockObj)
            {
                lockObj.DeviceAddress = BluetoothAddress.ToUpper();
                // Unlike the primary address, the secondary address tolerates a null from the JSON
                // and becomes an empty string.
                lockObj.SecondaryDeviceAddress = BluetoothAddress2?.ToUpper() ?? string.Empty;
                lockObj.SerialNumber = SerialNumber.ToUpper();
                // Protocol must hold an integer string. The default empty string, or any
                // non-numeric text, makes int.Parse throw, and the remaining fields are then never
                // mapped.
                lockObj.Protocol = (LockProtocolType)int.Parse(Protocol);
                // The transport goes through ToString and int.Parse, which returns the same
                // integer, so this amounts to a direct cast to LockTransportType.
                lockObj.Transport = (LockTransportType)int.Parse(Transport.ToString());
                lockObj.BatteryPowered = BatteryPowered;
                lockObj.LastKnownBatteryStatus = (DalviDex.AssistedLiving.DigitalKey.Model.BatteryStatus)BatteryStatus;
                lockObj.ManualWakeUp = ManualWakeUp;
                lockObj.UnlockOnly = UnlockOnly;
                lockObj.Latchbolt = Latchbolt;
                lockObj.RequiresLiftedDoorHandleBeforeLocking = RequiresLiftedDoorHandleBeforeLocking;
                lockObj.SluggishDoor = SluggishDoor;
                // A null threshold in the JSON falls back to 210 here, and the depassivation level
                // falls back to 0. BatteryLevelCritical must be set before the later line that
                // derives the before-lock disastrous level from it.
                lockObj.BatteryLevelCritical = BatteryLevelCritical ?? 210;
                lockObj.BatteryDepassivationLevel = BatteryDepassivationLevel ?? 0;
                // The category is resolved from this JSON object's owner ids, which MapFromModel
                // would have cleared.
                lockObj.Category = LockCategoryResolver(this);

                if (SoftwareVersion != null)
                {
                    lockObj.SoftwareVersion = SharedCore.Model.SoftwareVersion.Build(SoftwareVersion.Major, SoftwareVersion.Minor, SoftwareVersion.Revision);
                }

                if (BootloaderVersion != null)
                {
                    lockObj.BootloaderVersion = SharedCore.Model.SoftwareVersion.Build(BootloaderVersion.Major, BootloaderVersion.Minor, BootloaderVersion.Revision);
                }

                // When the JSON value is null, the after-lock level falls back to 220 here, not to
                // the property's initializer of 200.
                lockObj.BatteryLevelDisastrousAfterLockOperation = BatteryLevelDisastrousAfterLockOperation ?? 220;
                // This depends on BatteryLevelCritical having been set above. For example, a null
                // before-lock level with a null critical level gives 210 - 10 = 200, and with a
                // critical level of 230 gives 220.
                lockObj.BatteryLevelDisastrousBeforeLockOperation = BatteryLevelDisastrousBeforeLockOperation ?? lockObj.BatteryLevelCritical - 10;
                lockObj.SupportsBatteryLevelDisastrous = SupportsBatteryLevelDisastrous;
                lockObj.B3FotaSupported = B3FotaSupported;
                lockObj.BatteryStatusCriticalSince = BatteryCriticalSince;
                lockObj.BatteryResistorSupported = BatteryResistorSupported;
                lockObj.MeasuringEnergyCostSupported = MeasuringEnergyCostSupported;
                lockObj.HardwareVersion = HardwareVersion;
                // The integer is handed to EnumUtils.ParseEnum with LockUsage.Door as the default
                // value.
                lockObj.Usage = SharedCore.Helpers.EnumUtils.ParseEnum<LockUsage>(Usage, LockUsage.Door);

                // This reads the flag that was just copied a few lines above, so that copy must
                // stay ahead of this check. When the flag is false, the model's resistor levels
                // are left as they were.
                if (lockObj.BatteryResistorSupported)
                {
                    // A null from the JSON keeps the model's current resistor level instead of
                    // overwriting it.
                    lockObj.ResistorBatteryLevelCritical = ResistorBatteryLevelCritical ?? lockObj.ResistorBatteryLevelCritical;
                    lockObj.ResistorBatteryLevelDisastrous = ResistorBatteryLevelDisastrous ?? lockObj.ResistorBatteryLevelDisastrous;
                }
                return true;
            }
            else
            {
                return false;
            }
        }

        #endregion Mapping

        /// <summary>
        /// Checks the owner ids in a fixed order: location, then key safe, then medicine cabinet,
        /// and the first non-empty one wins. For example, a lock with both LocationId and KeySafeId
        /// set is a LocationLock. With no id set, it is a ClientLock.
        /// </summary>
        private static LockCategoryType LockCategoryResolver(JsonLock s)
        {
            if (!string.IsNullOrEmpty(s.LocationId))
            {
                return LockCategoryType.LocationLock;
            }
            else if (!string.IsNullOrEmpty(s.KeySafeId))
            {
                return LockCategoryType.KeySafeLock;
            }
            else if (!string.IsNullOrEmpty(s.MedicineCabinetId))
            {
                return LockCategoryType.MedicineCabinetLock;
            }
            else
            {
                return LockCategoryType.ClientLock;
            }
        }

        /// <summary>
        /// Without manual wake-up the result is always None. With it, a key safe or medicine
        /// cabinet lock gets Push. Any other lock gets None when its transport is BLE and the
        /// Bluetooth manager supports LE, and Knock otherwise. For example, a manual-wake client
        /// lock over BLE on a device without LE support gets Knock.
        /// </summary>
        internal static LockWakeUpType LockWakeUpResolver(JsonLock s, Bluetooth.Interfaces.IBluetoothManager bluetoothManager)
        {
            if (!string.IsNullOrEmpty(s.KeySafeId) && s.ManualWakeUp)
            {
                return LockWakeUpType.Push;
            }
            else if (!string.IsNullOrEmpty(s.MedicineCabinetId) && s.ManualWakeUp)
            {
                return LockWakeUpType.Push;
            } 
            else if (s.ManualWakeUp)
            {
                return s.Transport == (int)LockTransportType.BLE && bluetoothManager.IsBluetoothLESupported
                    ? LockWakeUpType.None
                    : LockWakeUpType.Knock;
            }
            else
            {
                return LockWakeUpType.None;
            }
        }
    }
}
