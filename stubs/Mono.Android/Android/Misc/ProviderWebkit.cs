// Stand-in for Android (Mono.Android): Android.Provider (Settings.Secure, Contacts) and Android.Webkit (CookieManager).
using System;
using System.Collections.Generic;
using System.Linq;
using System.Security.Cryptography;
using System.Text;
using Android.Content;

namespace Android.Provider
{
    /// <summary>The contacts provider; the app only imports its name.</summary>
    public class Contacts : Java.Lang.Object
    {
    }

    public sealed class Settings : Java.Lang.Object
    {
        /// <summary>
        /// Secure system settings. The device's android_id is 16 hex digits that stay the same for
        /// this machine and user, as an Android device keeps its id across app starts.
        /// </summary>
        public sealed class Secure : Java.Lang.Object
        {
            public const string AndroidId = "android_id";

            private static readonly object Gate = new object();
            private static readonly Dictionary<string, string> values = new Dictionary<string, string>
            {
                [AndroidId] = MakeAndroidId(),
                ["bluetooth_address"] = MakeBluetoothAddress()
            };

            public static string GetString(ContentResolver resolver, string name)
            {
                lock (Gate)
                    return values.TryGetValue(name, out string value) ? value : null;
            }

            /// <summary>
            /// This always stores the value and returns true. On Android an ordinary app may not
            /// write secure settings, and the call throws a SecurityException.
            /// </summary>
            public static bool PutString(ContentResolver resolver, string name, string value)
            {
                lock (Gate)
                    values[name] = value;
                return true;
            }

            private static string MakeAndroidId()
            {
                byte[] hash = SHA256.HashData(Encoding.UTF8.GetBytes(System.Environment.MachineName + "/" + System.Environment.UserName));
                return Convert.ToHexString(hash, 0, 8).ToLowerInvariant();
            }

            /// <summary>The device's own Bluetooth address (bluetooth_address), as stable as android_id.</summary>
            private static string MakeBluetoothAddress()
            {
                byte[] hash = SHA256.HashData(Encoding.UTF8.GetBytes("bluetooth/" + System.Environment.MachineName + "/" + System.Environment.UserName));
                return string.Join(":", hash.Take(6).Select(b => b.ToString("X2")));
            }
        }
    }
}

namespace Android.Webkit
{
    public interface IValueCallback : Android.Runtime.IJavaObject
    {
        void OnReceiveValue(Java.Lang.Object value);
    }

    /// <summary>The web views' cookie store: cookies by host.</summary>
    public class CookieManager : Java.Lang.Object
    {
        private readonly object gate = new object();
        private readonly Dictionary<string, Dictionary<string, string>> cookies = new Dictionary<string, Dictionary<string, string>>(StringComparer.OrdinalIgnoreCase);

        public static CookieManager Instance { get; } = new CookieManager();

        public void SetCookie(string url, string value)
        {
            string host = HostOf(url);
            // Only the name=value before the first ';' is kept. Domain, Path, Expires and Max-Age
            // are ignored, unlike Android, so cookies never expire and GetCookie matches the exact
            // host only.
            string pair = value.Split(';')[0];
            int equals = pair.IndexOf('=');
            if (host == null || equals <= 0)
                return;
            lock (this.gate)
            {
                if (!this.cookies.TryGetValue(host, out Dictionary<string, string> jar))
                    this.cookies[host] = jar = new Dictionary<string, string>();
                jar[pair.Substring(0, equals).Trim()] = pair.Substring(equals + 1).Trim();
            }
        }

        public string GetCookie(string url)
        {
            string host = HostOf(url);
            lock (this.gate)
            {
                if (host == null || !this.cookies.TryGetValue(host, out Dictionary<string, string> jar) || jar.Count == 0)
                    return null;
                return string.Join("; ", jar.Select(c => c.Key + "=" + c.Value));
            }
        }

        public bool HasCookies()
        {
            lock (this.gate)
                return this.cookies.Values.Any(jar => jar.Count > 0);
        }

        /// <summary>Removes every cookie; the callback hears whether any were removed.</summary>
        public void RemoveAllCookies(IValueCallback callback)
        {
            bool removed;
            lock (this.gate)
            {
                removed = this.cookies.Values.Any(jar => jar.Count > 0);
                this.cookies.Clear();
            }
            callback?.OnReceiveValue(new Java.Lang.Boolean(removed));
        }

        /// <summary>
        /// Does nothing: cookies live only in memory, where Android writes them to persistent
        /// storage.
        /// </summary>
        public void Flush()
        {
        }

        private static string HostOf(string url)
        {
            if (url == null)
                return null;
            return Uri.TryCreate(url, UriKind.Absolute, out Uri uri) ? uri.Host : url;
        }
    }
}
