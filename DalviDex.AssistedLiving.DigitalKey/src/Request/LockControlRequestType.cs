/*
 * Lists the lock operations a request can ask for, with implicit values 0 to 3.
 */
namespace DalviDex.AssistedLiving.DigitalKey.Request
{
    public enum LockControlRequestType
    {
        Lock,
        Unlock,
        Arrive,
        Depart
    }
}
