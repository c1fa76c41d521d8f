/*
 * Ties time-and-attendance permissions to the wider assisted-living session. The constructor
 * subscribes to the session's authorization changes and to the permission manager's change event.
 * Gaining authorization loads the flags for the current user and organisation before this object
 * is marked authorized; losing it swaps in an empty permission set and then unauthorizes. Identity
 * values such as the user, device and session token are read through from the session each time
 * rather than stored.
 */
using SharedCore.Authorization;
using SharedCore.Exceptions;
using SharedCore.Helpers;
using SharedCore.ResourcePermissions;
using System;
using System.Threading.Tasks;
using DalviDex.AssistedLiving.Authorization;

namespace DalviDex.AssistedLiving.TimeAndAttendance.Authorization
{
    public class TimeAndAttendanceAuthorization : AbstractAuthorization, ITimeAndAttendanceAuthorization
    {
        private readonly IAssistedLivingAuthorization assistedLivingAuthorization;
        private readonly IPermissionManager permissionManager;

        /// <summary>
        /// Starts as an empty instance, so callers never see null. UnauthorizeResource replaces it,
        /// and any caller still holding the old reference keeps the old flags.
        /// </summary>
        public GrantedTimeAndAttendancePermissions Permissions { get; private set; } = new GrantedTimeAndAttendancePermissions();

        public TimeAndAttendanceAuthorization(IAssistedLivingAuthorization assistedLivingAuthorization, IPermissionManager permissionManager)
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
            // The current user id goes in as the resource id, so the permissions checked are those
            // of the signed-in user in the current organisation.
            return Permissions.Initialize(permissionManager, assistedLivingAuthorization.CurrentUserId, assistedLivingAuthorization.CurrentOrganizationId);
        }

        private void PermissionManager_PermissionsChanged(object sender, EventArgs e)
        {
            // The returned task is not awaited, so this handler returns before the reload
            // finishes.
            RefreshPremissions();
        }

        private async Task AuthorizeResource()
        {
            // The session is checked first, so no permission queries run for an unauthorized
            // session; the exception ends the task that the AuthorizationChanged handler returns.
            if (!assistedLivingAuthorization.IsAuthorized)
            {
                throw new SharedCoreException(SharedCoreErrorCode.NotAuthorized);
            }

            // The flags are loaded before the base Authorize call, so by the time this object
            // counts as authorized, its permissions are already initialized.
            await Permissions.Initialize(permissionManager, assistedLivingAuthorization.CurrentUserId, assistedLivingAuthorization.CurrentOrganizationId);
            await base.Authorize(DateTime.MaxValue);
        }

        private Task UnauthorizeResource()
        {
            // Replaced before the base call, so every flag and IsInitialized already read false
            // when the base unauthorization runs.
            Permissions = new GrantedTimeAndAttendancePermissions();
            return base.Unauthorize();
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
