// Stands in for Xamarin.Essentials.Preferences (Xamarin.Essentials 1.8.1): values kept in preferences.json in FileSystem.AppDataDirectory.
using System;
using System.Collections.Generic;
using System.Globalization;

namespace Xamarin.Essentials
{
    /// <summary>
    /// Key/value settings that outlive the process. The file preferences.json holds one object per shared name
    /// (the default one is "xamarinessentials"), each mapping keys to strings, booleans or numbers; a DateTime is
    /// kept as its ToBinary() number, as the real library does.
    /// </summary>
    public static class Preferences
    {
        internal const string DefaultSharedName = "xamarinessentials";

        private static readonly JsonFileStore store = new JsonFileStore("preferences.json");

        public static bool ContainsKey(string key) => ContainsKey(key, null);

        public static void Remove(string key) => Remove(key, null);

        public static void Clear() => Clear(null);

        public static string Get(string key, string defaultValue) => Get<string>(key, defaultValue, null);

        public static bool Get(string key, bool defaultValue) => Get<bool>(key, defaultValue, null);

        public static int Get(string key, int defaultValue) => Get<int>(key, defaultValue, null);

        public static double Get(string key, double defaultValue) => Get<double>(key, defaultValue, null);

        public static float Get(string key, float defaultValue) => Get<float>(key, defaultValue, null);

        public static long Get(string key, long defaultValue) => Get<long>(key, defaultValue, null);

        public static DateTime Get(string key, DateTime defaultValue) => Get(key, defaultValue, null);

        public static void Set(string key, string value) => Set<string>(key, value, null);

        public static void Set(string key, bool value) => Set<bool>(key, value, null);

        public static void Set(string key, int value) => Set<int>(key, value, null);

        public static void Set(string key, double value) => Set<double>(key, value, null);

        public static void Set(string key, float value) => Set<float>(key, value, null);

        public static void Set(string key, long value) => Set<long>(key, value, null);

        public static void Set(string key, DateTime value) => Set(key, value, null);

        public static string Get(string key, string defaultValue, string sharedName) => Get<string>(key, defaultValue, sharedName);

        public static bool Get(string key, bool defaultValue, string sharedName) => Get<bool>(key, defaultValue, sharedName);

        public static int Get(string key, int defaultValue, string sharedName) => Get<int>(key, defaultValue, sharedName);

        public static double Get(string key, double defaultValue, string sharedName) => Get<double>(key, defaultValue, sharedName);

        public static float Get(string key, float defaultValue, string sharedName) => Get<float>(key, defaultValue, sharedName);

        public static long Get(string key, long defaultValue, string sharedName) => Get<long>(key, defaultValue, sharedName);

        public static DateTime Get(string key, DateTime defaultValue, string sharedName)
            => DateTime.FromBinary(Get<long>(key, defaultValue.ToBinary(), sharedName));

        public static void Set(string key, string value, string sharedName) => Set<string>(key, value, sharedName);

        public static void Set(string key, bool value, string sharedName) => Set<bool>(key, value, sharedName);

        public static void Set(string key, int value, string sharedName) => Set<int>(key, value, sharedName);

        public static void Set(string key, double value, string sharedName) => Set<double>(key, value, sharedName);

        public static void Set(string key, float value, string sharedName) => Set<float>(key, value, sharedName);

        public static void Set(string key, long value, string sharedName) => Set<long>(key, value, sharedName);

        public static void Set(string key, DateTime value, string sharedName) => Set<long>(key, value.ToBinary(), sharedName);

        public static bool ContainsKey(string key, string sharedName)
        {
            lock (store.SyncRoot)
            {
                Dictionary<string, object> values = GetShared(sharedName, false);
                return values != null && values.ContainsKey(key);
            }
        }

        public static void Remove(string key, string sharedName)
        {
            lock (store.SyncRoot)
            {
                Dictionary<string, object> values = GetShared(sharedName, false);
                if (values != null && values.Remove(key))
                {
                    store.Save();
                }
            }
        }

        public static void Clear(string sharedName)
        {
            lock (store.SyncRoot)
            {
                Dictionary<string, object> values = GetShared(sharedName, false);
                if (values != null && values.Count > 0)
                {
                    values.Clear();
                    store.Save();
                }
            }
        }

        private static T Get<T>(string key, T defaultValue, string sharedName)
        {
            lock (store.SyncRoot)
            {
                Dictionary<string, object> values = GetShared(sharedName, false);
                if (values == null || !values.TryGetValue(key, out object value) || value == null)
                {
                    return defaultValue;
                }
                if (value is T typed)
                {
                    return typed;
                }
                try
                {
                    return (T)Convert.ChangeType(value, typeof(T), CultureInfo.InvariantCulture);
                }
                catch (Exception)
                {
                    return defaultValue;
                }
            }
        }

        private static void Set<T>(string key, T value, string sharedName)
        {
            lock (store.SyncRoot)
            {
                Dictionary<string, object> values = GetShared(sharedName, true);
                // As on the phone, setting null removes the key.
                if (value == null)
                {
                    values.Remove(key);
                }
                else
                {
                    values[key] = value;
                }
                // The whole file is written at once on every change, where the real Android store
                // hands its edits to SharedPreferences, which writes them to disk in the
                // background.
                store.Save();
            }
        }

        private static Dictionary<string, object> GetShared(string sharedName, bool create)
        {
            string name = string.IsNullOrWhiteSpace(sharedName) ? DefaultSharedName : sharedName;
            Dictionary<string, object> root = store.Values;
            if (root.TryGetValue(name, out object shared) && shared is Dictionary<string, object> values)
            {
                return values;
            }
            if (!create)
            {
                return null;
            }
            values = new Dictionary<string, object>();
            root[name] = values;
            return values;
        }
    }
}
