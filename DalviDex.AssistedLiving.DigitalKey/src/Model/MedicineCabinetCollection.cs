/*
 * A typed holder collection of MedicineCabinet objects that adds nothing to its base.
 */
using DalviDex.AssistedLiving.Model;

namespace DalviDex.AssistedLiving.DigitalKey.Model
{
    public class MedicineCabinetCollection : RenritoObjectHolderCollection<MedicineCabinet>
    {
    }
}
