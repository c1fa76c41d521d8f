/*
 * Key-safe holder that lazily loads its locks from the ModelManager by its ObjectId and caches
 * them for later calls.
 */
using System.Threading.Tasks;
using SharedCore.Helpers;
using DalviDex.AssistedLiving.Model;

namespace DalviDex.AssistedLiving.DigitalKey.Model
{
    public class KeySafe : RenritoObjectHolder
    {
        private LockCollection? locks;

        public override RenritoObjectHolderType GetRenritoObjectHolderType()
        {
            return RenritoObjectHolderType.KeySafe;
        }

        /// <summary>
        /// The first call, or any call with doRefresh true, queries the ModelManager passed in;
        /// later calls return the cached collection whichever manager is passed.
        /// </summary>
        public async Task<LockCollection> GetLocks(ModelManager modelManager, bool doRefresh = false)
        {
            if (locks == null || doRefresh)
            {
                locks = await modelManager.GetLocksByKeysafeId(ObjectId);
            }
            return locks;
        }

        public string Description { get; set; } = string.Empty;
    }
}
