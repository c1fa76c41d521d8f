/*
 * States of one inquiry: idle, pending, then successful, failed or timed out.
 */
namespace DalviDex.AssistedLiving.DigitalKey.Communication.Protocols.Harald
{
    enum HaraldLockProtocolState
    {
        IDLE = 0,
        INQUIRY_PENDING = 1,
        INQUIRY_SUCCSESSFUL = 2,
        INQUIRY_FAILED = 3,
        INQUIRY_TIMEOUT = 4
    }
}
