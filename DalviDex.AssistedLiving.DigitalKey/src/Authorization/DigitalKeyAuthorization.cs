/*
 * Keeps a set of digital-key permission flags in step with the assisted-living sign-in state and
 * with the permission manager. The constructor subscribes to both sources' change events. When
 * authorization turns on, the flags are reloaded for the current user and organization, and then
 * the base Authorize is called with DateTime.MaxValue. When it turns off, Permissions is replaced
 * by a fresh empty instance and Unauthorize is called. A permission change reloads the flags into
 * the existing Permissions object. The identity properties read through to the wrapped
 * authorization.
 */
using System;
using System.Threading.Tasks;
using DalviDex.AssistedLiving.Authorization;
using DalviDex.AssistedLiving.DigitalKey.ResourcePermissions;
using SharedCore.Authorization;
using SharedCore.Exceptions;
using SharedCore.Logging;
using SharedCore.ResourcePermissions;
using SharedCore.ResourcePermissions.Model;

namespace DalviDex.AssistedLiving.DigitalKey.Authorization
{
    public class DigitalKeyAuthorization : AbstractAuthorization, IDigitalKeyAuthorization
    {
        #region -- Private static fields --

        /// <summary>
        /// Tag passed as the first argument of every Logger.Info call in this class.
        /// </summary>
        private const string DEBUG_TAG = nameof(DigitalKeyAuthorization);

        #endregion

        #region -- Private fields --

        private readonly IAssistedLivingAuthorization assistedLivingAuthorization;

        private readonly IPermissionManager permissionManager;

        #endregion

        #region -- Public properties --

        /// <summary>
        /// Starts as an empty instance, so readers never get null. Every flag is false, and
        /// IsInitialized stays false until Initialize completes.
        /// </summary>
        public GrantedDigitalKeyPermission Permissions { get; private set; } = new GrantedDigitalKeyPermission();

        #endregion

        #region -- ICommonAssistedLivingAuthorization implementation --

        /// <summary>
        /// These read the wrapped authorization on each access and store nothing here, so they
        /// always show its current values.
        /// </summary>
        public string DeviceId => assistedLivingAuthorization.DeviceId;
        public string CurrentUserId => assistedLivingAuthorization.CurrentUserId;
        public string SessionToken => assistedLivingAuthorization.SessionToken;
        public string CurrentOrganizationId => assistedLivingAuthorization.CurrentOrganizationId;

        #endregion

        #region -- Constructors --

        public DigitalKeyAuthorization(
            IAssistedLivingAuthorization assistedLivingAuthorization,
            IPermissionManager permissionManager)
        {
            this.assistedLivingAuthorization = assistedLivingAuthorization;
            this.assistedLivingAuthorization.AuthorizationChanged += AssistedLivingAuthorization_AuthorizationChanged;

            this.permissionManager = permissionManager;
            this.permissionManager.PermissionsChanged += PermissionManager_PermissionsChanged;
        }

        #endregion

        #region -- Public methods --

        /// <summary>
        /// Refills the same Permissions instance in place rather than replacing it. It uses the
        /// current user id as the resource id.
        /// </summary>
        public Task RefreshPremissions()
        {
            return Permissions.Initialize(permissionManager, assistedLivingAuthorization.CurrentUserId, assistedLivingAuthorization.CurrentOrganizationId);
        }

        #endregion

        #region -- Private methods --

        private void PermissionManager_PermissionsChanged(object sender, EventArgs e)
        {
            // The reload starts without being awaited, so this handler returns while the
            // permission checks are still running.
            RefreshPremissions();
        }

        #region -- Authorize --

        private async Task AuthorizeResource()
        {
            // Guard: the NotAuthorized exception is thrown before any permission lookup or base
            // Authorize call.
            if (!assistedLivingAuthorization.IsAuthorized)
            {
                throw new SharedCoreException(SharedCoreErrorCode.NotAuthorized);
            }

            Logger.Info(DEBUG_TAG, string.Format("Authorizing resource {0}", CurrentUserId), nameof(AuthorizeResource));

            // The flags are filled in before the base Authorize call, so anything that call
            // triggers sees initialized permissions.
            await Permissions.Initialize(permissionManager, assistedLivingAuthorization.CurrentUserId, assistedLivingAuthorization.CurrentOrganizationId);

            await Authorize(DateTime.MaxValue);
        }

        private Task UnauthorizeResource()
        {
            Logger.Info(DEBUG_TAG, string.Format("Unauthorizing resource {0}", CurrentUserId), nameof(UnauthorizeResource));

            // A new object replaces the old one instead of resetting it, so code still holding the
            // old reference keeps the old flag values.
            Permissions = new GrantedDigitalKeyPermission();

            return Unauthorize();
        }

        #endregion

        #region -- Events --

        private async Task AssistedLivingAuthorization_AuthorizationChanged(AuthorizationChangedEventArgs e)
        {
            Logger.Info(DEBUG_TAG, string.Format("Authorizing changing to: {0}", e.IsAuthorized), nameof(AssistedLivingAuthorization_AuthorizationChanged));

            // The flag carried by the event decides the path. True reloads and authorizes; false
            // clears and unauthorizes.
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

        #endregion
    }
}
