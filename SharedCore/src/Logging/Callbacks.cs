using System;
using System.Collections.Generic;
using System.Linq;

namespace SharedCore.Logging
{
    /// <summary>
    /// Clears the web view's cookies (so a sign-in page starts without an old session).
    /// </summary>
    public interface IClearCookies
    {
        void Clear();
    }

    public static class CallbackHelper
    {
        private static readonly string[] CallbackParameters = { "redirect", "callback", "callbackUrl", "returnUrl" };

        /// <summary>
        /// Makes a link into another app (for example a sign-in app) come back to this app: an
        /// empty or "null" callback parameter of the link (redirect, callback, callbackUrl or
        /// returnUrl) gets the app's callback address. Other links are returned unchanged.
        /// </summary>
        public static string HandleSupportedAppLinkCallbacks(string url, string appCallback)
        {
            if (string.IsNullOrEmpty(url))
            {
                return url;
            }

            int queryStart = url.IndexOf('?');
            if (queryStart < 0)
            {
                return url;
            }

            string[] pairs = url.Substring(queryStart + 1).Split('&');
            bool changed = false;
            for (int i = 0; i < pairs.Length; i++)
            {
                int separator = pairs[i].IndexOf('=');
                string name = separator < 0 ? pairs[i] : pairs[i].Substring(0, separator);
                string value = separator < 0 ? string.Empty : pairs[i].Substring(separator + 1);
                if (CallbackParameters.Contains(name, StringComparer.OrdinalIgnoreCase)
                    && (string.IsNullOrEmpty(value) || value.Equals("null", StringComparison.OrdinalIgnoreCase)))
                {
                    pairs[i] = name + "=" + Uri.EscapeDataString(appCallback);
                    changed = true;
                }
            }

            return changed ? url.Substring(0, queryStart + 1) + string.Join("&", pairs) : url;
        }
    }
}
