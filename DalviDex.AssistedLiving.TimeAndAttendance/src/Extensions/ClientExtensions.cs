/*
 * Loads a client's NFC tag through the model manager and keeps it in the client's object cache,
 * keyed by the NfcTag type. Later calls answer from the cache unless doRefresh is true.
 */
using SharedCore.Server;
using System.Threading.Tasks;
using DalviDex.AssistedLiving.Model;
using DalviDex.AssistedLiving.TimeAndAttendance.Model;
using ModelManager = DalviDex.AssistedLiving.TimeAndAttendance.Model.ModelManager;
using SharedCore.Helpers;
using System.Collections.Generic;

namespace DalviDex.AssistedLiving.TimeAndAttendance.Extensions
{
    public static class ClientExtensions
    {
        public static async Task<NfcTag> ClientNFC(this Client client, ModelManager modelManager, bool doRefresh = false)
        {
            if (!client.ObjectHolderCache.ContainsKey(typeof(NfcTag)) || doRefresh)
            {
                var nfcTag = await modelManager.GetNFCTagForClient(client.ObjectId);

                // The old entry is removed first because TryAdd does not overwrite an existing
                // key; on a refresh, this is how the new tag replaces the old one.
                client.ObjectHolderCache.TryRemove(typeof(NfcTag), out _);
                client.ObjectHolderCache.TryAdd(typeof(NfcTag), nfcTag);
            }
            client.ObjectHolderCache.TryGetValue(typeof(NfcTag), out object val);
            // The value is read back from the cache rather than returned from nfcTag, and a
            // missing entry or one that is not an NfcTag gives null.
            return val as NfcTag;
        }
    }
}
