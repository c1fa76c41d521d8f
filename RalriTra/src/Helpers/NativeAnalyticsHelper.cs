/*
 * Sends crash and exit data to analytics. Unhandled exceptions from .NET and from the Android
 * bridge are reported to App Center with the tail of the normal log file. On Android 11 and later,
 * the system's record of the previous process exit is sent as a ShutdownReason event, and a
 * timestamp in Preferences keeps each exit from being sent twice across starts.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Android.App;
using Android.Content;
using Android.OS;
using Android.Runtime;
using Microsoft.AppCenter.Crashes;
using SharedCore.Analytics;
using SharedCore.Logging;
using Xamarin.Essentials;

namespace RalriTra.Helpers
{
    public static class NativeAnalyticsHelper
    {
        private const string DEBUG_TAG = nameof(NativeAnalyticsHelper);
        private const string LAST_TRACKED_EXIT = "NativeAnalyticsHelper.LastTrackedExitTimestamp";
        private const int LOG_LINES = 50;

        /// <summary>
        /// Set before the handlers are added, so a second call returns at once; without it, each
        /// attachment would report a crash again.
        /// </summary>
        private static bool errorLogsAttached;

        /// <summary>
        /// Crash reports get the app's log: an unhandled exception is sent to App Center with the
        /// last lines of the log file. Attached once per process.
        /// </summary>
        public static void AttachErrorLogsCallback()
        {
            if (errorLogsAttached)
                return;
            errorLogsAttached = true;
            // ExceptionObject need not be an Exception; the cast then gives null and
            // TrackErrorWithLog ignores it.
            AppDomain.CurrentDomain.UnhandledException += (sender, e) => TrackErrorWithLog(e.ExceptionObject as Exception);
            AndroidEnvironment.UnhandledExceptionRaiser += (sender, e) => TrackErrorWithLog(e.Exception);
        }

        /// <summary>
        /// Reports why the app's last process ended (Android 11 and later), once per exit.
        /// </summary>
        public static void TrackShutdownReason(Context context, IAnalytics analytics)
        {
            if (Build.VERSION.SdkInt < BuildVersionCodes.R)
                return;

            ActivityManager activityManager = context.GetSystemService(Context.ActivityService) as ActivityManager;
            ApplicationExitInfo lastExit = activityManager?.GetHistoricalProcessExitReasons(context.PackageName, 0, 1).FirstOrDefault();
            // Only the newest exit is asked for (at most one entry). Example: stored 1000 and exit
            // at 1000 means it was sent already, so the method returns; a later exit at 2500
            // passes. On first run the stored value defaults to 0, so any exit is reported.
            if (lastExit == null || lastExit.Timestamp <= Preferences.Get(LAST_TRACKED_EXIT, 0L))
                return;

            // Stored before the event is sent, so a later start skips this exit even when
            // analytics is null.
            Preferences.Set(LAST_TRACKED_EXIT, lastExit.Timestamp);
            Logger.Info(DEBUG_TAG, $"Last shutdown: {ReasonName(lastExit.Reason)} {lastExit.Description}");
            analytics?.TrackEvent("ShutdownReason", new Dictionary<string, string>
            {
                { "Reason", ReasonName(lastExit.Reason) },
                { "Description", lastExit.Description ?? string.Empty },
                { "Timestamp", DateTimeOffset.FromUnixTimeMilliseconds(lastExit.Timestamp).ToString("o") }
            });
        }

        private static void TrackErrorWithLog(Exception exception)
        {
            if (exception == null)
                return;
            string log = string.Empty;
            try
            {
                string path = LogFiles.GetLogFilePath(LogFileType.Normal);
                if (File.Exists(path))
                {
                    // FileShare.ReadWrite lets the file be opened while another writer still has
                    // it open.
                    using (FileStream stream = new FileStream(path, FileMode.Open, FileAccess.Read, FileShare.ReadWrite))
                    using (StreamReader reader = new StreamReader(stream))
                    {
                        string[] lines = reader.ReadToEnd().Split('\n');
                        // Keeps the last LOG_LINES lines: 120 lines give Skip(70) and leave 50,
                        // while 30 lines give Max(0, -20), which is Skip(0), and all are kept.
                        log = string.Join("\n", lines.Skip(Math.Max(0, lines.Length - LOG_LINES)));
                    }
                }
            }
            catch (Exception e)
            {
                // A read failure goes into the report in place of the log, so the crash is still
                // tracked.
                log = $"Log not readable: {e.Message}";
            }
            Crashes.TrackError(exception, new Dictionary<string, string> { { "Log", log } });
        }

        /// <summary>
        /// Codes not listed here give "Unknown".
        /// </summary>
        private static string ReasonName(int reason)
        {
            switch (reason)
            {
                case ApplicationExitInfo.ReasonExitSelf: return "ExitSelf";
                case ApplicationExitInfo.ReasonSignaled: return "Signaled";
                case ApplicationExitInfo.ReasonLowMemory: return "LowMemory";
                case ApplicationExitInfo.ReasonCrash: return "Crash";
                case ApplicationExitInfo.ReasonCrashNative: return "CrashNative";
                case ApplicationExitInfo.ReasonAnr: return "Anr";
                case ApplicationExitInfo.ReasonInitializationFailure: return "InitializationFailure";
                case ApplicationExitInfo.ReasonPermissionChange: return "PermissionChange";
                case ApplicationExitInfo.ReasonExcessiveResourceUsage: return "ExcessiveResourceUsage";
                case ApplicationExitInfo.ReasonUserRequested: return "UserRequested";
                case ApplicationExitInfo.ReasonUserStopped: return "UserStopped";
                case ApplicationExitInfo.ReasonDependencyDied: return "DependencyDied";
                case ApplicationExitInfo.ReasonOther: return "Other";
                default: return "Unknown";
            }
        }
    }
}
