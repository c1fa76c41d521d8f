/*
 * Error codes for the Gunhild lock protocol. The numbering has gaps, so values such as 6, 7 or 11
 * have no member and cast to this enum as bare numbers.
 */
namespace DalviDex.AssistedLiving.DigitalKey.Communication.Protocols.Gunhild
{
    enum GunhildLockProtocolErrorCode
    {
        /// <summary>
        /// Zero means success; every other value is an error.
        /// </summary>
        CMD_ERROR_NO_ERROR = 0,
        CMD_ERROR_NOT_IMPLEMENTED = 1,
        CMD_ERROR_NOT_SUPPORTED = 2,
        CMD_ERROR_TIMEOUT = 3,
        CMD_ERROR_INVALID_VALUE = 4,
        CMD_ERROR_BUFFER_SIZE = 5,
        CMD_ERROR_INVALID_CMD = 8,
        CMD_ERROR_CRC = 9,
        CMD_ERROR_BUSY = 10,
        CMD_ERROR_EE_CORRUPT_INPUT = 13,
        CMD_ERROR_INVALID_CMD_VERSION = 16,
        CMD_ERROR_EE_WRITE_ERROR = 17,
        CMD_ERROR_INVALID_PARAM = 19,
        CMD_ERROR_NO_KEY = 24,
        CMD_ERROR_LOGG_ERROR = 25,
        CMD_ERROR_DOOR_UNLOCKED = 29,
        CMD_ERROR_DOOR_LOCKED = 30,
        CMD_ERROR_MOTOR_IS_RUNNING = 34,
        CMD_ERROR_BAD_BATTERY = 39,
        CMD_MOTOR_ERROR = 40
    }
}
