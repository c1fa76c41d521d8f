// Stands in for Xamarin.Essentials.SecureStorage (Xamarin.Essentials 1.8.1): values kept in securestorage.json in FileSystem.AppDataDirectory.
using System.Collections.Generic;
using System.Threading.Tasks;

namespace Xamarin.Essentials
{
    /// <summary>
    /// String values by key that outlive the process. The file securestorage.json maps each key to its value;
    /// there is no key store here, so the values are kept as they are.
    /// </summary>
    public static class SecureStorage
    {
        private static readonly JsonFileStore store = new JsonFileStore("securestorage.json");

        public static Task<string> GetAsync(string key)
        {
            lock (store.SyncRoot)
            {
                store.Values.TryGetValue(key, out object value);
                return Task.FromResult(value as string);
            }
        }

        public static Task SetAsync(string key, string value)
        {
            lock (store.SyncRoot)
            {
                store.Values[key] = value;
                store.Save();
            }
            return Task.CompletedTask;
        }

        public static bool Remove(string key)
        {
            lock (store.SyncRoot)
            {
                bool removed = store.Values.Remove(key);
                if (removed)
                {
                    store.Save();
                }
                return removed;
            }
        }

        public static void RemoveAll()
        {
            lock (store.SyncRoot)
            {
                store.Values.Clear();
                store.Save();
            }
        }
    }
}
