/*
 * A typed collection of LockRestriction objects, with all behaviour inherited from the shared base
 * collection.
 */
namespace DalviDex.AssistedLiving.DigitalKey.Model
{
    public sealed class LockRestrictionCollection : SharedCore.Model.BaseObjectCollection<LockRestriction>
    {
    }
}
