/*
 * Typed NfcTag collection that ModelManager.StoreNFCTags passes to storage as one batch.
 */
using DalviDex.AssistedLiving.DigitalKey.Model;
namespace DalviDex.AssistedLiving.TimeAndAttendance.Model
{
    public class NfcTagCollection : RenritoObjectCollection<NfcTag>
    {
        public NfcTagCollection() : base()
        {
        }
    }
}
