/*
 * Internal Tyra lock command codes from 0x1 to 0x4, with no member at zero.
 */
namespace DalviDex.AssistedLiving.DigitalKey.Sessions.Tyra
{
    enum TyraLockControlType
    {
        Lock = 0x1,
        Unlock = 0x2,
        Arrive = 0x3, 
        Leave = 0x4
    }
}
