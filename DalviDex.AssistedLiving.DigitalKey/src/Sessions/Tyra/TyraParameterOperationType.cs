/*
 * Internal get/set code for Tyra parameter operations, Get 0 and Set 1.
 */
namespace DalviDex.AssistedLiving.DigitalKey.Sessions.Tyra
{
    enum TyraParameterOperationType
    {
        Get = 0,
        Set = 1
    }
}
