/*
 * Splits the authorization contract in two. ICommonAssistedLivingAuthorization carries the
 * read-only device, session, user and organization ids plus a permission refresh.
 * IAssistedLivingAuthorization adds the names, signing method, tokens, permissions and the login
 * and logout calls. IAssistedLivingAuthorizationImplementation lets a holder expose one such
 * instance.
 */
using System.Threading.Tasks;
using SharedCore.Authorization;
using DalviDex.AssistedLiving.Model;

namespace DalviDex.AssistedLiving.Authorization
{
    public interface IAssistedLivingAuthorization : ICommonAssistedLivingAuthorization
    {
        string ActiveOrganizationName { get; }
        string CurrentLoggedInResourceName { get; }
        bool MustChangePassword { get; set; }
        SigningMethod SigningMethod { get; }
        
        string TwoFactorAuthenticationToken { get; set; }
        GrantedAssistedLivingPermission Permissions { get; }

        Task AuthorizeAssistedLivingResource(Resource resource, Organization organization, string deviceId, string appVersion, string loginSessionToken, string twoFactorAuthenticationToken);
        Task UnauthorizeResource();
    }

    public interface IAssistedLivingAuthorizationImplementation
    {
        IAssistedLivingAuthorization AssistedLiving { get; }
    }

    public interface ICommonAssistedLivingAuthorization : IAbstractAuthorization
    {
        string DeviceId { get; }

        /// <summary>
        /// Read-only through these interfaces even though AssistedLivingAuthorization gives it a
        /// public setter, so only code holding the concrete type can assign it.
        /// </summary>
        string SessionToken { get;}

        string CurrentUserId { get; }

        string CurrentOrganizationId { get; }

        System.Threading.Tasks.Task RefreshPremissions();
    }
}
