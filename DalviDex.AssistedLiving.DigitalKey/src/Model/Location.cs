/*
 * Location holder with address fields that lazily fetches its locks by ObjectId through the
 * ModelManager and caches the result.
 */
using System.Threading.Tasks;
using SharedCore.Helpers;
using DalviDex.AssistedLiving.Model;

namespace DalviDex.AssistedLiving.DigitalKey.Model
{
    public class Location : RenritoObjectHolder
    {
        private LockCollection? locks;

        public string LockPlacement { get; set; } = string.Empty;

        public string Description { get; set; } = string.Empty;

        public string Address { get; set; } = string.Empty;

        public string ZipCode { get; set; } = string.Empty;

        public string City { get; set; } = string.Empty;

        public Location()
        {
        }

        public override RenritoObjectHolderType GetRenritoObjectHolderType()
        {
            return RenritoObjectHolderType.Location;
        }

        /// <summary>
        /// Fetches only when nothing is cached or doRefresh is true; otherwise the same collection
        /// instance comes back, so getting a reloaded list requires passing doRefresh true.
        /// </summary>
        public async Task<LockCollection> GetLocks(ModelManager modelManager, bool doRefresh = false)
        {
            if (locks == null || doRefresh)
            {
                locks = await modelManager.GetLocksByLocationId(ObjectId);
            }
            return locks;
        }
    }
}
