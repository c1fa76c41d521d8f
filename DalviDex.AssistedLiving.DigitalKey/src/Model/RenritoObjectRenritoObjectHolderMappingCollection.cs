/*
 * Typed collection of object-to-holder mapping records, with no behavior of its own.
 */
using SharedCore.Model;

namespace DalviDex.AssistedLiving.DigitalKey.Model
{
    public class RenritoObjectRenritoObjectHolderMappingCollection : MappingObjectCollection<RenritoObjectRenritoObjectHolderMapping>
    {
    }
}
