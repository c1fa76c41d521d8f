/*
 * Internal enum of peer roles, where Unknown is 0x02 rather than 0xFF.
 */
namespace DalviDex.AssistedLiving.DigitalKey.Model
{
    enum PeerRoleType
    {
        Server = 0x00,
        Client = 0x01,
        Unknown= 0x02
    }
}
