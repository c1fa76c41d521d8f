/*
 * Internal enum that chooses between the two listed ways of cleaning up a session.
 */
namespace DalviDex.AssistedLiving.DigitalKey.Sessions
{
    enum SessionCleanupBehaviour {
        Gracefully,
        BruteForce
    }
}
