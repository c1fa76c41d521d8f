// Part of the Xamarin.Essentials stand-in: reads and writes the JSON files that Preferences and SecureStorage keep in FileSystem.AppDataDirectory.
using System;
using System.Collections.Generic;
using System.IO;
using System.Text.Json;

namespace Xamarin.Essentials
{
    /// <summary>
    /// One JSON object in one file of the data folder, held in memory and written back whole on every change.
    /// Values are strings, booleans, numbers (long or double) or nested objects. The file is read again when the
    /// data folder changes (a new RALTEVIA_DATA_DIR).
    /// </summary>
    internal sealed class JsonFileStore
    {
        private readonly string fileName;

        private string loadedPath;

        private Dictionary<string, object> values;

        internal JsonFileStore(string fileName)
        {
            this.fileName = fileName;
        }

        internal object SyncRoot { get; } = new object();

        /// <summary>The file's top-level object, loaded from the current data folder. Callers hold SyncRoot.</summary>
        internal Dictionary<string, object> Values
        {
            get
            {
                string path = Path.Combine(FileSystem.AppDataDirectory, this.fileName);
                if (this.values == null || this.loadedPath != path)
                {
                    this.values = Load(path);
                    this.loadedPath = path;
                }
                return this.values;
            }
        }

        /// <summary>Writes the values back to their file. Callers hold SyncRoot.</summary>
        internal void Save()
        {
            string path = this.loadedPath ?? Path.Combine(FileSystem.AppDataDirectory, this.fileName);
            string temporary = path + ".tmp";
            File.WriteAllText(temporary, JsonSerializer.Serialize(this.values ?? new Dictionary<string, object>(), new JsonSerializerOptions { WriteIndented = true }));
            File.Move(temporary, path, true);
        }

        private static Dictionary<string, object> Load(string path)
        {
            if (!File.Exists(path))
            {
                return new Dictionary<string, object>();
            }
            string text = File.ReadAllText(path);
            if (string.IsNullOrWhiteSpace(text))
            {
                return new Dictionary<string, object>();
            }
            using (JsonDocument document = JsonDocument.Parse(text))
            {
                return (ToValue(document.RootElement) as Dictionary<string, object>) ?? new Dictionary<string, object>();
            }
        }

        private static object ToValue(JsonElement element)
        {
            switch (element.ValueKind)
            {
                case JsonValueKind.Object:
                    Dictionary<string, object> result = new Dictionary<string, object>();
                    foreach (JsonProperty property in element.EnumerateObject())
                    {
                        result[property.Name] = ToValue(property.Value);
                    }
                    return result;
                case JsonValueKind.String:
                    return element.GetString();
                case JsonValueKind.True:
                    return true;
                case JsonValueKind.False:
                    return false;
                case JsonValueKind.Number:
                    if (element.TryGetInt64(out long integer))
                    {
                        return integer;
                    }
                    return element.GetDouble();
                default:
                    return null;
            }
        }
    }
}
