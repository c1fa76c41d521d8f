/*
 * Lists connection outcomes and keeps cancellation apart from failure, with implicit values 0 to
 * 2.
 */
using SharedCore;
using DalviDex.AssistedLiving.DigitalKey.Model;

namespace DalviDex.AssistedLiving.DigitalKey.Sessions
{
    public enum ConnectionResult
    {
        Successfull,
        Failed,
        Canceled
    }
}
