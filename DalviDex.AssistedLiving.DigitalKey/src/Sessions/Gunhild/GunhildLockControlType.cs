/*
 * Internal lock command codes from 0x1 to 0x4. No member is zero, so a default value matches no
 * command.
 */
namespace DalviDex.AssistedLiving.DigitalKey.Sessions.Gunhild
{
    enum GunhildLockControlType
    {
        Lock = 0x1,
        Unlock = 0x2,
        Arrive = 0x3,
        Leave = 0x4
    }
}
