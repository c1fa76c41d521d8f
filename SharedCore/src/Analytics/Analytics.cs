using System.Collections.Generic;
using System.Linq;
using SharedCore.Logging;

namespace SharedCore.Analytics
{
    /// <summary>
    /// Records usage events (name and properties).
    /// </summary>
    public interface IAnalytics
    {
        void TrackEvent(string name, Dictionary<string, string> properties = null);
    }

    /// <summary>
    /// Usage events of the app, each with the app version added. The events are written to the
    /// app log (App Center has no analytics service here).
    /// </summary>
    public abstract class AbstractAppCenterAnalytics : IAnalytics
    {
        private const string DEBUG_TAG = "Analytics";

        public abstract string AppVersion { get; }

        public virtual void TrackEvent(string name, Dictionary<string, string> properties = null)
        {
            Dictionary<string, string> eventProperties = properties != null
                ? new Dictionary<string, string>(properties)
                : new Dictionary<string, string>();
            eventProperties["AppVersion"] = AppVersion;

            Logger.Info(DEBUG_TAG, $"Event '{name}': {string.Join(", ", eventProperties.Select(p => $"{p.Key}={p.Value}"))}");
        }
    }

    public static class TimeCounterHelper
    {
        /// <summary>
        /// Groups a duration in seconds for event properties: "0-1s", "1-2s", "2-5s", "5-10s",
        /// "10-30s", "30-60s" or "60s+".
        /// </summary>
        public static string GetTimeCategory(double seconds)
        {
            if (seconds < 1) return "0-1s";
            if (seconds < 2) return "1-2s";
            if (seconds < 5) return "2-5s";
            if (seconds < 10) return "5-10s";
            if (seconds < 30) return "10-30s";
            if (seconds < 60) return "30-60s";
            return "60s+";
        }
    }
}
