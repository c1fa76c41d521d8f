/*
 * Decides whether a resource holds a permission in an organization, using four SQLite tables:
 * permissions, role types, grants from role types to permissions, and the role types each resource
 * has per organization. SetPermissions and SetResourceRoleTypeMappings each empty their tables and
 * refill them from the server's collections, then raise PermissionsChanged; ClearPermissions
 * empties all four. HasPermission queries storage on every call. A permission missing from the
 * stored table holds by its default; a stored one holds only through a grant to a role type the
 * resource has in that organization. Permission ids on both sides are normalized to lower-case
 * GUID text by SQLitePermission.KeyOf.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using SharedCore.Logging;
using SharedCore.ResourcePermissions.Model;
using SharedCore.Storage.BaseSQLite;
using SharedCore.Storage.BaseSQLite.Model;

namespace SharedCore.ResourcePermissions
{
    /// <summary>
    /// Answers which permissions a resource has in an organization, from the role types the
    /// server gives resources and the permissions it gives role types.
    /// </summary>
    public interface IPermissionManager
    {
        /// <summary>
        /// Raised after the stored permissions or role mappings changed.
        /// </summary>
        event EventHandler PermissionsChanged;

        /// <summary>
        /// Reads the stored permissions and role mappings.
        /// </summary>
        Task Initialize();

        /// <summary>
        /// Makes a permission of the app known (with its default).
        /// </summary>
        void RegisterPermission(ResourcePermission permission);

        /// <summary>
        /// True when a role type the resource has in the organization grants the permission. A
        /// permission the server does not define holds by its default.
        /// </summary>
        Task<bool> HasPermission(ResourcePermission permission, string resourceId, string organizationId);

        /// <summary>
        /// Replaces the permissions, role types and their grants the server defines.
        /// </summary>
        Task SetPermissions(ResourcePermissionCollection permissions, RoleTypeCollection roleTypes, RoleTypePermissionMappingCollection roleTypePermissionMappings);

        /// <summary>
        /// Replaces which role types the resources have in which organizations.
        /// </summary>
        Task SetResourceRoleTypeMappings(ResourceOrganizationRoleTypeMappingCollection mappings);

        /// <summary>
        /// Forgets everything the server defined.
        /// </summary>
        Task ClearPermissions();
    }

    public class PermissionManager : IPermissionManager
    {
        private const string DEBUG_TAG = nameof(PermissionManager);

        private readonly IBaseSQLiteStorage storage;
        /// <summary>
        /// Keyed by KeyOf and compared ignoring case, so registering a permission again under the
        /// same id replaces the earlier instance.
        /// </summary>
        private readonly ConcurrentDictionary<string, ResourcePermission> registeredPermissions = new ConcurrentDictionary<string, ResourcePermission>(StringComparer.OrdinalIgnoreCase);

        public event EventHandler PermissionsChanged;

        public PermissionManager(IBaseSQLiteStorage storage)
        {
            this.storage = storage;
        }

        public async Task Initialize()
        {
            var permissions = await storage.FindAndExtractObjects<SQLitePermission, ResourcePermission, ResourcePermissionCollection>();
            var grants = await storage.FindAndExtractObjects<SQLiteRoleTypePermissionMapping, RoleTypePermissionMapping, RoleTypePermissionMappingCollection>();
            var roles = await storage.FindAndExtractObjects<SQLiteResourceOrganizationRoleTypeMapping, ResourceOrganizationRoleTypeMapping, ResourceOrganizationRoleTypeMappingCollection>();
            // Only counts are logged here; no cache is filled, so HasPermission does not depend on
            // this having run.
            Logger.Info(DEBUG_TAG, $"Permissions loaded: {permissions.Count} permissions, {grants.Count} grants, {roles.Count} resource roles");
        }

        public void RegisterPermission(ResourcePermission permission)
        {
            // The registered instance's Default wins over the Default of the instance later passed
            // to HasPermission.
            registeredPermissions[SQLitePermission.KeyOf(permission)] = permission;
        }

        public async Task<bool> HasPermission(ResourcePermission permission, string resourceId, string organizationId)
        {
            // Normalizing both sides makes an upper-case GUID in ObjectId find its row: it parses
            // and comes back lower case, matching the ObjectId that MapFromModel stored.
            string permissionId = SQLitePermission.KeyOf(permission);
            SQLitePermission defined = await storage.ReadObjectFirst<SQLitePermission>(p => p.ObjectId == permissionId);

            if (defined == null)
            {
                // The stored row has no Default column, so the default comes from the registered
                // instance when there is one, else from the argument.
                return registeredPermissions.TryGetValue(permissionId, out ResourcePermission registered) ? registered.Default : permission.Default;
            }

            var roles = await storage.FindAndExtractObjects<SQLiteResourceOrganizationRoleTypeMapping, ResourceOrganizationRoleTypeMapping, ResourceOrganizationRoleTypeMappingCollection>(
                m => m.ResourceId == resourceId && m.OrganizationId == organizationId);
            // Once the server defines the permission, a resource with no role type in that
            // organization is denied, whatever the default.
            if (roles.Count == 0)
            {
                return false;
            }

            // Role type ids are compared ordinally, so they must match the grants' RoleTypeId in
            // case.
            HashSet<string> roleTypeIds = new HashSet<string>(roles.Select(r => r.RoleTypeId));
            // Every grant is read and filtered in memory; only the resource mappings were filtered
            // by the query.
            var grants = await storage.FindAndExtractObjects<SQLiteRoleTypePermissionMapping, RoleTypePermissionMapping, RoleTypePermissionMappingCollection>();
            // A grant matches on a case-insensitive equal id or on a GUID that parses from another
            // format: "{3F2504E0-4F89-11D3-9A0C-0305E82C3301}" parses, and its ToString is the
            // lower-case form without braces that permissionId holds.
            return grants.Any(g => roleTypeIds.Contains(g.RoleTypeId)
                                   && (string.Equals(g.PermissionId, permissionId, StringComparison.OrdinalIgnoreCase)
                                       || (Guid.TryParse(g.PermissionId, out Guid granted) && granted.ToString() == permissionId)));
        }

        /// <summary>
        /// The resource-to-role-type table is left as it is; only the definitions and their grants
        /// are replaced.
        /// </summary>
        public async Task SetPermissions(ResourcePermissionCollection permissions, RoleTypeCollection roleTypes, RoleTypePermissionMappingCollection roleTypePermissionMappings)
        {
            await storage.ClearTable<SQLitePermission, ResourcePermission>();
            await storage.ClearTable<SQLiteRoleType, RoleType>();
            await storage.ClearTable<SQLiteRoleTypePermissionMapping, RoleTypePermissionMapping>();
            // Null entries are skipped for permissions and role types; the grant collection is
            // passed on unfiltered.
            await storage.BulkInsertObjects<SQLitePermission, ResourcePermission>(permissions.Where(p => p != null));
            await storage.BulkInsertObjects<SQLiteRoleType, RoleType>(roleTypes.Where(r => r != null));
            await storage.BulkInsertObjects<SQLiteRoleTypePermissionMapping, RoleTypePermissionMapping>(roleTypePermissionMappings);
            // These counts are of the collections as passed, null entries included.
            Logger.Info(DEBUG_TAG, $"Stored {permissions.Count} permissions, {roleTypes.Count} role types and {roleTypePermissionMappings.Count} grants");
            // Raised only when every clear and insert finished; an exception on the way skips it.
            PermissionsChanged?.Invoke(this, EventArgs.Empty);
        }

        public async Task SetResourceRoleTypeMappings(ResourceOrganizationRoleTypeMappingCollection mappings)
        {
            // Replaces every resource mapping at once, for all organizations.
            await storage.ClearTable<SQLiteResourceOrganizationRoleTypeMapping, ResourceOrganizationRoleTypeMapping>();
            await storage.BulkInsertObjects<SQLiteResourceOrganizationRoleTypeMapping, ResourceOrganizationRoleTypeMapping>(mappings);
            PermissionsChanged?.Invoke(this, EventArgs.Empty);
        }

        public async Task ClearPermissions()
        {
            await storage.ClearTable<SQLitePermission, ResourcePermission>();
            await storage.ClearTable<SQLiteRoleType, RoleType>();
            await storage.ClearTable<SQLiteRoleTypePermissionMapping, RoleTypePermissionMapping>();
            // Unlike SetPermissions, this also empties the resource mappings, so afterwards every
            // permission holds by its default.
            await storage.ClearTable<SQLiteResourceOrganizationRoleTypeMapping, ResourceOrganizationRoleTypeMapping>();
            PermissionsChanged?.Invoke(this, EventArgs.Empty);
        }
    }

    /// <summary>
    /// Only the normalized key and Name are stored here; this class adds no column for Default.
    /// </summary>
    public class SQLitePermission : SQLiteIdentifiableObject
    {
        public string Name { get; set; } = string.Empty;

        public override bool MapFromModel(object modelObject)
        {
            if (!base.MapFromModel(modelObject) || !(modelObject is ResourcePermission permission))
            {
                return false;
            }
            // Overwrites the ObjectId set by the base mapping so the stored key is the one
            // HasPermission searches for.
            ObjectId = KeyOf(permission);
            Name = permission.Name;
            return true;
        }

        /// <summary>
        /// The permission's GUID as lower-case text (the server may send it in either case).
        /// </summary>
        internal static string KeyOf(ResourcePermission permission)
        {
            // A non-empty Id takes precedence over ObjectId.
            if (permission.Id != Guid.Empty)
            {
                return permission.Id.ToString();
            }
            // With an empty Id, an ObjectId that parses as a GUID is normalized; any other text is
            // just lower-cased, and a null ObjectId gives an empty key.
            return Guid.TryParse(permission.ObjectId, out Guid id) ? id.ToString() : (permission.ObjectId ?? string.Empty).ToLowerInvariant();
        }

        public override bool MapToModel(object modelObject)
        {
            if (!base.MapToModel(modelObject) || !(modelObject is ResourcePermission permission))
            {
                return false;
            }
            permission.Name = Name;
            // A key that is not a GUID gives Guid.Empty, and KeyOf then falls back to ObjectId for
            // that model.
            permission.Id = Guid.TryParse(ObjectId, out Guid id) ? id : Guid.Empty;
            return true;
        }
    }

    public class SQLiteRoleType : SQLiteIdentifiableObject
    {
        public string Name { get; set; } = string.Empty;

        public override bool MapFromModel(object modelObject)
        {
            if (!base.MapFromModel(modelObject) || !(modelObject is RoleType roleType))
            {
                return false;
            }
            Name = roleType.Name;
            return true;
        }

        public override bool MapToModel(object modelObject)
        {
            if (!base.MapToModel(modelObject) || !(modelObject is RoleType roleType))
            {
                return false;
            }
            roleType.Name = Name;
            return true;
        }
    }

    public class SQLiteRoleTypePermissionMapping : SQLiteMappingObject
    {
        /// <summary>
        /// Stores a role type's grant of one permission; PermissionId keeps the server's text as
        /// sent, which is why HasPermission also tries parsing it.
        /// </summary>
        [SQLite.Indexed]
        public string RoleTypeId { get; set; } = string.Empty;

        public string PermissionId { get; set; } = string.Empty;

        public override bool MapFromModel(object modelObject)
        {
            if (!base.MapFromModel(modelObject) || !(modelObject is RoleTypePermissionMapping mapping))
            {
                return false;
            }
            RoleTypeId = mapping.RoleTypeId;
            PermissionId = mapping.PermissionId;
            return true;
        }

        public override bool MapToModel(object modelObject)
        {
            if (!base.MapToModel(modelObject) || !(modelObject is RoleTypePermissionMapping mapping))
            {
                return false;
            }
            mapping.RoleTypeId = RoleTypeId;
            mapping.PermissionId = PermissionId;
            return true;
        }
    }

    public class SQLiteResourceOrganizationRoleTypeMapping : SQLiteMappingObject
    {
        /// <summary>
        /// HasPermission filters these rows by ResourceId and OrganizationId, and the index covers
        /// the first of them.
        /// </summary>
        [SQLite.Indexed]
        public string ResourceId { get; set; } = string.Empty;

        public string OrganizationId { get; set; } = string.Empty;

        public string RoleTypeId { get; set; } = string.Empty;

        public override bool MapFromModel(object modelObject)
        {
            if (!base.MapFromModel(modelObject) || !(modelObject is ResourceOrganizationRoleTypeMapping mapping))
            {
                return false;
            }
            ResourceId = mapping.ResourceId;
            OrganizationId = mapping.OrganizationId;
            RoleTypeId = mapping.RoleTypeId;
            return true;
        }

        public override bool MapToModel(object modelObject)
        {
            if (!base.MapToModel(modelObject) || !(modelObject is ResourceOrganizationRoleTypeMapping mapping))
            {
                return false;
            }
            mapping.ResourceId = ResourceId;
            mapping.OrganizationId = OrganizationId;
            mapping.RoleTypeId = RoleTypeId;
            return true;
        }
    }
}
