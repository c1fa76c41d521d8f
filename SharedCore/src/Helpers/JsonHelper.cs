using System;
using Newtonsoft.Json;
using SharedCore.Logging;

namespace SharedCore.Helpers
{
    public static class JsonHelper
    {
        /// <summary>
        /// The object in the JSON text, or null (default) when the text is empty or not valid JSON
        /// for T.
        /// </summary>
        public static T DeserializeObject<T>(string json)
        {
            if (string.IsNullOrWhiteSpace(json))
            {
                return default(T);
            }

            try
            {
                return JsonConvert.DeserializeObject<T>(json);
            }
            catch (JsonException e)
            {
                Logger.Warn(nameof(JsonHelper), $"Unable to read {typeof(T).Name} from JSON: {e.Message}");
                return default(T);
            }
        }
    }
}
