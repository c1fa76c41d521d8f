using System.IO;
using SharedCore.Device;

namespace SharedCore.Logging
{
    public enum LogFileType
    {
        Normal,
        LockLogs
    }

    /// <summary>
    /// Where the app writes its logs: a "logs" folder in the app's data folder.
    /// </summary>
    public static class LogFiles
    {
        private const string LOG_FOLDER = "logs";
        private const string LOCK_LOG_FOLDER = "locklogs";
        private const string LOG_FILE = "app.log";

        /// <summary>
        /// Normal gives the app's log file; LockLogs gives the folder that lock log files are
        /// written to. The folder is created when missing.
        /// </summary>
        public static string GetLogFilePath(LogFileType logFileType)
        {
            string logFolder = Path.Combine(SharedEssentials.GetFileSystem.AppDataDirectory, LOG_FOLDER);
            switch (logFileType)
            {
                case LogFileType.LockLogs:
                    string lockLogFolder = Path.Combine(logFolder, LOCK_LOG_FOLDER);
                    Directory.CreateDirectory(lockLogFolder);
                    return lockLogFolder;
                default:
                    Directory.CreateDirectory(logFolder);
                    return Path.Combine(logFolder, LOG_FILE);
            }
        }
    }
}
