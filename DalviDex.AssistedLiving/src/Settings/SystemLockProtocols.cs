/*
 * System lock protocol choices: Tyra (0), Mixed (1) and Unkown at 255.
 */
namespace DalviDex.AssistedLiving.Settings
{
    public enum SystemLockProtocols
    {
        Tyra,
        Mixed,
        Unkown = 255
    }
}
