// Stands in for Microsoft.AppCenter.Crashes.Crashes (Microsoft.AppCenter.Crashes 4.x): handled errors are logged instead of sent.
using System;
using System.Collections.Generic;
using System.Linq;

namespace Microsoft.AppCenter.Crashes
{
    public class Crashes
    {
        /// <summary>Logs the error with its properties, when Crashes is started and App Center enabled.</summary>
        public static void TrackError(Exception exception, IDictionary<string, string> properties = null)
        {
            if (!AppCenter.CanSend(typeof(Crashes)))
            {
                AppCenter.Log($"Crashes not started or disabled, error dropped: {exception?.GetType().Name}");
                return;
            }
            string details = properties == null ? string.Empty : " " + string.Join(", ", properties.Select(p => $"{p.Key}={p.Value}"));
            AppCenter.Log($"Error: {exception}{details}");
        }
    }
}
