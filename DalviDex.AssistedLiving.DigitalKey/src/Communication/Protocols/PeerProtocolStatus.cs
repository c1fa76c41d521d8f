/*
 * Result status codes. IGNORE is 0xFF, apart from the codes 0–2.
 */
namespace DalviDex.AssistedLiving.DigitalKey.Communication.Protocols
{
    enum PeerProtocolStatus
    {
        SUCCESS = 0,
        FAILED = 1,
        UNSUPPORTED = 2,
        IGNORE = 0xFF
    }
}
