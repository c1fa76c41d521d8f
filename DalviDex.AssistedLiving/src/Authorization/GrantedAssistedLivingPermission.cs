/*
 * Caches three yes/no permission answers for one resource in one organization. Initialize fills
 * them from the permission manager, and they are read through read-only properties.
 * EnablePushNotifications has no query of its own and mirrors EnableClientMessages.
 */
using System;
using System.Threading.Tasks;
using SharedCore.ResourcePermissions;
using DalviDex.AssistedLiving.ResourcePermissions;

namespace DalviDex.AssistedLiving.Authorization
{
    public class GrantedAssistedLivingPermission
    {
        internal async Task Initialize(IPermissionManager permissionManager, string resourceId, string organisationId)
        {
            // The three queries run one after another. If one throws, flags set before it keep
            // their new values and IsInitialized is left as it was.
            EnableValmedorDocumentation = await permissionManager.HasPermission(AssistedLivingPermissionType.EnableValmedorDocumentaionAppLink, resourceId, organisationId);
            EnableFenrarenSigning = await permissionManager.HasPermission(AssistedLivingPermissionType.EnableFenrarenSigningAppLink, resourceId, organisationId);
            EnableClientMessages = await permissionManager.HasPermission(AssistedLivingPermissionType.EnableClientMessages, resourceId, organisationId);
            IsInitialized = true;
        }

        public bool IsInitialized { get; private set; }


        public bool EnableValmedorDocumentation { get; private set; }
        public bool EnableFenrarenSigning { get; private set; }
        public bool EnableClientMessages { get; private set; }
        public bool EnablePushNotifications { get { return EnableClientMessages; } }
    }
}
