/*
 * Lock entity describing a lock's wake-up, protocol, transport, hardware traits, battery
 * thresholds and firmware versions, and reporting itself as the Lock object type.
 */
using System;
using SharedCore.Logging;
using SharedCore.Model;

namespace DalviDex.AssistedLiving.DigitalKey.Model
{
    public class Lock : RenritoObject
    {
        public LockWakeUpType WakeUp { get; set; }
        public LockCategoryType Category { get; set; }
        public LockProtocolType Protocol { get; set; }
        public LockTransportType Transport { get; set; }
        public LockUsage Usage { get; set; }
        public bool BatteryPowered { get; set; }
        public bool ManualWakeUp { get; set; }
        public bool UnlockOnly { get; set; }
        public bool Latchbolt { get; set; }
        public bool RequiresLiftedDoorHandleBeforeLocking { get; set; }
        public bool SluggishDoor { get; set; }
        public int BatteryDepassivationLevel { get; set; }
        /// <summary>
        /// Only code inside the assembly can update the last battery status; outside callers can
        /// only read it.
        /// </summary>
        public BatteryStatus LastKnownBatteryStatus { get; internal set; }
        public DateTime? BatteryStatusCriticalSince { get; set; }
        /// <summary>
        /// The critical and disastrous thresholds start with these defaults until overwritten; the
        /// resistor pair is kept separate from the plain battery level.
        /// </summary>
        public int BatteryLevelCritical { get; set; } = 210;
        public int ResistorBatteryLevelCritical { get; set; } = 6300;
        public int ResistorBatteryLevelDisastrous { get; set; } = 6000;
        /// <summary>
        /// The disastrous before and after thresholds, and the flag saying whether they apply, are
        /// assembly-internal, unlike the public critical thresholds.
        /// </summary>
        internal int BatteryLevelDisastrousBeforeLockOperation { get; set; }
        internal int BatteryLevelDisastrousAfterLockOperation { get; set; }
        internal bool SupportsBatteryLevelDisastrous { get; set; }
        internal string DiscoveredIdentifier { get; set; } = string.Empty;
        internal string SecondaryDeviceAddress { get; set; } = string.Empty;
        /// <summary>
        /// Version objects are created up front, so they are not null unless a caller assigns null.
        /// </summary>
        public SoftwareVersion SoftwareVersion { get; set; } = new SoftwareVersion();
        public SoftwareVersion BootloaderVersion { get; set; } = new SoftwareVersion();
        public string HardwareVersion { get; set; } = string.Empty;
        public bool B3FotaSupported { get; set; }
        public bool BatteryResistorSupported { get; set; }
        public bool MeasuringEnergyCostSupported { get; set; }
        
        public override RenritoObjectType GetRenritoObjectType()
        {
            return RenritoObjectType.Lock;
        }
    }
}
