// Stands in for Xamarin.Essentials.FileSystem (Xamarin.Essentials 1.8.1): the app's folders on disk, named by RALTEVIA_DATA_DIR.
using System;
using System.IO;

namespace Xamarin.Essentials
{
    public static class FileSystem
    {
        /// <summary>The environment variable that names the app's data folder (a test or a run can use its own).</summary>
        public const string DataDirectoryVariable = "RALTEVIA_DATA_DIR";

        /// <summary>The app's private data folder: RALTEVIA_DATA_DIR, or a folder under the temp dir when it is not set.</summary>
        public static string AppDataDirectory
        {
            get
            {
                string directory = Environment.GetEnvironmentVariable(DataDirectoryVariable);
                if (string.IsNullOrWhiteSpace(directory))
                {
                    directory = Path.Combine(Path.GetTempPath(), "RalteVia");
                }
                directory = Path.GetFullPath(directory);
                Directory.CreateDirectory(directory);
                return directory;
            }
        }

        /// <summary>The app's cache folder, inside the data folder.</summary>
        public static string CacheDirectory
        {
            get
            {
                string directory = Path.Combine(AppDataDirectory, "cache");
                Directory.CreateDirectory(directory);
                return directory;
            }
        }
    }
}
