/*
 * Links an organization and a permission identifier to one lock, each defaulting to empty and
 * settable only within this assembly.
 */
namespace DalviDex.AssistedLiving.DigitalKey.Model
{
    public sealed class LockRestriction : SharedCore.Model.BaseObject
    {
        public string OrganizationId { get; internal set; } = string.Empty;

        public string PermissionGuid { get; internal set; } = string.Empty;

        public string LockId { get; internal set; } = string.Empty;
    }
}
