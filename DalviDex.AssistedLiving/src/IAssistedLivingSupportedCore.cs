/*
 * Extends the shared core contract with the AssistedLivingManager, calls that turn the screen lock
 * on or off, and a check for whether it should be active.
 */
using System.Threading.Tasks;
using SharedCore;

namespace DalviDex.AssistedLiving
{
    public interface IAssistedLivingSupportedCore : ISharedCore
    {
        AssistedLivingManager AssistedLivingManager { get; }

        Task ActivateScreenLockInternal();

        Task InactivateScreenLockInternal();

        bool ShouldApplicationLockBeActive();
    }
}
