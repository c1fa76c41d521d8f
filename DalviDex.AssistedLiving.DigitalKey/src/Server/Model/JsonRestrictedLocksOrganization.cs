/*
 * Reads one organization's restricted-lock permissions from JSON and flattens them into a
 * LockRestrictionCollection. Each permission's lock list yields one LockRestriction per lock id,
 * stamped with the organization id and that permission's guid. Mapping works in one direction
 * only: MapToModel fills the collection, while MapFromModel reports failure.
 */
using System;
using System.Collections.Generic;
using Newtonsoft.Json;
using SharedCore.Model.Mapper;
using DalviDex.AssistedLiving.DigitalKey.Model;

namespace DalviDex.AssistedLiving.DigitalKey.Server.Model
{
    /// <summary>
    /// The restricted locks of one organization. Maps into a <see cref="LockRestrictionCollection"/>
    /// by adding one <see cref="LockRestriction"/> per permission and lock.
    /// </summary>
    internal class JsonRestrictedLocksOrganization : IMappedModelObject
    {
        [JsonProperty("OrganizationId")]
        public string OrganizationId { get; set; } = string.Empty;

        [JsonProperty("RestrictedLockPermissions")]
        public List<JsonRestrictedLockPermission> RestrictedLockPermissions { get; set; } = new List<JsonRestrictedLockPermission>();

        /// <summary>
        /// Building this object from a model is not supported: it returns false for every input and
        /// changes nothing.
        /// </summary>
        public Boolean MapFromModel(Object modelObject)
        {
            return false;
        }

        public Boolean MapToModel(Object modelObject)
        {
            // Any other model type returns false and adds nothing.
            if (modelObject is LockRestrictionCollection restrictions)
            {
                // The collection is appended to, not cleared. Two permissions with locks [A, B]
                // and [C] add three restrictions. A lock listed under two permissions gets one
                // entry for each. Empty lists add nothing and still return true.
                foreach (var permission in RestrictedLockPermissions)
                {
                    foreach (var lockId in permission.Locks)
                    {
                        restrictions.Add(new LockRestriction
                        {
                            OrganizationId = OrganizationId,
                            PermissionGuid = permission.PermissionGuid,
                            LockId = lockId
                        });
                    }
                }
                return true;
            }

            return false;
        }
    }

    /// <summary>
    /// The locks that one permission opens.
    /// </summary>
    internal class JsonRestrictedLockPermission
    {
        [JsonProperty("PermissionGuid")]
        public string PermissionGuid { get; set; } = string.Empty;

        [JsonProperty("Locks")]
        public List<string> Locks { get; set; } = new List<string>();
    }
}
