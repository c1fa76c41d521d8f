/*
 * Marks a message as a request, a response or an event.
 */
namespace DalviDex.AssistedLiving.DigitalKey.Communication.Protocols
{
    enum PeerProtocolType
    {
        REQUEST = 0,
        RESPONSE = 1,
        EVENT = 2
    }
}
