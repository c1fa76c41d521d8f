/*
 * Internal get/set code for Harald parameter operations, Get 0 and Set 1.
 */
namespace DalviDex.AssistedLiving.DigitalKey.Sessions.Harald
{
    enum HaraldParameterOperationType
    {
        Get = 0,
        Set = 1
    }
}
