/*
 * A medicine cabinet with a description that loads its locks once through a ModelManager and
 * caches them.
 */
using DalviDex.AssistedLiving.Model;
using System.Threading.Tasks;

namespace DalviDex.AssistedLiving.DigitalKey.Model
{
    public class MedicineCabinet : RenritoObjectHolder
    {
        /// <summary>
        /// Null until the first GetLocks call fills it.
        /// </summary>
        private LockCollection locks;

        public string Description { get; set; } = string.Empty;

        public MedicineCabinet()
        {
        }

        public override RenritoObjectHolderType GetRenritoObjectHolderType()
        {
            return RenritoObjectHolderType.MedicineCabinet;
        }

        public async Task<LockCollection> GetLocks(ModelManager modelManager, bool doRefresh = false)
        {
            // Only queries when nothing is cached or a refresh is forced; otherwise the earlier
            // result is returned.
            if (locks == null || doRefresh)
            {
                locks = await modelManager.GetLocksByMedicineCabinetId(ObjectId);
            }

            return locks;
        }
    }
}
