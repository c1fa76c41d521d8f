/*
 * Lock command codes matching the Gunhild and Tyra sets: Lock 0x1 through Leave 0x4.
 */
namespace DalviDex.AssistedLiving.DigitalKey.Sessions.Harald
{
    enum HaraldLockControlType
    {
        Lock = 0x1,
        Unlock = 0x2,
        Arrive = 0x3,
        Leave = 0x4
    }
}
