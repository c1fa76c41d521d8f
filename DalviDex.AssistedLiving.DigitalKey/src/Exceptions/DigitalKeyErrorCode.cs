/*
 * Numeric codes for digital-key failures. Numbering starts at 60 and leaves 69–70, 77–99, 115–130
 * and 135–254 unused, and Unknown is 255. Casting an arbitrary int to this enum can therefore
 * produce an unnamed value.
 */
namespace DalviDex.AssistedLiving.DigitalKey.Exceptions
{
    public enum DigitalKeyErrorCode
    {
        /// <summary>
        /// Codes 60–76 are mostly Bluetooth and lock-protocol failures.
        /// </summary>
        DeviceDontSupportLockTransport = 60,
        BluetoothConnectionFailed = 61,
        BluetoothConnectionLost = 62,
        InstallBlacklistFailed = 63,
        BluetoothCommandTimeout = 64,
        BluetoothLockControlEventFailed = 65,
        BluetoothWriteFailed = 66,
        BluetoothReadFailed = 67,
        DeviceDontSupportBluetoothTagTransport = 68,
        DeviceDontSupportLockProtocol = 71,
        BluetoothLockControlUnlockFailed = 72,
        BluetoothLockControlLockFailed = 73,
        BluetoothLockControlFailed = 74,
        BluetoothCommandNotSupported = 75,
        BluetoothInvalidCommand = 76,
        MissingLock = 100,
        MissingAccess = 101,
        NoAvaiblePassthru = 102,
        LockOperationPermissionMissing = 103,
        LockBatteryCriticalForTooLong = 104,
        SuppliedSerialNumberIncorrect = 105,
        LegacyFirmwareUpgradeFailed = 106,
        FailedSettingBootMode = 107,
        FirmwareUpgradeNotSupported = 108,
        FirmwareFileNotAvailable = 109,
        FirmwareFileNotSupported = 110,
        MissingAccessByLockAccessSchedule = 111,
        MissingAccessByLockAccessScheduleTimeValidationFailed = 112,
        IncompatibleLockTransport = 113,
        B3FotaFirmwareUpgradeFailed = 114,
        LockControlCancelled = 131,
        FirmwareUpgradeFailed = 132,
        BluetoothDeviceNotFound = 133,
        ObjectNotFound = 134,
        Unknown = 255
    }
}
