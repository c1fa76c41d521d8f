// Stand-in for Android (Mono.Android): ActivityManager and ApplicationExitInfo (why the app's earlier processes ended).
using System.Collections.Generic;
using System.Linq;

namespace Android.App
{
    /// <summary>
    /// The system's record of the app's processes. Stand-in: the device keeps the exits the host
    /// records (<see cref="RecordProcessExit"/>); a device just started has none.
    /// </summary>
    public class ActivityManager : Java.Lang.Object
    {
        internal static readonly ActivityManager Instance = new ActivityManager();

        private static readonly object Gate = new object();
        private static readonly List<ApplicationExitInfo> exits = new List<ApplicationExitInfo>();

        /// <summary>Stand-in: a process of the package ended for the given reason.</summary>
        public static void RecordProcessExit(ApplicationExitInfo exit)
        {
            lock (Gate)
                exits.Add(exit);
        }

        /// <summary>The package's process exits, newest first; pid 0 means any process, maxNum 0 means all.</summary>
        public IList<ApplicationExitInfo> GetHistoricalProcessExitReasons(string packageName, int pid, int maxNum)
        {
            lock (Gate)
            {
                IEnumerable<ApplicationExitInfo> found = exits
                    .Where(e => e.PackageName == packageName && (pid == 0 || e.Pid == pid))
                    .OrderByDescending(e => e.Timestamp);
                if (maxNum > 0)
                    found = found.Take(maxNum);
                return found.ToList();
            }
        }
    }

    public sealed class ApplicationExitInfo : Java.Lang.Object
    {
        public const int ReasonUnknown = 0;
        public const int ReasonExitSelf = 1;
        public const int ReasonSignaled = 2;
        public const int ReasonLowMemory = 3;
        public const int ReasonCrash = 4;
        public const int ReasonCrashNative = 5;
        public const int ReasonAnr = 6;
        public const int ReasonInitializationFailure = 7;
        public const int ReasonPermissionChange = 8;
        public const int ReasonExcessiveResourceUsage = 9;
        public const int ReasonUserRequested = 10;
        public const int ReasonUserStopped = 11;
        public const int ReasonDependencyDied = 12;
        public const int ReasonOther = 13;

        public ApplicationExitInfo(string packageName, int pid, int reason, string description, long timestamp)
        {
            this.PackageName = packageName;
            this.Pid = pid;
            this.Reason = reason;
            this.Description = description;
            this.Timestamp = timestamp;
        }

        public string PackageName { get; }

        public int Pid { get; }

        public int Reason { get; }

        public string Description { get; }

        /// <summary>When the process ended, in milliseconds since 1970.</summary>
        public long Timestamp { get; }
    }
}
