using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using SharedCore.Model;

namespace SharedCore.ResourcePermissions.Model
{
    /// <summary>
    /// A permission the app knows: its GUID (Id, and as text ObjectId), a name and whether it
    /// holds when the server does not define it. Apps declare their permissions as public static
    /// readonly fields of their own subclass.
    /// </summary>
    public class ResourcePermission : IdentifiableObject
    {
        public ResourcePermission()
        {
        }

        public ResourcePermission(Guid id, string name, bool defaultState)
        {
            Id = id;
            ObjectId = id.ToString();
            Name = name;
            Default = defaultState;
        }

        public Guid Id { get; set; }

        public string Name { get; set; } = string.Empty;

        /// <summary>
        /// Whether the permission holds when the server does not define it.
        /// </summary>
        public bool Default { get; set; }

        /// <summary>
        /// Every public static field of type T declared on T.
        /// </summary>
        protected static IEnumerable<T> GetAll<T>() where T : ResourcePermission
        {
            return typeof(T).GetFields(BindingFlags.Public | BindingFlags.Static | BindingFlags.FlattenHierarchy)
                .Where(f => typeof(T).IsAssignableFrom(f.FieldType))
                .Select(f => (T)f.GetValue(null))
                .Where(p => p != null);
        }
    }

    /// <summary>
    /// A role a resource can have in an organization; it grants permissions.
    /// </summary>
    public class RoleType : IdentifiableObject
    {
        public string Name { get; set; } = string.Empty;
    }

    /// <summary>
    /// Grants the permission to the role type.
    /// </summary>
    public class RoleTypePermissionMapping : MappingObject
    {
        public string RoleTypeId { get; set; } = string.Empty;

        /// <summary>
        /// The permission's GUID as text.
        /// </summary>
        public string PermissionId { get; set; } = string.Empty;
    }

    /// <summary>
    /// The resource has the role type in the organization.
    /// </summary>
    public class ResourceOrganizationRoleTypeMapping : MappingObject
    {
        public string ResourceId { get; set; } = string.Empty;

        public string OrganizationId { get; set; } = string.Empty;

        public string RoleTypeId { get; set; } = string.Empty;
    }

    public class ResourcePermissionCollection : IdentifiableObjectCollection<ResourcePermission>
    {
    }

    public class RoleTypeCollection : IdentifiableObjectCollection<RoleType>
    {
    }

    public class RoleTypePermissionMappingCollection : MappingObjectCollection<RoleTypePermissionMapping>
    {
    }

    public class ResourceOrganizationRoleTypeMappingCollection : MappingObjectCollection<ResourceOrganizationRoleTypeMapping>
    {
    }
}
