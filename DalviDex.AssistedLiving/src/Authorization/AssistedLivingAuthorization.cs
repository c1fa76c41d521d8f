/*
 * Holds the logged-in resource, its active organization and the session data (device id, session
 * and two-factor tokens, must-change-password flag) on top of the shared base authorization. It
 * exposes them as properties that read as empty, or Unkown, unless the base reports IsAuthorized.
 * AuthorizeAssistedLivingResource fills this state, loads the granted permissions and then calls
 * the base Authorize. UnauthorizeResource clears it all and calls the base Unauthorize. The
 * Permissions object is filled in place by GrantedAssistedLivingPermission.Initialize, both at
 * login and whenever the permission manager raises PermissionsChanged.
 */
using System;
using System.Threading.Tasks;
using SharedCore.Authorization;
using SharedCore.Logging;
using DalviDex.AssistedLiving.Model;

namespace DalviDex.AssistedLiving.Authorization
{
    public class AssistedLivingAuthorization : AbstractAuthorization, IAssistedLivingAuthorization
    {
        private const string DEBUG_TAG = nameof(AssistedLivingAuthorization);

        /// <summary>
        /// Set only by AuthorizeAssistedLivingResource and reset to null by UnauthorizeResource;
        /// the identity getters read through it.
        /// </summary>
        private Model.Resource loggedInResource;
        private Model.Organization activeOrganization;

        /// <summary>
        /// Source of every permission check; the constructor subscribes to its PermissionsChanged
        /// event for the lifetime of this object.
        /// </summary>
        protected readonly SharedCore.ResourcePermissions.IPermissionManager permissionManager;

        public string DeviceId { get; private set; } = string.Empty;
        public string SessionToken { get; set; } = string.Empty;
        /// <summary>
        /// Logout replaces this with a new instance, so a caller holding the old reference keeps
        /// the old flags. A refresh instead updates the current instance in place.
        /// </summary>
        public GrantedAssistedLivingPermission Permissions { get; private set; } = new GrantedAssistedLivingPermission();
        public string TwoFactorAuthenticationToken { get; set; } = string.Empty;


        public AssistedLivingAuthorization(SharedCore.ResourcePermissions.IPermissionManager permissionManager)
        {
            this.permissionManager = permissionManager;
            this.permissionManager.PermissionsChanged += PermissionManager_PermissionsChanged;
        }

        /// <summary>
        /// Needs both IsAuthorized and a stored resource, so between logout and the next login it
        /// yields an empty string rather than an old id.
        /// </summary>
        public string CurrentUserId
        {
            get
            {
                if(IsAuthorized && loggedInResource != null)
                {
                    return loggedInResource.ObjectId;
                }
                return string.Empty;
            }
        }

        public string CurrentLoggedInResourceName
        {
            get
            {
                if(IsAuthorized && loggedInResource != null)
                {
                    return loggedInResource.Fullname;
                }
                return string.Empty;
            }
        }

        public string ActiveOrganizationName
        {
            get
            {
                if(IsAuthorized && activeOrganization != null)
                {
                    return activeOrganization.Name;
                }
                return string.Empty;
            }
        }

        public string CurrentOrganizationId
        {
            get
            {
                if (IsAuthorized && activeOrganization != null)
                {
                    return activeOrganization.ObjectId;
                }
                return string.Empty;
            }
        }

        /// <summary>
        /// Queries with CurrentUserId and CurrentOrganizationId, which are empty while not
        /// authorized, so a refresh at that time asks the permission manager about empty ids.
        /// </summary>
        public Task RefreshPremissions()
        {
            return Permissions.Initialize(permissionManager, CurrentUserId, CurrentOrganizationId);
        }

        public bool MustChangePassword { get; set; }

        /// <summary>
        /// Falls back to Unkown when there is no authorized resource, the same rule the string
        /// getters apply with an empty string.
        /// </summary>
        public SigningMethod SigningMethod
        {
            get
            {
                if (IsAuthorized && loggedInResource != null)
                {
                    return loggedInResource.AssistanceSigningMethod;
                }
                return SigningMethod.Unkown;
            }
        }

        /// <summary>
        /// Throws ArgumentNullException for a null resource or organization before any state is
        /// changed.
        /// </summary>
        public virtual async Task AuthorizeAssistedLivingResource(Resource resource, Organization organization, string deviceId, string appVersion, string loginSessionToken, string twoFactorAuthenticationToken)
        {
            if (resource == null)
            {
                throw new ArgumentNullException($"{nameof(Resource)} cannot be null.");
            }
            if (organization == null)
            {
                throw new ArgumentNullException($"{nameof(Organization)} cannot be null.");
            }


            Logger.Info(DEBUG_TAG, $"Authorizing resource {resource.ObjectId}", nameof(AuthorizeAssistedLivingResource), 92);

            // A null or blank token leaves the previous SessionToken in place.
            if (loginSessionToken != null && !string.IsNullOrWhiteSpace(loginSessionToken))
            {
                SessionToken = loginSessionToken;
            }

            loggedInResource = resource;
            activeOrganization = organization;
            DeviceId = deviceId;
            // Unlike SessionToken, the device id and two-factor token are overwritten even when
            // null.
            TwoFactorAuthenticationToken = twoFactorAuthenticationToken;
            MustChangePassword = resource.MustChangePassword;

            // Uses the passed ids directly rather than CurrentUserId and CurrentOrganizationId,
            // whose values depend on IsAuthorized. If the permission query throws, the base
            // Authorize below is never reached.
            await Permissions.Initialize(permissionManager, resource.ObjectId, organization.ObjectId);

            await Authorize(DateTime.MaxValue);
        }

        public async Task UnauthorizeResource()
        {
            Logger.Info(DEBUG_TAG, $"Unauthorizing resource {loggedInResource?.ObjectId}", nameof(UnauthorizeResource), 109);
            
            loggedInResource = null;
            activeOrganization = null;
            DeviceId = string.Empty;
            SessionToken = string.Empty;
            TwoFactorAuthenticationToken = string.Empty;
            MustChangePassword = false;

            // A fresh instance has IsInitialized and every flag false.
            Permissions = new GrantedAssistedLivingPermission();
            
            await Unauthorize();
        }

        private void PermissionManager_PermissionsChanged(object sender, EventArgs e)
        {
            // Starts the reload without awaiting it, so the handler returns before the new flags
            // are set.
            RefreshPremissions();
        }
    }
}
