// Stands in for Microsoft.AppCenter.Analytics.Analytics (Microsoft.AppCenter.Analytics 4.x): events are logged instead of sent.
using System.Collections.Generic;
using System.Linq;

namespace Microsoft.AppCenter.Analytics
{
    public class Analytics
    {
        /// <summary>Logs the event with its properties, when Analytics is started and App Center enabled.</summary>
        public static void TrackEvent(string name, IDictionary<string, string> properties = null)
        {
            if (!AppCenter.CanSend(typeof(Analytics)))
            {
                AppCenter.Log($"Analytics not started or disabled, event dropped: {name}");
                return;
            }
            string details = properties == null ? string.Empty : " " + string.Join(", ", properties.Select(p => $"{p.Key}={p.Value}"));
            AppCenter.Log($"Event: {name}{details}");
        }
    }
}
