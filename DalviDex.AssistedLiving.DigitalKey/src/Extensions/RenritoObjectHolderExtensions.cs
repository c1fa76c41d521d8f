using System.Threading.Tasks;
using DalviDex.AssistedLiving.DigitalKey.Model;
using DalviDex.AssistedLiving.Model;
using ModelManager = DalviDex.AssistedLiving.DigitalKey.Model.ModelManager;

namespace DalviDex.AssistedLiving.DigitalKey.Extensions
{
    /// <summary>
    /// This class contains extensions for RenritoObjectHolder.
    /// </summary>
    public static class RenritoObjectHolderExtensions
    {
        /// <summary>
        /// Gets the worst battery status of the locks in this object holder
        /// </summary>
        /// <returns>Returns lowest BatteryStatus</returns>
        /// <param name="renritoObjectHolder"></param>
        /// <param name="modelManager"></param>
        public static async Task<BatteryStatus> GetWorstBatteryStatus(this RenritoObjectHolder renritoObjectHolder, ModelManager modelManager)
        {
            // Relies on the BatteryStatus enum ordering: a larger value means a worse state, so
            // the highest value among the locks wins.
            BatteryStatus worstBatteryStatusSoFar = BatteryStatus.Unknown; // covers both UnKnown, ok and bad status will override this starting point
            // Forces a refresh, which also replaces the cached lock collection on the holder.
            var locks = await renritoObjectHolder.GetLocks(modelManager, doRefresh: true); // this will always load the locks from remote endpoint

            foreach (var lck in locks)
            {
                // Locks that are not battery powered are ignored; with no locks or none on
                // battery, Unknown is returned.
                if (lck.BatteryPowered && lck.LastKnownBatteryStatus > worstBatteryStatusSoFar)
                {
                    worstBatteryStatusSoFar = lck.LastKnownBatteryStatus;
                }
            }

            return worstBatteryStatusSoFar;
        }

        /// <summary>
        /// Gets the locks for the renritoObjectHolder and updates the renritoObjectHolder object holder if doRefresh set to true
        /// </summary>
        /// <returns>Returns a LockCollection</returns>
        /// <param name="renritoObjectHolder"></param>
        /// <param name="modelManager"></param>
        /// <param name="doRefresh">Optional. Default is false. If true, this method will always fetch the locks from remote endpoint service</param>
        public static async Task<LockCollection> GetLocks(this RenritoObjectHolder renritoObjectHolder, ModelManager modelManager, bool doRefresh = false)
        {
            // Cached per holder under the LockCollection type; doRefresh skips the cache and
            // fetches again.
            if (!renritoObjectHolder.ObjectHolderCache.ContainsKey(typeof(LockCollection)) || doRefresh)
            {
                var locks = await renritoObjectHolder.GetLocksForObjectHolder(modelManager);
                renritoObjectHolder.ObjectHolderCache.TryRemove(typeof(LockCollection), out _);
                renritoObjectHolder.ObjectHolderCache.TryAdd(typeof(LockCollection), locks);
            }

            renritoObjectHolder.ObjectHolderCache.TryGetValue(typeof(LockCollection), out var _locks);

            // Never returns null, even if the fetch produced null.
            return _locks as LockCollection ?? new LockCollection(); //just in case null is returned we sill need a valid LockCollection object
        }

        /// <summary>
        /// Gets the locks for the renritoObjectHolder from the remote endpoint service, depending on the type of object holder
        /// </summary>
        /// <returns>Returns a LockCollection</returns>
        /// <param name="renritoObjectHolder"></param>
        /// <param name="modelManager"></param>
        public static Task<LockCollection> GetLocksForObjectHolder(this RenritoObjectHolder renritoObjectHolder, ModelManager modelManager)
        {
            // The endpoint is chosen by holder type, always passing the holder's ObjectId.
            switch (renritoObjectHolder.GetRenritoObjectHolderType())
            {
                case RenritoObjectHolderType.Client:
                    return modelManager.GetLocksByClientId(renritoObjectHolder.ObjectId);
                case RenritoObjectHolderType.KeySafe:
                    return modelManager.GetLocksByKeysafeId(renritoObjectHolder.ObjectId);
                case RenritoObjectHolderType.Location:
                    return modelManager.GetLocksByLocationId(renritoObjectHolder.ObjectId);
                case RenritoObjectHolderType.MedicineCabinet:
                    return modelManager.GetLocksByMedicineCabinetId(renritoObjectHolder.ObjectId);
                default:
                    // Unrecognised holder types get an empty collection without any remote call.
                    return Task.FromResult(new LockCollection());
            }
        }
    }
}
