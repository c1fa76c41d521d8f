/*
 * Internal lock command codes with only two members, Lock at 0x1 and Unlock at 0x2.
 */
namespace DalviDex.AssistedLiving.DigitalKey.Sessions
{
    enum AugustLockControlType
    {
        Lock = 0x1,
        Unlock = 0x2,
    }
}
