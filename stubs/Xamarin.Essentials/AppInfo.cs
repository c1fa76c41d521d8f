// Stands in for Xamarin.Essentials.AppInfo (Xamarin.Essentials 1.8.1): the version of the app package, read from the app's assembly.
using System;
using System.Reflection;

namespace Xamarin.Essentials
{
    /// <summary>
    /// The app package is the assembly of the activity handed to Platform.Init (the entry assembly before that).
    /// VersionString is its informational version, or Major.Minor.Build of its assembly version; BuildString is
    /// the revision of its assembly version (Android's version code).
    /// </summary>
    public static class AppInfo
    {
        public static string VersionString
        {
            get
            {
                Assembly assembly = AppAssembly;
                AssemblyInformationalVersionAttribute informational = assembly?.GetCustomAttribute<AssemblyInformationalVersionAttribute>();
                if (!string.IsNullOrWhiteSpace(informational?.InformationalVersion))
                {
                    return informational.InformationalVersion;
                }
                return AppVersion.ToString(3);
            }
        }

        public static string BuildString => AppVersion.Revision < 0 ? "0" : AppVersion.Revision.ToString();

        private static Assembly AppAssembly => Platform.CurrentActivity?.GetType().Assembly ?? Assembly.GetEntryAssembly();

        private static Version AppVersion => AppAssembly?.GetName().Version ?? new Version(1, 0, 0, 0);
    }
}
