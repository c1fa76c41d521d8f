/*
 * Public get/set choice for lock parameter requests, with implicit values 0 and 1.
 */
namespace DalviDex.AssistedLiving.DigitalKey.Request
{
    public enum LockParametersRequestType
    {
        Get,
        Set
    }
}
