// Stands in for Microsoft.AppCenter.AppCenter (Microsoft.AppCenter 4.x): starts the App Center services; there is no App Center here, so what they send is logged.
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Threading.Tasks;

namespace Microsoft.AppCenter
{
    public static class AppCenter
    {
        private static readonly object sync = new object();

        private static readonly HashSet<Type> startedServices = new HashSet<Type>();

        private static bool enabled = true;

        /// <summary>Starts the given services (Analytics, Crashes) with the app's secret.</summary>
        public static void Start(string appSecret, params Type[] services)
        {
            lock (sync)
            {
                foreach (Type service in services ?? new Type[0])
                {
                    startedServices.Add(service);
                }
            }
            Log($"Start: {string.Join(", ", (services ?? new Type[0]).Select(s => s?.Name))}");
        }

        /// <summary>Turns all services on or off; while off, nothing is sent.</summary>
        public static Task SetEnabledAsync(bool enabled)
        {
            lock (sync)
            {
                AppCenter.enabled = enabled;
            }
            Log($"SetEnabledAsync: {enabled}");
            return Task.CompletedTask;
        }

        /// <summary>Whether a started and enabled service may send.</summary>
        internal static bool CanSend(Type service)
        {
            lock (sync)
            {
                return enabled && startedServices.Contains(service);
            }
        }

        internal static void Log(string message)
        {
            Trace.WriteLine($"[AppCenter] {message}");
        }
    }
}
