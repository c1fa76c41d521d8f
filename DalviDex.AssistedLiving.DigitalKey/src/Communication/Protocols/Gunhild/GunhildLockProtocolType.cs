/*
 * Marks a message as a request (0) or a response (1).
 */
namespace DalviDex.AssistedLiving.DigitalKey.Communication.Protocols.Gunhild
{
    enum GunhildLockProtocolType
    {
        REQUEST = 0,
        RESPONSE = 1
    }
}
