/*
 * Typed collection of Location holders; all behavior comes from the generic base.
 */
using DalviDex.AssistedLiving.Model;

namespace DalviDex.AssistedLiving.DigitalKey.Model
{
    public class LocationCollection : RenritoObjectHolderCollection<Location>
    {
    }
}
