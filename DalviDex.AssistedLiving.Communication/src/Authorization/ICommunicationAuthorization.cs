/*
 * Extends the shared assisted-living authorization with read-only access to the granted
 * communication permissions.
 */
using DalviDex.AssistedLiving.Authorization;

namespace DalviDex.AssistedLiving.Communication.Authorization
{
    public interface ICommunicationAuthorization : ICommonAssistedLivingAuthorization
    {
        GrantedCommunicationPermissions Permissions { get; }
    }
}
