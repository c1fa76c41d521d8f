using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using SharedCore.Logging;

namespace SharedCore
{
    /// <summary>
    /// Waits of the core for something outside the app (another app, the user in a system
    /// dialog). While any blocker is registered the core's timer does not tick, so no automatic
    /// work (like a logout) happens meanwhile. The outside event releases its blocker by name,
    /// with arguments, which calls the blocker's callback.
    /// </summary>
    public class CoreBlockers
    {
        private const string DEBUG_TAG = nameof(CoreBlockers);

        private readonly ConcurrentDictionary<string, Action<Dictionary<string, string>>> blockers = new ConcurrentDictionary<string, Action<Dictionary<string, string>>>();

        public bool IsBlocked => !blockers.IsEmpty;

        public void RegisterCoreBlocker(string token, Action<Dictionary<string, string>> onRelease)
        {
            Logger.Debug(DEBUG_TAG, $"Core blocker {token} registered");
            blockers[token] = onRelease;
        }

        public void UnregisterCoreblocker(string token)
        {
            if (blockers.TryRemove(token, out _))
            {
                Logger.Debug(DEBUG_TAG, $"Core blocker {token} unregistered");
            }
        }

        /// <summary>
        /// Calls the callback of the blocker with this name (it stays registered until its owner
        /// unregisters it); false when there is none.
        /// </summary>
        public bool ReleaseCoreBlocker(string token, Dictionary<string, string> arguments)
        {
            if (token != null && blockers.TryGetValue(token, out Action<Dictionary<string, string>> onRelease))
            {
                Logger.Debug(DEBUG_TAG, $"Core blocker {token} released");
                onRelease?.Invoke(arguments ?? new Dictionary<string, string>());
                return true;
            }

            Logger.Debug(DEBUG_TAG, $"No core blocker {token} to release");
            return false;
        }
    }
}
