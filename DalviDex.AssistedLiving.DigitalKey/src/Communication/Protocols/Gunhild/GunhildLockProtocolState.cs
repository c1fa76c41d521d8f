/*
 * States of one request: idle, awaiting a reply, then success, failure or timeout.
 */
namespace DalviDex.AssistedLiving.DigitalKey.Communication.Protocols.Gunhild
{
    enum GunhildLockProtocolState
    {
        IDLE = 0,
        PENDING_RESPONSE = 1,
        SUCCESS = 2,
        FAILED = 3,
        TIMEOUT = 4
    }
}
