/*
 * Keeps a set of granted personal assistance permissions in step with a wrapped assisted-living
 * authorization and a permission manager. The constructor subscribes to change events from both.
 * An authorization change either loads the permissions for the current user and organisation and
 * then calls Authorize, or replaces them with an empty set and calls Unauthorize. A permission
 * change only reloads the flags. Identity and session values come straight from the wrapped
 * authorization.
 */
using System.Threading.Tasks;
using SharedCore.Authorization;
using SharedCore.Exceptions;
using SharedCore.Logging;
using SharedCore.ResourcePermissions;
using SharedCore.ResourcePermissions.Model;
using DalviDex.AssistedLiving.Authorization;

namespace DalviDex.AssistedLiving.PersonalAssistance.Authorization
{
    public class PersonalAssistanceAuthorization : AbstractAuthorization, IPersonalAssistanceAuthorization
    {
        private readonly IAssistedLivingAuthorization assistedLivingAuthorization;
        private readonly IPermissionManager permissionManager;

        #region Managed Authorization IPersonalAssistanceAuthentication interface implementation

        #region public properties

        /// <summary>
        /// Starts uninitialized with all flags false; UnauthorizeResource assigns a new instance
        /// instead of clearing this one, so anyone holding the old reference keeps the old values.
        /// </summary>
        public GrantedPersonalAssistancePermissions Permissions { get; private set; } = new GrantedPersonalAssistancePermissions();

        #endregion


        #endregion

        #region Constructor
        public PersonalAssistanceAuthorization(IAssistedLivingAuthorization assistedLivingAuthorization, IPermissionManager permissionManager)
        {
            this.assistedLivingAuthorization = assistedLivingAuthorization;
            this.assistedLivingAuthorization.AuthorizationChanged += AssistedLivingAuthorization_AuthorizationChanged;
            this.permissionManager = permissionManager;
            this.permissionManager.PermissionsChanged += PermissionManager_PermissionsChanged;
        }
        #endregion Constructor

        #region interface implementation

        public string DeviceId => assistedLivingAuthorization.DeviceId;
        public string CurrentUserId => assistedLivingAuthorization.CurrentUserId;
        public string SessionToken => assistedLivingAuthorization.SessionToken;
        public string CurrentOrganizationId => assistedLivingAuthorization.CurrentOrganizationId;

        #endregion

        #region Resource manager specific functions
        /// <summary>
        /// Reloads the flags in place on the current instance, passing CurrentUserId as the
        /// resource id.
        /// </summary>
        public Task RefreshPremissions() => Permissions.Initialize(permissionManager, assistedLivingAuthorization.CurrentUserId, assistedLivingAuthorization.CurrentOrganizationId);

        /// <summary>
        /// Triggered on permission change
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void PermissionManager_PermissionsChanged(object? sender, System.EventArgs e)
        {
            // The returned task is discarded, so the handler returns before the reload finishes
            // and exceptions from it are not observed here.
            _ = RefreshPremissions();
        }

        /// <summary>
        /// Authorizes this resource
        /// </summary>
        /// <returns></returns>
        private async Task AuthorizeResource()
        {
            // The wrapped authorization's own IsAuthorized state decides, even when the event
            // reports authorized; if it is false, an exception is thrown.
            if (!assistedLivingAuthorization.IsAuthorized)
            {
                throw new SharedCoreException(SharedCore.Exceptions.SharedCoreErrorCode.CannotAuthorizeResource);
            }

            // Flags are filled before Authorize is awaited; if loading throws, Authorize is not
            // called.
            await Permissions.Initialize(permissionManager, assistedLivingAuthorization.CurrentUserId, assistedLivingAuthorization.CurrentOrganizationId);
            await Authorize();
        }

        /// <summary>
        /// Unauthorizes this resource
        /// </summary>
        /// <returns></returns>
        private Task UnauthorizeResource()
        {
            Permissions = new GrantedPersonalAssistancePermissions();

            return Unauthorize();
        }

        #endregion

        #region Authorization Event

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

        #endregion
    }
}
