/*
 * Keeps the communication permissions in step with the assisted-living login state and with
 * permission changes. The constructor subscribes to AuthorizationChanged on the wrapped
 * authorization and to PermissionsChanged on the permission manager. On login it checks
 * IsAuthorized, loads the three permission flags for the current user and organization, and only
 * then calls the base Authorize with DateTime.MaxValue. On logout it swaps in a fresh, unloaded
 * permission set before calling Unauthorize. Device, user, session and organization values are
 * read live from the wrapped authorization and are not stored here.
 */
using System.Threading.Tasks;
using SharedCore.Authorization;
using SharedCore.Exceptions;
using SharedCore.ResourcePermissions;
using DalviDex.AssistedLiving.Communication.ResourcePermissons;
using DalviDex.AssistedLiving.Authorization;
namespace DalviDex.AssistedLiving.Communication.Authorization
{
    public class CommunicationAuthorization : AbstractAuthorization, ICommunicationAuthorization
    {
        private readonly IAssistedLivingAuthorization assistedLivingAuthorization;
        private readonly IPermissionManager permissionManager;
        /// <summary>
        /// Holds all flags false and IsInitialized false until a login or a refresh loads it.
        /// </summary>
        public GrantedCommunicationPermissions Permissions { get; private set; } = new GrantedCommunicationPermissions();

        public CommunicationAuthorization(IAssistedLivingAuthorization assistedLivingAuthorization, IPermissionManager permissionManager)
        {
            this.assistedLivingAuthorization = assistedLivingAuthorization;
            this.assistedLivingAuthorization.AuthorizationChanged += AssistedLivingAuthorization_AuthorizationChanged;
            this.permissionManager = permissionManager;
            this.permissionManager.PermissionsChanged += PermissionManager_PermissionsChanged;
        }

        public string DeviceId => assistedLivingAuthorization.DeviceId;

        public string CurrentUserId => assistedLivingAuthorization.CurrentUserId;

        public string SessionToken => assistedLivingAuthorization.SessionToken;

        public string CurrentOrganizationId => assistedLivingAuthorization.CurrentOrganizationId;

        public Task RefreshPremissions()
        {
            // Loads into the current Permissions instance in place, so code already holding that
            // instance sees the new flag values.
            return Permissions.Initialize(permissionManager, assistedLivingAuthorization.CurrentUserId, assistedLivingAuthorization.CurrentOrganizationId);
        }
        private void PermissionManager_PermissionsChanged(object sender, System.EventArgs e)
        {
            RefreshPremissions();
        }

        private async Task AuthorizeResource()
        {
            if (!assistedLivingAuthorization.IsAuthorized)
            {
                // Thrown before any permission lookup, so no flags are loaded for a logged-out
                // user.
                throw new SharedCoreException(SharedCore.Exceptions.SharedCoreErrorCode.NotLoggedIn);
            }

            await Permissions.Initialize(permissionManager, assistedLivingAuthorization.CurrentUserId, assistedLivingAuthorization.CurrentOrganizationId);
            
            // Runs after the permissions have been awaited, so the flags are already loaded when
            // the base Authorize is called.
            await Authorize(System.DateTime.MaxValue);
        }

        private Task UnauthorizeResource()
        {
            // Replaces the instance instead of resetting it, so code holding the old object keeps
            // its old flag values.
            Permissions = new GrantedCommunicationPermissions();
            return Unauthorize();
        }

        private async Task AssistedLivingAuthorization_AuthorizationChanged(AuthorizationChangedEventArgs e)
        {
            if (e.IsAuthorized)
            {
                await AuthorizeResource();
            }
            else
            {
                await UnauthorizeResource();
            }
        }
    }
}
