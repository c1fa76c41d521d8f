/*
 * Declares three permission types as static instances, each with a fixed GUID, a name taken from
 * its own field name and a default state of false. RegisterPermisstionTypes passes them to a
 * permission manager.
 */
using System;
using SQLite;

using SharedCore.ResourcePermissions;
using SharedCore.ResourcePermissions.Model;

namespace DalviDex.AssistedLiving.ResourcePermissions
{
    public class AssistedLivingPermissionType : ResourcePermission
    {
        /// <summary>
        /// nameof ties the registered name to the field name, so renaming the field changes the
        /// name while the GUID stays the same.
        /// </summary>
        public static readonly AssistedLivingPermissionType EnableValmedorDocumentaionAppLink = new AssistedLivingPermissionType(id: Guid.Parse("d0769068-dda6-49f2-a7a0-a6fe0102986e"), name: $"{nameof(EnableValmedorDocumentaionAppLink)}", defaultState: false);
        public static readonly AssistedLivingPermissionType EnableFenrarenSigningAppLink = new AssistedLivingPermissionType(id: Guid.Parse("0f8587d1-d4f6-4f23-9f19-f7d55b73cdd7"), name: $"{nameof(EnableFenrarenSigningAppLink)}", defaultState: false);
        public static readonly AssistedLivingPermissionType EnableClientMessages = new AssistedLivingPermissionType(id: Guid.Parse("28914fd6-4688-44c4-8498-e24134e395ff"), name: $"{nameof(EnableClientMessages)}", defaultState: false);

        public AssistedLivingPermissionType(Guid id, string name, bool defaultState) : base(id, name, defaultState)
        {
        }

        /// <summary>
        /// Passes each instance yielded by the base's GetAll&lt;AssistedLivingPermissionType&gt;()
        /// to RegisterPermission, in enumeration order.
        /// </summary>
        public static void RegisterPermisstionTypes(IPermissionManager permissionManager)
        {
            foreach (AssistedLivingPermissionType permissionType in GetAll<AssistedLivingPermissionType>())
            {
                permissionManager.RegisterPermission(permissionType);
            }
        }
    }
}
