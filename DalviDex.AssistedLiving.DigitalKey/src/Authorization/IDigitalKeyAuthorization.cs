/*
 * Exposes the user's digital-key permission flags together with the shared identity and
 * authorization contracts.
 */
using DalviDex.AssistedLiving.Authorization;
using SharedCore.Authorization;

namespace DalviDex.AssistedLiving.DigitalKey.Authorization
{
    public interface IDigitalKeyAuthorization : ICommonAssistedLivingAuthorization, IAbstractAuthorization
    {
        GrantedDigitalKeyPermission Permissions { get; }
    }
}
