/*
 * Stores each setting as a text row in a SQLite table keyed by setting key, and keeps an in-memory
 * cache of the rows read. Reads look in the cache first and fall back to a single-row lookup. The
 * text is then parsed into the setting's ValueType, and the default is used when nothing is stored
 * or the text cannot be parsed. Writes serialize the value, replace the row, update the cache and
 * then await each CoreSettingChanged listener in turn. LoadAll rebuilds the whole cache: at
 * construction, at resource login, after clearing and on Reload.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Threading.Tasks;
using Newtonsoft.Json;
using SharedCore.Logging;
using SharedCore.Settings.Model;
using SharedCore.Storage.BaseSQLite;
using SQLite;

namespace SharedCore.Settings
{
    /// <summary>
    /// A stored setting: its key and its value as text.
    /// </summary>
    [Table("SQLiteCoreSetting")]
    public class SQLiteCoreSetting
    {
        /// <summary>
        /// Key is the primary key, so InsertOrReplace overwrites an existing setting's row and Find
        /// looks a row up by key.
        /// </summary>
        [PrimaryKey, Column("key")]
        public string Key { get; set; }

        /// <summary>
        /// Storing null writes a null value, and GetCoreSetting then returns the setting's default.
        /// </summary>
        [Column("value")]
        public string Value { get; set; }
    }

    /// <summary>
    /// Keeps the settings in the table SQLiteCoreSetting(key, value) of the app's database and a
    /// cache of the values read. Values are stored as text: enums by name, dates as ISO 8601
    /// round-trip text, time spans in the constant format, numbers in the invariant culture, and
    /// other objects as JSON.
    /// </summary>
    public class SettingsManager : ISettingsManager
    {
        private const string DEBUG_TAG = nameof(SettingsManager);

        private readonly BaseSQLiteStorage storage;
        /// <summary>
        /// A key missing here means "not read yet", so ReadStored goes to the database. A key
        /// present with null means a row that holds null.
        /// </summary>
        private readonly ConcurrentDictionary<string, string> cache = new ConcurrentDictionary<string, string>();
        private readonly ConcurrentDictionary<string, CoreSettingType> registeredSettings = new ConcurrentDictionary<string, CoreSettingType>();

        public event CoreSettingChangedHandler CoreSettingChanged;

        public SettingsManager(BaseSQLiteStorage storage)
        {
            this.storage = storage;
            // Subscribed before the first load, so a recreated database empties the cache and
            // later reads go to the new file.
            this.storage.DatabaseRecreated += () => cache.Clear();
            // If the first load throws, the error is logged, IsInitialized stays false and the
            // cache stays empty, so each read queries the database on its own.
            try
            {
                LoadAll();
                IsInitialized = true;
            }
            catch (Exception e)
            {
                Logger.Error(DEBUG_TAG, $"Unable to read the settings: {e}", e);
            }
        }

        public bool IsInitialized { get; private set; }

        /// <summary>
        /// The id of the resource (user) whose settings were loaded last.
        /// </summary>
        public string ResourceId { get; private set; }

        private void LoadAll()
        {
            // Rows are read before the cache is cleared, so a failing read leaves the old cache in
            // place.
            List<SQLiteCoreSetting> rows = storage.RunNow(c =>
            {
                storage.EnsureTable<SQLiteCoreSetting>(c);
                return c.Table<SQLiteCoreSetting>().ToList();
            });

            cache.Clear();
            foreach (SQLiteCoreSetting row in rows)
            {
                cache[row.Key] = row.Value;
            }
        }

        private string ReadStored(string key)
        {
            // A cached null counts as a hit, so a row holding null is not read again.
            if (cache.TryGetValue(key, out string cached))
            {
                return cached;
            }

            SQLiteCoreSetting row = storage.RunNow(c =>
            {
                storage.EnsureTable<SQLiteCoreSetting>(c);
                return c.Find<SQLiteCoreSetting>(key);
            });

            // A key with no row is not cached, so every later read of it queries the database
            // until something is stored.
            if (row != null)
            {
                cache[key] = row.Value;
                return row.Value;
            }

            return null;
        }

        public T GetCoreSetting<T>(CoreSettingType settingType)
        {
            object value = GetCoreSetting(settingType);
            if (value == null)
            {
                return default(T);
            }

            // A value that is already a T, defaults included, is returned unchanged. Otherwise
            // ConvertTo handles cases such as stored text read as an enum, or a number read as a
            // string.
            if (value is T typed)
            {
                return typed;
            }

            return (T)ConvertTo(value, typeof(T));
        }

        public object GetCoreSetting(CoreSettingType settingType)
        {
            string stored = ReadStored(settingType.SettingKey);
            if (stored == null)
            {
                return settingType.DefaultValue;
            }

            try
            {
                // A null ValueType is treated as string, so the stored text comes back unchanged.
                return Deserialize(stored, settingType.ValueType ?? typeof(string));
            }
            catch (Exception e)
            {
                // Text that no longer parses, such as an enum name that was removed, gives the
                // default but stays stored.
                Logger.Warn(DEBUG_TAG, $"Stored value of {settingType.SettingKey} could not be read as {settingType.ValueType?.Name}, using the default", e);
                return settingType.DefaultValue;
            }
        }

        public Task UpdateCoreSetting<T>(CoreSettingType settingType, T value)
        {
            return UpdateCoreSetting(settingType, (object)value);
        }

        public async Task UpdateCoreSetting(CoreSettingType settingType, object value)
        {
            // Serialized first, so the cache gets exactly the stored text. For example,
            // TimeSpan.FromMinutes(15) becomes "00:15:00" and 1.5 becomes "1.5", whatever the
            // device culture.
            string text = Serialize(value);
            // The blocking write runs on the thread pool. If it throws, the cache, the
            // registration and the listeners are left untouched and the exception reaches the
            // caller.
            await Task.Run(() => storage.RunNow(c =>
            {
                storage.EnsureTable<SQLiteCoreSetting>(c);
                return c.InsertOrReplace(new SQLiteCoreSetting { Key = settingType.SettingKey, Value = text });
            }));
            cache[settingType.SettingKey] = text;
            registeredSettings.TryAdd(settingType.SettingKey, settingType);

            // Listeners are awaited one after another in subscription order. One that throws is
            // logged and the rest still run.
            var handlers = CoreSettingChanged;
            if (handlers != null)
            {
                foreach (CoreSettingChangedHandler handler in handlers.GetInvocationList())
                {
                    try
                    {
                        await handler(settingType);
                    }
                    catch (Exception e)
                    {
                        Logger.Error(DEBUG_TAG, $"Listener of {settingType.SettingKey} failed: {e}", e);
                    }
                }
            }
        }

        public Task RegisterCoreSetting(CoreSettingType settingType)
        {
            registeredSettings[settingType.SettingKey] = settingType;
            return Task.CompletedTask;
        }

        public Task ReloadCachedCoreSetting(CoreSettingType settingType)
        {
            // The entry is dropped first so ReadStored cannot answer from the cache. When no row
            // exists, the key stays uncached.
            cache.TryRemove(settingType.SettingKey, out _);
            ReadStored(settingType.SettingKey);
            return Task.CompletedTask;
        }

        public Task LoadResourceSettings(string resourceId)
        {
            // resourceId is kept in ResourceId and is not passed to the query.
            ResourceId = resourceId;
            LoadAll();
            Logger.Debug(DEBUG_TAG, $"Settings loaded for resource {resourceId}");
            return Task.CompletedTask;
        }

        public async Task<bool> ClearSettings(List<CoreSettingType> settingsToKeep)
        {
            // Settings are matched by key. A null list deletes every row.
            HashSet<string> keep = new HashSet<string>((settingsToKeep ?? new List<CoreSettingType>()).Select(s => s.SettingKey));
            try
            {
                await Task.Run(() => storage.RunNow(c =>
                {
                    storage.EnsureTable<SQLiteCoreSetting>(c);
                    foreach (SQLiteCoreSetting row in c.Table<SQLiteCoreSetting>().ToList())
                    {
                        if (!keep.Contains(row.Key))
                        {
                            c.Delete<SQLiteCoreSetting>(row.Key);
                        }
                    }
                    return true;
                }));
                // The cache is rebuilt from what remains, so cleared settings read back as their
                // defaults. Any failure here, including this reload, returns false.
                LoadAll();
                return true;
            }
            catch (Exception e)
            {
                Logger.Error(DEBUG_TAG, $"Clearing settings failed: {e}", e);
                return false;
            }
        }

        /// <summary>
        /// Forgets the cache after the database file was replaced.
        /// </summary>
        internal void Reload()
        {
            LoadAll();
        }

        private static string Serialize(object value)
        {
            switch (value)
            {
                case null:
                    return null;
                case string s:
                    return s;
                case Enum e:
                    return e.ToString();
                case DateTime dt:
                    // "o" keeps all ticks and the DateTimeKind, which Deserialize restores with
                    // RoundtripKind.
                    return dt.ToString("o", CultureInfo.InvariantCulture);
                case TimeSpan ts:
                    return ts.ToString("c", CultureInfo.InvariantCulture);
                case bool b:
                    // Fixed "True"/"False" text, which Convert.ChangeType parses back.
                    return b ? "True" : "False";
                // Enums and DateTime also implement IConvertible, so their cases must stay above
                // this one to keep names and round-trip text.
                case IConvertible convertible:
                    return convertible.ToString(CultureInfo.InvariantCulture);
                default:
                    return JsonConvert.SerializeObject(value);
            }
        }

        private static object Deserialize(string text, Type type)
        {
            Type target = Nullable.GetUnderlyingType(type) ?? type;
            if (target == typeof(string))
            {
                return text;
            }
            // Empty text gives the type's zero value, such as 0 or false, or null for a reference
            // type, instead of a parse error.
            if (string.IsNullOrEmpty(text))
            {
                return target.IsValueType ? Activator.CreateInstance(target) : null;
            }
            if (target.IsEnum)
            {
                // The match ignores case, so "numbersonly" reads as NumbersOnly. An unknown name
                // throws, and GetCoreSetting falls back to the default.
                return Enum.Parse(target, text, true);
            }
            if (target == typeof(DateTime))
            {
                return DateTime.Parse(text, CultureInfo.InvariantCulture, DateTimeStyles.RoundtripKind);
            }
            if (target == typeof(TimeSpan))
            {
                return TimeSpan.Parse(text, CultureInfo.InvariantCulture);
            }
            if (typeof(IConvertible).IsAssignableFrom(target))
            {
                return Convert.ChangeType(text, target, CultureInfo.InvariantCulture);
            }
            return JsonConvert.DeserializeObject(text, target);
        }

        private static object ConvertTo(object value, Type type)
        {
            Type target = Nullable.GetUnderlyingType(type) ?? type;
            if (value is string text)
            {
                return Deserialize(text, target);
            }
            if (target.IsEnum)
            {
                // A number becomes the enum member with that underlying value, so 1 as
                // PasswordCharacters gives NumbersOnly.
                return Enum.ToObject(target, value);
            }
            if (target == typeof(string))
            {
                return Serialize(value);
            }
            return Convert.ChangeType(value, target, CultureInfo.InvariantCulture);
        }
    }
}
