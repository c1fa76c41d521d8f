/*
 * States of one request: idle, pending, then successful, failed or timed out.
 */
namespace DalviDex.AssistedLiving.DigitalKey.Communication.Protocols
{
    enum PeerProtocolState
    {
        IDLE = 0,
        REQUEST_PENDING = 1,
        REQUEST_SUCCSESSFUL = 2,
        REQUEST_FAILED = 3,
        REQUEST_TIMEOUT = 4
    }
}
