/*
 * Copies a Lock domain model into one SQLite row and back. MapFromModel fills the row from a Lock
 * before a write, and MapToModel copies a row into a Lock instance the caller has already created.
 * Both pass through SQLiteRenritoObject and its identifiable base first, so a lock row also
 * carries the device address, serial number, description and disconnected flag. The software and
 * bootloader versions are each split into three integer columns and rebuilt with
 * SoftwareVersion.Build on the way back.
 */
namespace DalviDex.AssistedLiving.DigitalKey.Storage.Model.SQLite
{
    using System;
    using SharedCore.Model;
    using global::SQLite;
    using DalviDex.AssistedLiving.DigitalKey.Model;

    /// <summary>
    /// Each mapping method runs three levels in order: identifiable base, then the Renrito columns,
    /// then the lock columns below. Any level that returns false stops the chain.
    /// </summary>
    internal class SQLiteLock : SQLiteRenritoObject
    {
        /// <summary>
        /// These string constants let hand-written queries name the table and columns; when
        /// renaming a [Column] name, update the matching constant so those queries keep finding it.
        /// </summary>
        internal static readonly string TABLE_NAME = "Locks";

        internal static readonly string COLUMN_LOCK_MODEL = "Model";

        internal static readonly string COLUMN_LOCK_WAKEUP = "WakeUp";

        internal static readonly string COLUMN_LOCK_PROTOCOL = "Protocol";

        internal static readonly string COLUMN_LOCK_TRANSPORT = "Transport";

        internal static readonly string COLUMN_LOCK_DISCOVERED_IDENTIFIER = "DiscoveredIdentifier";

        internal static readonly string COLUMN_LOCK_SECONDARY_DEVICE_ADDRESS = "SecondaryDeviceAddress";

        internal static readonly string COLUMN_LOCK_BATTERY_POWERED = "BatteryPowered";

        internal static readonly string COLUMN_LOCK_MANUAL_WAKEUP = "ManualWakeUp";

        internal static readonly string COLUMN_LOCK_UNLOCK_ONLY = "UnlockOnly";

        internal static readonly string COLUMN_LOCK_LATCHBOLT = "Latchbolt";

        internal static readonly string COLUMN_LOCK_SOFTWARE_VERSION_MAJOR = "SoftwareVersionMajor";

        internal static readonly string COLUMN_LOCK_SOFTWARE_VERSION_MINOR = "SoftwareVersionMinor";

        internal static readonly string COLUMN_LOCK_SOFTWARE_VERSION_REVISION = "SoftwareVersionRevision";

        [Column("SecondaryDeviceAddress")]
        public string SecondaryDeviceAddress { get; set; } = string.Empty;

        [Column("DiscoveredIdentifier")]
        public string DiscoveredIdentifier { get; set; } = string.Empty;

        /// <summary>
        /// sqlite-net stores enum properties such as this one as integers by default, so
        /// renumbering or reordering enum members changes what existing rows mean.
        /// </summary>
        [Column("WakeUp")]
        public LockWakeUpType WakeUp { get; set; }

        [Column("Category")]
        public LockCategoryType Category { get; set; }

        [Column("Protocol")]
        public LockProtocolType Protocol { get; set; }

        [Column("Transport")]
        public LockTransportType Transport { get; set; }

        [Column("BatteryPowered")]
        public bool BatteryPowered { get; set; }

        [Column("ManualWakeUp")]
        public bool ManualWakeUp { get; set; }

        [Column("UnlockOnly")]
        public bool UnlockOnly { get; set; }

        [Column("Latchbolt")]
        public bool Latchbolt { get; set; }

        [Column("RequiresLiftedDoorHandleBeforeLocking")]
        public bool RequiresLiftedDoorHandleBeforeLocking { get; set; }

        [Column("SluggishDoor")]
        public bool SluggishDoor { get; set; }

        [Column("SoftwareVersionMajor")]
        public int SoftwareVersionMajor { get; set; }

        [Column("SoftwareVersionMinor")]
        public int SoftwareVersionMinor { get; set; }

        [Column("SoftwareVersionRevision")]
        public int SoftwareVersionRevision { get; set; }

        [Column("BatteryDepassivationLevel")]
        public int BatteryDepassivationLevel { get; set; }

        /// <summary>
        /// A row built without MapFromModel holds 210 here; MapFromModel always replaces it with
        /// the model's own BatteryLevelCritical.
        /// </summary>
        [Column("BatteryLevelCritical")]
        public int BatteryLevelCritical { get; set; } = 210;

        /// <summary>
        /// The stored column name differs from the property name, so raw queries must use
        /// "AcuteBatteryStatusBeforeLockOperation", not the property name.
        /// </summary>
        [Column("AcuteBatteryStatusBeforeLockOperation")]
        public int BatteryLevelDisastrousBeforeLockOperation { get; set; }

        /// <summary>
        /// As above, the column is "AcuteBatteryStatusAfterLockOperation" while the property uses
        /// the Disastrous wording.
        /// </summary>
        [Column("AcuteBatteryStatusAfterLockOperation")]
        public int BatteryLevelDisastrousAfterLockOperation { get; set; }

        /// <summary>
        /// The column name string is spelled exactly as written here; a query that types it
        /// differently will not match this column.
        /// </summary>
        [Column("SuppportsAcuteBatteryStatus")]
        public bool SupportsBatteryLevelDisastrous { get; set; }

        [Column("LastKnownBatteryStatus")]
        public BatteryStatus LastKnownBatteryStatus { get; set; }

        /// <summary>
        /// The column is named "B3FotaFirmwareDistributionSupported" although the property is
        /// B3FotaSupported.
        /// </summary>
        [Column("B3FotaFirmwareDistributionSupported")]
        public bool B3FotaSupported { get; set; }

        [Column("BootloaderVersionMajor")]
        public int BootloaderVersionMajor { get; set; }

        [Column("BootloaderVersionMinor")]
        public int BootloaderVersionMinor { get; set; }

        [Column("BootloaderVersionRevision")]
        public int BootloaderVersionRevision { get; set; }

        /// <summary>
        /// Nullable, so a lock that has no recorded time keeps null through both mapping
        /// directions.
        /// </summary>
        [Column("BatteryStatusCriticalSince")]
        public DateTime? BatteryStatusCriticalSince { get; set; }

        [Column("ResistorBatteryLevelCritical")]
        public int ResistorBatteryLevelCritical { get; set; }

        [Column("ResistorBatteryLevelDisastrous")]
        public int ResistorBatteryLevelDisastrous { get; set; }

        [Column("BatteryResistorSupported")]
        public bool BatteryResistorSupported { get; set; }

        [Column("MeasuringEnergyCostSupported")]
        public bool MeasuringEnergyCostSupported { get; set; }

        [Column("HardwareVersion")]
        public string HardwareVersion { get; set; } = string.Empty;

        [Column("Usage")]
        public LockUsage Usage { get; set; }

        /// <summary>
        /// Fills this row from a Lock. It returns false if the base chain fails or the object is
        /// not a Lock, and true only after every lock column has been copied.
        /// </summary>
        public override bool MapFromModel(object modelObject)
        {
            if (base.MapFromModel(modelObject) == false)
            {
                return false;
            } 

            // If the cast yields null, the method returns false, but the base levels have already
            // copied their columns into this row.
            Lock lockObject = modelObject as Lock;
            if (lockObject != null)
            {
                WakeUp = lockObject.WakeUp;
                Category = lockObject.Category;
                Protocol = lockObject.Protocol;
                Transport = lockObject.Transport;
                RequiresLiftedDoorHandleBeforeLocking = lockObject.RequiresLiftedDoorHandleBeforeLocking;
                SluggishDoor = lockObject.SluggishDoor;
                BatteryDepassivationLevel = lockObject.BatteryDepassivationLevel;
                SecondaryDeviceAddress = lockObject.SecondaryDeviceAddress;
                DiscoveredIdentifier = lockObject.DiscoveredIdentifier;
                BatteryPowered = lockObject.BatteryPowered;
                ManualWakeUp = lockObject.ManualWakeUp;
                UnlockOnly = lockObject.UnlockOnly;
                Latchbolt = lockObject.Latchbolt;
                // The constructor default of 210 is overwritten here even when the model's value
                // is 0.
                BatteryLevelCritical = lockObject.BatteryLevelCritical;
                // Version objects are flattened into three columns, for example 2.5.1 becomes
                // Major 2, Minor 5, Revision 1.
                SoftwareVersionMajor = lockObject.SoftwareVersion.Major;
                SoftwareVersionMinor = lockObject.SoftwareVersion.Minor;
                SoftwareVersionRevision = lockObject.SoftwareVersion.Revision;
                BatteryLevelDisastrousAfterLockOperation = lockObject.BatteryLevelDisastrousAfterLockOperation;
                BatteryLevelDisastrousBeforeLockOperation = lockObject.BatteryLevelDisastrousBeforeLockOperation;
                SupportsBatteryLevelDisastrous = lockObject.SupportsBatteryLevelDisastrous;
                LastKnownBatteryStatus = lockObject.LastKnownBatteryStatus;
                B3FotaSupported = lockObject.B3FotaSupported;
                // The bootloader version is flattened in the same three-part way as the software
                // version.
                BootloaderVersionMajor = lockObject.BootloaderVersion.Major;
                BootloaderVersionMinor = lockObject.BootloaderVersion.Minor;
                BootloaderVersionRevision = lockObject.BootloaderVersion.Revision;
                BatteryStatusCriticalSince = lockObject.BatteryStatusCriticalSince;
                ResistorBatteryLevelCritical = lockObject.ResistorBatteryLevelCritical;
                ResistorBatteryLevelDisastrous = lockObject.ResistorBatteryLevelDisastrous;
                BatteryResistorSupported = lockObject.BatteryResistorSupported;
                MeasuringEnergyCostSupported = lockObject.MeasuringEnergyCostSupported;
                HardwareVersion = lockObject.HardwareVersion;
                Usage = lockObject.Usage;
                return true;
            }
            return false;
        }

        /// <summary>
        /// Copies this row into an existing Lock; the caller owns the instance and gets true only
        /// when every lock property was written.
        /// </summary>
        public override bool MapToModel(object modelObject)
        {
            if (base.MapToModel(modelObject) == false)
            {
                return false;
            } 

            // A non-Lock argument returns false after the base levels have already written their
            // properties into it.
            Lock lockObject = modelObject as Lock;
            if (lockObject != null)
            {
                lockObject.WakeUp = this.WakeUp;
                lockObject.Category = this.Category;
                lockObject.Protocol = this.Protocol;
                lockObject.Transport = this.Transport;
                lockObject.RequiresLiftedDoorHandleBeforeLocking = this.RequiresLiftedDoorHandleBeforeLocking;
                lockObject.SluggishDoor = this.SluggishDoor;
                lockObject.BatteryDepassivationLevel = this.BatteryDepassivationLevel;
                lockObject.SecondaryDeviceAddress = this.SecondaryDeviceAddress;
                lockObject.DiscoveredIdentifier = this.DiscoveredIdentifier;
                lockObject.BatteryPowered = this.BatteryPowered;
                lockObject.ManualWakeUp = this.ManualWakeUp;
                lockObject.UnlockOnly = this.UnlockOnly;
                lockObject.Latchbolt = this.Latchbolt;
                lockObject.BatteryLevelCritical = this.BatteryLevelCritical;
                // The int columns are cast to uint to rebuild the version, so 2, 5 and 1 read back
                // as version 2.5.1.
                lockObject.SoftwareVersion = SoftwareVersion.Build(
                    (uint)this.SoftwareVersionMajor, (uint)this.SoftwareVersionMinor, (uint)this.SoftwareVersionRevision);
                lockObject.BatteryLevelDisastrousAfterLockOperation = this.BatteryLevelDisastrousAfterLockOperation;
                lockObject.BatteryLevelDisastrousBeforeLockOperation = this.BatteryLevelDisastrousBeforeLockOperation;
                lockObject.SupportsBatteryLevelDisastrous = this.SupportsBatteryLevelDisastrous;
                lockObject.LastKnownBatteryStatus = this.LastKnownBatteryStatus;
                lockObject.B3FotaSupported = this.B3FotaSupported;
                // The bootloader version is rebuilt from its three columns with the same uint
                // casts.
                lockObject.BootloaderVersion = SoftwareVersion.Build(
                    (uint)this.BootloaderVersionMajor, (uint)this.BootloaderVersionMinor, (uint)this.BootloaderVersionRevision);
                // SpecifyKind only relabels the value as UTC and does not shift the clock, so a
                // stored 08:00 reads back as 08:00 UTC. A null value stays null.
                lockObject.BatteryStatusCriticalSince = this.BatteryStatusCriticalSince != null ? DateTime.SpecifyKind(this.BatteryStatusCriticalSince.Value, DateTimeKind.Utc) : this.BatteryStatusCriticalSince;
                lockObject.ResistorBatteryLevelCritical = this.ResistorBatteryLevelCritical;
                lockObject.ResistorBatteryLevelDisastrous = this.ResistorBatteryLevelDisastrous;
                lockObject.BatteryResistorSupported = this.BatteryResistorSupported;
                lockObject.MeasuringEnergyCostSupported = this.MeasuringEnergyCostSupported;
                lockObject.HardwareVersion = this.HardwareVersion;
                lockObject.Usage = this.Usage;
                return true;
            }
            return false;
        }
    }
}
