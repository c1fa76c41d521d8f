/*
 * Command byte values for the Harald lock protocol, listed out of numeric order. ACK is 0x80 and
 * NACK is 0x7F. All the other commands fall between 0x11 and 0x49.
 */
namespace DalviDex.AssistedLiving.DigitalKey.Communication.Protocols.Harald
{
    enum HaraldLockProtocolCommand
    {
        PDU_ACK = 0x80,                  //acknowledge

        // GLOBAL
        PDU_LOGIN = 0x19,                  //login
        PDU_READ_MEM = 0x37,                  //read eeprom
        PDU_WRITE_MEM = 0x36,                  //write eprom

        // REJECT
        PDU_NACK = 0x7F,                  //not acknowledge

        PDU_SW_VERSION = 0x11,
        PDU_SET_TIME = 0x1D,

        PDU_GET_PARAMETER = 0x2F,
        PDU_HEARTBEAT = 0x42,
        PDU_KEYLIST_COMMIT = 0x43,
        PDU_LOGOUT = 0x44,
        PDU_BOOTLOADER = 0x45,
        PDU_CONTROL_LOCK_DELAYED = 0x46,
        PDU_PASSTHRU_OFFLINE_REQ = 0x47,
        PDU_PASSTHRU_CHAL = 0x48,
        PDU_PASSTHRU_RESP = 0x49
    }
}
