/*
 * Keeps one snapshot of time-and-attendance permission flags for one user and organisation, filled
 * by asking a permission manager one flag at a time. Initialize awaits each HasPermission query in
 * turn and sets IsInitialized only after the last one. Until the first load finishes, every flag
 * reads false. A later call to Initialize overwrites the flags in place, one after another,
 * without clearing IsInitialized first, so a reader during a reload can see some new values beside
 * some old ones.
 */
using SharedCore.ResourcePermissions;
using System.Threading.Tasks;
using DalviDex.AssistedLiving.TimeAndAttendance.ResourcePermissions;

namespace DalviDex.AssistedLiving.TimeAndAttendance.Authorization
{
    public class GrantedTimeAndAttendancePermissions
    {
        /// <summary>
        /// The resourceId given here is the id whose permissions are checked. If any HasPermission
        /// call throws, the exception leaves this method, the flags before it already hold new
        /// values, and IsInitialized keeps its previous value.
        /// </summary>
        internal async Task Initialize(IPermissionManager permissionManager, string resourceId, string organisationId)
        {
            // This is the feature's master flag, but the queries below run whatever its value is,
            // so the other flags can be true while this one is false.
            IsTimeAndAttendanceEnabled = await permissionManager.HasPermission(TimeAndAttendancePermissionType.TimeAndAttendance, resourceId, organisationId);
            IsPlannedTimeAndAttendanceEnabled = await permissionManager.HasPermission(TimeAndAttendancePermissionType.PlannedTimeAndAttendance, resourceId, organisationId);
            AllowApproveWorkshiftWithValidationErrors = await permissionManager.HasPermission(TimeAndAttendancePermissionType.AllowApproveWorkshiftWithValidationErrors, resourceId, organisationId);
            AllowApproveWorkshiftMustNotContainValidationErrors = await permissionManager.HasPermission(TimeAndAttendancePermissionType.AllowApproveWorkshiftMustNotContainValidationErrors, resourceId, organisationId);
            AllowEditWorkshift = await permissionManager.HasPermission(TimeAndAttendancePermissionType.AllowEditWorkshift, resourceId, organisationId);
            AllowEndWorkshift = await permissionManager.HasPermission(TimeAndAttendancePermissionType.AllowEndWorkshift, resourceId, organisationId);
            AllowStartClientActivity = await permissionManager.HasPermission(TimeAndAttendancePermissionType.AllowStartClientActivity, resourceId, organisationId);
            AllowStartClientActivityWithoutRecipt = await permissionManager.HasPermission(TimeAndAttendancePermissionType.AllowStartClientActivityWithoutRecipt, resourceId, organisationId);
            AllowCreateClientActivityNotes = await permissionManager.HasPermission(TimeAndAttendancePermissionType.AllowCreateClientActivityNotes, resourceId, organisationId);
            AllowEndClientActivityWithoutRecipt = await permissionManager.HasPermission(TimeAndAttendancePermissionType.AllowEndClientActivityWithoutRecipt, resourceId, organisationId);
            AllowEditEndedClientActivity = await permissionManager.HasPermission(TimeAndAttendancePermissionType.AllowEditEndedClientActivity, resourceId, organisationId);
            AllowEditEndedClientActivityStartEndTime = await permissionManager.HasPermission(TimeAndAttendancePermissionType.AllowEditEndedClientActivityStartEndTime, resourceId, organisationId);
            AllowStartActivityWithNFC = await permissionManager.HasPermission(TimeAndAttendancePermissionType.AllowStartActivityWithNFC, resourceId, organisationId);
            AllowEndActivityWithNFC = await permissionManager.HasPermission(TimeAndAttendancePermissionType.AllowEndActivityWithNFC, resourceId, organisationId);
            AllowStartResourceActivity = await permissionManager.HasPermission(TimeAndAttendancePermissionType.AllowStartResourceActivity, resourceId, organisationId);
            AllowEditEndedResourceActivity = await permissionManager.HasPermission(TimeAndAttendancePermissionType.AllowEditEndedResourceActivity, resourceId, organisationId);
            AllowEditEndedResourceActivityStartEndTime = await permissionManager.HasPermission(TimeAndAttendancePermissionType.AllowEditEndedResourceActivityStartEndTime, resourceId, organisationId);

            // Set last, so it turns true only after every query above has finished without
            // throwing.
            IsInitialized = true;
        }

        /// <summary>
        /// Nothing in this class sets it back to false; TimeAndAttendanceAuthorization resets it by
        /// replacing the whole instance.
        /// </summary>
        public bool IsInitialized { get; private set; }

        public bool IsTimeAndAttendanceEnabled { get; private set; }

        public bool IsPlannedTimeAndAttendanceEnabled { get; private set; }

        public bool AllowApproveWorkshiftWithValidationErrors { get; private set; }

        /// <summary>
        /// Unlike the other flags, this setter is public, so code outside the class can change the
        /// value after Initialize has set it.
        /// </summary>
        public bool AllowApproveWorkshiftMustNotContainValidationErrors { get; set; }

        public bool AllowEditWorkshift { get; private set; }

        public bool AllowEndWorkshift { get; private set; }

        public bool AllowStartClientActivity { get; private set; }

        public bool AllowStartClientActivityWithoutRecipt { get; private set; }

        public bool AllowCreateClientActivityNotes { get; private set; }

        public bool AllowEndClientActivityWithoutRecipt { get; private set; }

        public bool AllowEditEndedClientActivity { get; private set; }

        public bool AllowEditEndedClientActivityStartEndTime { get; private set; }

        public bool AllowStartActivityWithNFC { get; private set; }

        public bool AllowEndActivityWithNFC { get; private set; }

        public bool AllowStartResourceActivity { get; private set; }

        public bool AllowEditEndedResourceActivity { get; private set; }

        public bool AllowEditEndedResourceActivityStartEndTime { get; private set; }

        /// <summary>
        /// There is no separate query for this flag; it mirrors the planned time-and-attendance
        /// flag, so it changes whenever that flag is reloaded.
        /// </summary>
        public bool EnablePushNotifications => IsPlannedTimeAndAttendanceEnabled;
    }
}
