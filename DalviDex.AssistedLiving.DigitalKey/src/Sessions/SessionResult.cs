/*
 * Session outcomes where FailedSilently is kept apart from Failed, with implicit values 0 to 3.
 */
namespace DalviDex.AssistedLiving.DigitalKey.Sessions
{
    enum SessionResult
    {
        Successful,
        Failed,
        FailedSilently,
        Unknown
    }
}
