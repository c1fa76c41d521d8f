// Stands in for Xamarin.Essentials.VersionTracking (Xamarin.Essentials 1.8.1): the versions and builds launched so far, kept in Preferences.
using System.Collections.Generic;
using System.Linq;

namespace Xamarin.Essentials
{
    public static class VersionTracking
    {
        private const string versionsKey = "VersionTracking.Versions";

        private const string buildsKey = "VersionTracking.Builds";

        private const string sharedName = Preferences.DefaultSharedName + ".versiontracking";

        private static readonly object sync = new object();

        private static Dictionary<string, List<string>> versionTrail;

        private static string trackedDirectory;

        /// <summary>Starts tracking: records this launch's version and build (once a process, and again for a new data folder).</summary>
        public static void Track()
        {
            EnsureTracked();
        }

        private static bool isFirstLaunchEver;

        private static bool isFirstLaunchForCurrentVersion;

        private static bool isFirstLaunchForCurrentBuild;

        public static bool IsFirstLaunchForCurrentBuild
        {
            get
            {
                EnsureTracked();
                return isFirstLaunchForCurrentBuild;
            }
        }

        public static string CurrentVersion => AppInfo.VersionString;

        public static string CurrentBuild => AppInfo.BuildString;

        public static string PreviousVersion => GetPrevious(versionsKey);

        public static string PreviousBuild => GetPrevious(buildsKey);

        private static void EnsureTracked()
        {
            lock (sync)
            {
                string directory = FileSystem.AppDataDirectory;
                // Xamarin.Essentials records the launch once per process, from its static
                // constructor. This stub records it on first use instead, and again whenever
                // FileSystem.AppDataDirectory differs from the folder last tracked. In that case
                // it re-reads the version and build history from Preferences.
                if (versionTrail != null && trackedDirectory == directory)
                {
                    return;
                }
                trackedDirectory = directory;

                isFirstLaunchEver = !Preferences.ContainsKey(versionsKey, sharedName) || !Preferences.ContainsKey(buildsKey, sharedName);
                if (isFirstLaunchEver)
                {
                    versionTrail = new Dictionary<string, List<string>>
                    {
                        { versionsKey, new List<string>() },
                        { buildsKey, new List<string>() }
                    };
                }
                else
                {
                    versionTrail = new Dictionary<string, List<string>>
                    {
                        { versionsKey, ReadHistory(versionsKey).ToList() },
                        { buildsKey, ReadHistory(buildsKey).ToList() }
                    };
                }

                isFirstLaunchForCurrentVersion = !versionTrail[versionsKey].Contains(CurrentVersion);
                if (isFirstLaunchForCurrentVersion)
                {
                    versionTrail[versionsKey].Add(CurrentVersion);
                }

                isFirstLaunchForCurrentBuild = !versionTrail[buildsKey].Contains(CurrentBuild);
                if (isFirstLaunchForCurrentBuild)
                {
                    versionTrail[buildsKey].Add(CurrentBuild);
                }

                if (isFirstLaunchForCurrentVersion || isFirstLaunchForCurrentBuild)
                {
                    WriteHistory(versionsKey, versionTrail[versionsKey]);
                    WriteHistory(buildsKey, versionTrail[buildsKey]);
                }
            }
        }

        private static string[] ReadHistory(string key)
            => Preferences.Get(key, null, sharedName)?.Split(new[] { '|' }, System.StringSplitOptions.RemoveEmptyEntries) ?? new string[0];

        private static void WriteHistory(string key, IEnumerable<string> history)
            => Preferences.Set(key, string.Join("|", history), sharedName);

        private static string GetPrevious(string key)
        {
            EnsureTracked();
            lock (sync)
            {
                List<string> trail = versionTrail[key];
                return (trail.Count >= 2) ? trail[trail.Count - 2] : null;
            }
        }
    }
}
