/*
 * Error codes for the Tyra lock protocol, numbered without gaps from 0 (no error) to 37. Many
 * numbers match the Gunhild codes, such as 29 door unlocked, 30 door locked and 34 motor running.
 * The same number is not always the same error, though: 10 is NOT_COMPLETE here but BUSY for
 * Gunhild. Gunhild's 39 and 40 have no Tyra member.
 */
namespace DalviDex.AssistedLiving.DigitalKey.Communication.Protocols.Tyra
{
    enum TyraLockProtocolErrorCode
    {
        CMD_ERROR_NO_ERROR = 0,
        CMD_ERROR_NOT_IMPLEMENTED = 1,
        CMD_ERROR_NOT_SUPPORTED = 2,
        CMD_ERROR_TIMEOUT = 3,
        CMD_ERROR_INVALID_VALUE = 4,
        CMD_ERROR_BUFFER_SIZE = 5,
        CMD_ERROR_OUT_OF_BOUNDS = 6,
        CMD_ERROR_EEPROM_WRITE = 7,
        CMD_ERROR_INVALID_CMD = 8,
        CMD_ERROR_INVALID_CRC = 9,
        CMD_ERROR_NOT_COMPLETE = 10,
        CMD_ERROR_NOT_FOUND = 11,
        CMD_ERROR_I2C_NO_ACK = 12,
        CMD_ERROR_EE_CORRUPT_INPUT = 13,
        CMD_ERROR_ACCESS_NOT_FOUND = 14,
        CMD_ERROR_CHKSUM = 15,
        CMD_ERROR_INVALID_CMD_VERSION = 16,
        CMD_ERROR_EE_WRITE_ERROR = 17,
        CMD_ERROR_LOGIN_ERROR = 18,
        CMD_ERROR_INVALID_PARAM = 19,
        CMD_ERROR_INVALID_PUK_CODE = 20,
        CMD_ERROR_INCORRECT_SEED = 21,
        CMD_ERROR_INVALID_KEY_LENGTH = 22,
        CMD_ERROR_NOT_PADDED = 23,
        CMD_ERROR_NO_KEY = 24,
        CMD_ERROR_LOGG_ERROR = 25,
        /// <summary>
        /// Three separate codes distinguish a blocked phone, a blocked user, and both blocked.
        /// </summary>
        CMD_ERROR_BLOCKED_PHONE = 26,
        CMD_ERROR_BLOCKED_USER = 27,
        CMD_ERROR_BLOCKED_PHONE_AND_USER = 28,
        CMD_ERROR_DOOR_UNLOCKED = 29,
        CMD_ERROR_DOOR_LOCKED = 30,
        CMD_ERROR_INCORRECT_SEQUENCEID = 31,
        CMD_ERROR_KEY_EXPIRED = 32,
        CMD_ERROR_NOT_A_VALID_PARAMETER = 33,
        CMD_ERROR_MOTOR_IS_RUNNING = 34,
        CMD_ERROR_BLOCKLIST_TOO_OLD = 35,
        CMD_ERROR_WRONG_CR = 36,
        CMD_ERROR_FILE_TOO_LARGE = 37
    }
}
