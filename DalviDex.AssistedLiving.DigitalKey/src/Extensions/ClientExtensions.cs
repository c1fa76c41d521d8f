using System.Threading.Tasks;
using DalviDex.AssistedLiving.DigitalKey.Model;
using DalviDex.AssistedLiving.Model;
using ModelManager = DalviDex.AssistedLiving.DigitalKey.Model.ModelManager;

namespace DalviDex.AssistedLiving.DigitalKey.Extensions
{
    /// <summary>
    /// This class contains extensions for Client.
    /// </summary>
    public static class ClientExtensions
    {
        /// <summary>
        /// Gets the locations for the client and updates the client object holder if doRefresh set to true
        /// </summary>
        /// <returns>Returns a LocationCollection</returns>
        /// <param name="client"></param>
        /// <param name="modelManager"></param>
        /// <param name="doRefresh">Optional. Default is false. If true, this method will always fetch the locations from remote endpoint service</param>
        public static async Task<LocationCollection> ClientLocations(this Client client, ModelManager modelManager, bool doRefresh = false)
        {
            // The cache is keyed by the collection type, so each client holds at most one location
            // collection; doRefresh bypasses it and always fetches.
            if (!client.ObjectHolderCache.ContainsKey(typeof(LocationCollection)) || doRefresh)
            {
                var locations = await modelManager.GetLocationsForClient(client.ObjectId);
                // Remove then add replaces any cached value; the two calls are separate, so
                // another caller may read the key as missing in between.
                client.ObjectHolderCache.TryRemove(typeof(LocationCollection), out _);
                client.ObjectHolderCache.TryAdd(typeof(LocationCollection), locations);
            }

            client.ObjectHolderCache.TryGetValue(typeof(LocationCollection), out var _locations);
            // A cached null or a value of another type is returned as an empty collection, so
            // callers never get null here.
            return _locations as LocationCollection ?? new LocationCollection(); //just in case null is returned we sill need a valid LocationCollection object
        }
        /// <summary>
        /// Gets the key safes for the client and updates the client object holder if doRefresh set to true
        /// </summary>
        /// <returns>Returns a KeySafeCollection</returns>
        /// <param name="client"></param>
        /// <param name="modelManager"></param>
        /// <param name="doRefresh">Optional. Default is false. If true, this method will always fetch the key safes from remote endpoint service</param>
        public static async Task<KeySafeCollection> ClientKeySafes(this Client client, ModelManager modelManager, bool doRefresh = false)
        {
            // Same cache pattern as locations, keyed by the KeySafeCollection type.
            if (!client.ObjectHolderCache.ContainsKey(typeof(KeySafeCollection)) || doRefresh)
            {
                var keySafes = await modelManager.GetKeySafesForClient(client.ObjectId);
                client.ObjectHolderCache.TryRemove(typeof(KeySafeCollection), out _);
                client.ObjectHolderCache.TryAdd(typeof(KeySafeCollection), keySafes);
            }

            client.ObjectHolderCache.TryGetValue(typeof(KeySafeCollection), out var _keySafes);
            // Null from the cache or the service becomes an empty collection.
            return _keySafes as KeySafeCollection ?? new KeySafeCollection(); //just in case null is returned we sill need a valid KeySafeCollection object
        }

        /// <summary>
        /// Gets the medicine cabinets for the client and updates the client object holder if doRefresh set to true
        /// </summary>
        /// <returns>Returns a MedicineCabinetCollection</returns>
        /// <param name="client"></param>
        /// <param name="modelManager"></param>
        /// <param name="doRefresh">Optional. Default is false. If true, this method will always fetch the medicine cabinets from remote endpoint service</param>
        public static async Task<MedicineCabinetCollection> ClientMedicineCabinets(this Client client, ModelManager modelManager, bool doRefresh = false)
        {
            // Same cache pattern, keyed by the MedicineCabinetCollection type.
            if (!client.ObjectHolderCache.ContainsKey(typeof(MedicineCabinetCollection)) || doRefresh)
            {
                var medicineCabinets = await modelManager.GetMedicineCabinetsForClient(client.ObjectId);
                client.ObjectHolderCache.TryRemove(typeof(MedicineCabinetCollection), out _);
                client.ObjectHolderCache.TryAdd(typeof(MedicineCabinetCollection), medicineCabinets);
            }

            client.ObjectHolderCache.TryGetValue(typeof(MedicineCabinetCollection), out var _medicinecabinets);
            return _medicinecabinets as MedicineCabinetCollection ?? new MedicineCabinetCollection(); //just in case null is returned we sill need a valid MedicineCabinetCollection object
        }

        /// <summary>
        /// Cached under the BluetoothTag type; unlike the collection getters, this one can return
        /// null when the service returns none.
        /// </summary>
        public static async Task<BluetoothTag> ClientBluetoothTag(this Client client, ModelManager modelManager, bool doRefresh = false)
        {
            if (!client.ObjectHolderCache.ContainsKey(typeof(BluetoothTag)) || doRefresh)
            {
                var pulseconTag = await modelManager.GetBluetoothTagForClient(client.ObjectId);
                client.ObjectHolderCache.TryRemove(typeof(BluetoothTag), out _);
                client.ObjectHolderCache.TryAdd(typeof(BluetoothTag), pulseconTag);
            }

            client.ObjectHolderCache.TryGetValue(typeof(BluetoothTag), out var _pulseConTag);
            return _pulseConTag as BluetoothTag;
        }
    }
}
