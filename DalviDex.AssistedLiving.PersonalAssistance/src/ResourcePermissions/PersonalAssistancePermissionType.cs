/*
 * Defines the personal assistance permissions as static instances of a ResourcePermission
 * subclass. Each instance has a fixed Guid, a name and a default state, and all of them are passed
 * to a permission manager for registration.
 */
using SharedCore.ResourcePermissions;
using SharedCore.ResourcePermissions.Model;
using System;

namespace DalviDex.AssistedLiving.PersonalAssistance.ResourcePermissions
{
    public class PersonalAssistancePermissionType : ResourcePermission
    {
        public static readonly PersonalAssistancePermissionType PersonalAssistance = new PersonalAssistancePermissionType(
            new Guid("8276f030-b3b3-45c4-8191-1e1f374f7094"),
            "PersonalAssistance",
            false);

        /// <summary>
        /// This is the only permission of the three that passes true as its default state.
        /// </summary>
        public static readonly PersonalAssistancePermissionType PersonalAssistanceAddNote = new PersonalAssistancePermissionType(
            new Guid("8f066acb-4c70-4fa6-89a8-ad9a2b6ed554"),
            "PersonalAssistanceAddNote",
            true);

        public static readonly PersonalAssistancePermissionType PersonalAssistanceTimesheets = new PersonalAssistancePermissionType(
            new Guid("9787f26f-9598-448b-84f1-a79900b8892f"),
            "PersonalAssistanceTimesheets",
            false);

        public PersonalAssistancePermissionType(Guid id, string name, bool defaultState) 
            : base(id, name, defaultState)
        {
        }

        /// <summary>
        /// Registers each instance that the base class's GetAll yields for this type, in that
        /// order. The Guids are literals, so every run registers the same ids.
        /// </summary>
        public static void RegisterPermisstionTypes(IPermissionManager permissionManager)
        {
            foreach (PersonalAssistancePermissionType permission in GetAll<PersonalAssistancePermissionType>())
            {
                permissionManager.RegisterPermission(permission);
            }
        }
    }
}
