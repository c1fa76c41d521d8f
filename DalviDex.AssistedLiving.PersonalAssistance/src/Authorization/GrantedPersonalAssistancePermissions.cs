/*
 * Holds three yes-or-no permission flags for personal assistance, filled by Initialize from a
 * permission manager for one resource and organisation. Initialize asks for each permission in
 * turn, awaiting each answer before the next, and sets IsInitialized only after all three are
 * stored.
 */
using System.Threading.Tasks;
using SharedCore.Helpers;
using SharedCore.ResourcePermissions;
using SharedCore.ResourcePermissions.Model;

namespace DalviDex.AssistedLiving.PersonalAssistance.Authorization
{
    public class GrantedPersonalAssistancePermissions
    {
        public bool IsInitialized { get; private set; }
        public bool IsPersonalAssistanceEnabled { get; private set; }
        public bool IsPersonalAssistanceAddNoteEnabled { get; private set; }
        public bool IsPersonalAssistanceTimesheetsEnabled { get; private set; }

        #region Initialization

        internal async Task Initialize(IPermissionManager permissionManager, string resourceId, string organisationId)
        {
            IsPersonalAssistanceEnabled = await permissionManager.HasPermission(ResourcePermissions.PersonalAssistancePermissionType.PersonalAssistance, resourceId, organisationId);
            IsPersonalAssistanceAddNoteEnabled = await permissionManager.HasPermission(ResourcePermissions.PersonalAssistancePermissionType.PersonalAssistanceAddNote, resourceId, organisationId);
            IsPersonalAssistanceTimesheetsEnabled = await permissionManager.HasPermission(ResourcePermissions.PersonalAssistancePermissionType.PersonalAssistanceTimesheets, resourceId, organisationId);
            // If any HasPermission call throws, this line is never reached, so IsInitialized stays
            // false while earlier flags may already hold new values.
            IsInitialized = true;
        }

        #endregion
    }
}
