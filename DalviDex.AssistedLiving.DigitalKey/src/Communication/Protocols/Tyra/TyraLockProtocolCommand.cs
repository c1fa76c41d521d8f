/*
 * Command byte values for the Tyra lock protocol. The ordinary commands run from 0x01 up to
 * CMD_ERROR at 0x70. The B3 FOTA transfer uses 0x71–0x75, numbered in the sequence start sync,
 * request data, complete transfer, apply firmware, with get storage size last.
 */
namespace DalviDex.AssistedLiving.DigitalKey.Communication.Protocols.Tyra
{
    enum TyraLockProtocolCommand
    {
        CMD_LOGIN = 0x01,
        CMD_BLOCKLIST_TIMESTAMP = 0x02,
        CMD_CREATE_BLOCKLIST = 0x03,
        CMD_AUTHENTICATE = 0x10,
        CMD_GET_DURATION_TIMER = 0x11,
        CMD_CONTROL_LOCK = 0x20,
        CMD_SET_PARAMETERS = 0x21,
        CMD_GET_PARAMETERS = 0x22,
        CMD_GET_LOG = 0x23,
        CMD_BOOTLOAD = 0x24,
        CMD_LOGOUT = 0x25,
        CMD_GET_TS_SERVER = 0x26,
        CMD_LOCK_DURATION_COUNT = 0x27,
        CMD_GET_BLOCKLIST = 0x28,
        CMD_REGISTRATION = 0x29,
        CMD_GET_LOCK_DATA = 0x2A,
        CMD_GET_COUNTERS = 0x2B,
        CMD_GET_PROPERTIES = 0x2C,
        CMD_GET_PRODUCTION_DATA = 0x30,
        CMD_PRODUCTION_TEST = 0x31,
        CMD_GET_BT2_ADDR = 0x32,
        CMD_BOOTLOAD_BLE = 0x33,
        CMD_SET_SERIAL = 0x34,
        /// <summary>
        /// The values jump from 0x34 to 0x40 here and from 0x45 to 0x60 below, so the unused codes
        /// in between have no member.
        /// </summary>
        CMD_DO_REFERENCE = 0x40,
        CMD_GET_DEBUG_INFO = 0x41,
        CMD_ENABLE_BUTTON = 0x42,
        CMD_DISABLE_BUTTON = 0x43,
        CMD_FACTORY_RESET = 0x44,
        CMD_GET_BOOTLOADER_VERSION = 0x45,
        CMD_GET_TEST_DATA = 0x60,
        /// <summary>
        /// This is a command code and is unrelated to the TyraLockProtocolErrorCode values.
        /// </summary>
        CMD_ERROR = 0x70,

        // Start transfer of file
        CMD_B3FOTA_START_SYNC = 0x71,

        // Request data
        CMD_B3FOTA_REQUEST_DATA = 0x72,

        // Complete file transfer
        CMD_B3FOTA_TRANSFER_COMPLETE = 0x73,

        // Apply transferd firmware
        CMD_B3FOTA_APPLY_FIRMWARE = 0x74,

        // Get status & storage size
        CMD_B3FOTA_GET_STORAGE_SIZE = 0x75
    }
}
