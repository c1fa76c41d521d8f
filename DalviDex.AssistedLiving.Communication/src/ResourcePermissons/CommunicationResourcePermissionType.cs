/*
 * Declares the communication permissions as static instances of a ResourcePermission subtype. Each
 * has a fixed Guid, a name and a default state, and a static method hands every instance to a
 * permission manager for registration.
 */
using System;
using SharedCore.ResourcePermissions;
using SharedCore.ResourcePermissions.Model;

namespace DalviDex.AssistedLiving.Communication.ResourcePermissons
{
    public class CommunicationResourcePermissionType : ResourcePermission
    {
        #region Permissions
        /// <summary>
        /// All three permissions pass false as defaultState, so each starts out disabled.
        /// </summary>
        public static readonly CommunicationResourcePermissionType EnableConversations = new CommunicationResourcePermissionType(new Guid("693ff43b-b49c-4411-9136-acf0008a2627"), "EnableConversations", false);
        public static readonly CommunicationResourcePermissionType EnableConversationsByPhonecall = new CommunicationResourcePermissionType(new Guid("419b4be5-f94c-46c7-827b-acf0008a505b"), "EnableConversationsByPhonecall", false);
        public static readonly CommunicationResourcePermissionType EnableAdministrationMessages = new CommunicationResourcePermissionType(new Guid("ae30ac72-8aea-4e80-9a09-c8e8a7cd638e"), "EnableAdministrationMessages", false);
        #endregion

        #region Constructor
        public CommunicationResourcePermissionType(Guid id, string name, bool defaultState) : base(id, name, defaultState) { }
        #endregion

        #region Exposed Methods
        /// <summary>
        /// The new modifier hides the base class's static method of the same name, so this type's
        /// permissions are registered only when the method is called through this type. It walks
        /// every instance that GetAll yields for this type and passes each one to
        /// RegisterPermission.
        /// </summary>
        public static new void RegisterPermisstionTypes(IPermissionManager permissionManager)
        {
            foreach (CommunicationResourcePermissionType permission in ResourcePermission.GetAll<CommunicationResourcePermissionType>())
            {
                permissionManager.RegisterPermission(permission);
            }
        }

        #endregion

    }
}
