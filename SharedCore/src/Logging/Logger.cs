/*
 * Wraps NLog behind static methods. Setup builds a default configuration (a rolling app log file
 * plus a Lighthouse target) unless one is already loaded, ConfigureLighthouse hands settings to
 * the Lighthouse targets, and SetLogLevel moves the lower bound of the non-Lighthouse rules and
 * stores the level. Every write formats "[tag.member:line] message", drops it below minimumLevel,
 * and otherwise sends it to NLog and to ExternalLogger. setupLock serializes the configuration
 * changes.
 */
using System;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;
using NLog;
using NLog.Config;
using NLog.Targets;
using SharedCore.Logging.Lighthouse;
using SharedCore.Settings;
using SharedCore.Settings.Model;

namespace SharedCore.Logging
{
    /// <summary>
    /// The app's log, written through NLog. Every method returns the line it logged. Tags name the
    /// class that logs; member and line are filled in by the compiler unless a caller gives them.
    /// </summary>
    public static class Logger
    {
        private const string LOGGER_NAME = "RalteVia";
        private const string FILE_TARGET_NAME = "file";
        private const string LIGHTHOUSE_TARGET_NAME = "lighthouse";
        /// <summary>
        /// Timestamp, upper-case level and message separated by "|", with the exception's full
        /// ToString on a new line only when the event carries one.
        /// </summary>
        private const string LAYOUT = "${longdate}|${level:uppercase=true}|${message}${onexception:${newline}${exception:format=tostring}}";

        /// <summary>
        /// Guards LogManager.Configuration, nlogLogger and minimumLevel in Setup,
        /// ConfigureLighthouse and SetLogLevel; Write reads minimumLevel without taking it.
        /// </summary>
        private static readonly object setupLock = new object();
        private static NLog.Logger nlogLogger = LogManager.GetLogger(LOGGER_NAME);
        /// <summary>
        /// Filters in Write and WriteLazy before NLog sees an event and sets the file rule's lower
        /// bound in Setup. Starting at Debug, Developer (Trace) lines are dropped until a lower
        /// level is set.
        /// </summary>
        private static LogLevel minimumLevel = LogLevel.Debug;

        /// <summary>
        /// When set, every logged line is also handed to this action (for example the console).
        /// </summary>
        public static Action<string> ExternalLogger { get; set; }

        /// <summary>
        /// Sets NLog up: an NLog configuration that is already loaded (for example from an
        /// NLog.config naming the Lighthouse target) is kept; otherwise the app log file and a
        /// Lighthouse target are configured. Safe to call more than once.
        /// </summary>
        public static void Setup()
        {
            lock (setupLock)
            {
                LoggingConfiguration configuration = LogManager.Configuration;
                // Only an absent or target-less configuration is replaced; a loaded one with any
                // target is kept as it is, even without a file target.
                if (configuration == null || configuration.AllTargets.Count == 0)
                {
                    configuration = new LoggingConfiguration();

                    // The file rolls over above 5 * 1024 * 1024 = 5,242,880 bytes and keeps at
                    // most 3 archives. Its path is the same one ReportProblemRequest copies into a
                    // report.
                    FileTarget fileTarget = new FileTarget(FILE_TARGET_NAME)
                    {
                        FileName = LogFiles.GetLogFilePath(LogFileType.Normal),
                        Layout = LAYOUT,
                        ArchiveAboveSize = 5 * 1024 * 1024,
                        MaxArchiveFiles = 3,
                        KeepFileOpen = false
                    };
                    configuration.AddTarget(fileTarget);
                    // Uses the current minimumLevel, so a level set by SetLogLevel before Setup
                    // carries into the new configuration.
                    configuration.AddRule(minimumLevel, LogLevel.Fatal, fileTarget);

                    LighthouseNLogTarget lighthouseTarget = new LighthouseNLogTarget { Name = LIGHTHOUSE_TARGET_NAME };
                    configuration.AddTarget(lighthouseTarget);
                    // This rule passes every level; LighthouseNLogTarget does its own filtering by
                    // its configured LogLevel.
                    configuration.AddRule(LogLevel.Trace, LogLevel.Fatal, lighthouseTarget);

                    LogManager.Configuration = configuration;
                }

                // Taken again because the configuration may just have been replaced.
                nlogLogger = LogManager.GetLogger(LOGGER_NAME);
            }
        }

        /// <summary>
        /// Hands the Lighthouse settings to every Lighthouse target; one is added when the NLog
        /// configuration has none.
        /// </summary>
        public static void ConfigureLighthouse(LighthouseTargetConfig lighthouseTargetConfig)
        {
            lock (setupLock)
            {
                // Without any configuration, a new one is made that holds only the Lighthouse
                // target and is installed below.
                LoggingConfiguration configuration = LogManager.Configuration ?? new LoggingConfiguration();
                var lighthouseTargets = configuration.AllTargets.OfType<LighthouseNLogTarget>().ToList();
                if (lighthouseTargets.Count == 0)
                {
                    LighthouseNLogTarget lighthouseTarget = new LighthouseNLogTarget { Name = LIGHTHOUSE_TARGET_NAME };
                    configuration.AddTarget(lighthouseTarget);
                    configuration.AddRule(LogLevel.Trace, LogLevel.Fatal, lighthouseTarget);
                    lighthouseTargets.Add(lighthouseTarget);
                }

                foreach (var target in lighthouseTargets)
                {
                    target.Configure(lighthouseTargetConfig);
                }

                LogManager.Configuration = configuration;
                // Makes loggers created earlier, including nlogLogger, pick up an added target and
                // its rule.
                LogManager.ReconfigExistingLoggers();
            }
        }

        /// <summary>
        /// Sets the lowest level written to the log by its NLog name ("Trace", "Debug", "Info",
        /// "Warn", "Error", "Fatal") and stores it in the LogLevel setting. An unknown or empty
        /// name leaves the level unchanged.
        /// </summary>
        public static async Task SetLogLevel(string logLevelName, ISettingsManager settingsManager)
        {
            if (string.IsNullOrWhiteSpace(logLevelName))
            {
                return;
            }

            LogLevel logLevel;
            try
            {
                // An unknown name makes FromString throw ArgumentException, which is turned into a
                // warning and leaves the level and the setting untouched.
                logLevel = LogLevel.FromString(logLevelName);
            }
            catch (ArgumentException)
            {
                Warn(nameof(Logger), $"Unknown log level '{logLevelName}', keeping {minimumLevel.Name}");
                return;
            }

            lock (setupLock)
            {
                minimumLevel = logLevel;
                LoggingConfiguration configuration = LogManager.Configuration;
                if (configuration != null)
                {
                    foreach (LoggingRule rule in configuration.LoggingRules)
                    {
                        // Rules that send only to Lighthouse targets keep Trace..Fatal, because
                        // those targets filter by their own LogLevel; a rule with any other target
                        // gets the new range.
                        if (rule.Targets.Any(t => !(t is LighthouseNLogTarget)))
                        {
                            rule.SetLoggingLevels(logLevel, LogLevel.Fatal);
                        }
                    }
                    LogManager.ReconfigExistingLoggers();
                }
            }

            // Logged after the change, so it passes the new level's check: after "Error" this Info
            // line is dropped by Write but still returned.
            Info(nameof(Logger), $"Log level set to {logLevel.Name}");

            if (settingsManager != null)
            {
                // Stored after the in-memory change; with a null settingsManager the level holds
                // only until the app restarts.
                await settingsManager.UpdateCoreSetting(SharedSettingTypes.LogLevel, logLevel.Name);
            }
        }

        /// <summary>
        /// Detailed traces meant for developers; written at NLog's Trace level.
        /// </summary>
        public static string Developer(string tag, string cargo, [CallerMemberName] string memberName = "", [CallerLineNumber] int lineNumber = 0)
        {
            return Write(LogLevel.Trace, tag, cargo, null, memberName, lineNumber);
        }

        public static string Debug(string tag, string cargo, [CallerMemberName] string memberName = "", [CallerLineNumber] int lineNumber = 0)
        {
            return Write(LogLevel.Debug, tag, cargo, null, memberName, lineNumber);
        }

        /// <summary>
        /// Lines whose arguments are only computed when the level is written:
        /// string.Format(format, arguments()).
        /// </summary>
        public static string Debug(string tag, string format, Func<object[]> arguments, [CallerMemberName] string memberName = "", [CallerLineNumber] int lineNumber = 0)
        {
            return WriteLazy(LogLevel.Debug, tag, format, arguments, memberName, lineNumber);
        }

        public static string Developer(string tag, string format, Func<object[]> arguments, [CallerMemberName] string memberName = "", [CallerLineNumber] int lineNumber = 0)
        {
            return WriteLazy(LogLevel.Trace, tag, format, arguments, memberName, lineNumber);
        }

        public static string Info(string tag, string format, Func<object[]> arguments, [CallerMemberName] string memberName = "", [CallerLineNumber] int lineNumber = 0)
        {
            return WriteLazy(LogLevel.Info, tag, format, arguments, memberName, lineNumber);
        }

        private static string WriteLazy(LogLevel level, string tag, string format, Func<object[]> arguments, string memberName, int lineNumber)
        {
            // arguments() is never called for a dropped level, and the result is an empty string
            // rather than the formatted line. A format that does not match the arguments makes
            // string.Format throw.
            if (level < minimumLevel)
            {
                return string.Empty;
            }
            return Write(level, tag, string.Format(format, arguments()), null, memberName, lineNumber);
        }

        public static string Info(string tag, string cargo, [CallerMemberName] string memberName = "", [CallerLineNumber] int lineNumber = 0)
        {
            return Write(LogLevel.Info, tag, cargo, null, memberName, lineNumber);
        }

        public static string Warn(string tag, string cargo, Exception exception = null, [CallerMemberName] string memberName = "", [CallerLineNumber] int lineNumber = 0)
        {
            return Write(LogLevel.Warn, tag, cargo, exception, memberName, lineNumber);
        }

        public static string Error(string tag, string cargo, Exception exception = null, [CallerMemberName] string memberName = "", [CallerLineNumber] int lineNumber = 0)
        {
            return Write(LogLevel.Error, tag, cargo, exception, memberName, lineNumber);
        }

        public static string LogFatal(string tag, string cargo, Exception exception = null, [CallerMemberName] string memberName = "", [CallerLineNumber] int lineNumber = 0)
        {
            string line = Write(LogLevel.Fatal, tag, cargo, exception, memberName, lineNumber);
            // Waits up to 2 seconds so the fatal line reaches the targets before the process may
            // end.
            LogManager.Flush(TimeSpan.FromSeconds(2));
            return line;
        }

        private static string Write(LogLevel level, string tag, string message, Exception exception, string memberName, int lineNumber)
        {
            string line = string.IsNullOrEmpty(memberName)
                ? $"[{tag}] {message}"
                : $"[{tag}.{memberName}:{lineNumber}] {message}";

            // Lines below the level are still formatted and returned, but go neither to NLog nor
            // to ExternalLogger.
            if (level < minimumLevel)
            {
                return line;
            }

            LogEventInfo logEvent = new LogEventInfo(level, LOGGER_NAME, line)
            {
                Exception = exception
            };
            // The tag is also kept as an event property for layouts or targets that read it.
            logEvent.Properties["tag"] = tag;
            nlogLogger.Log(logEvent);

            // Runs synchronously on the logging thread after NLog; an exception thrown by the
            // action reaches the caller of the log method. Example text: "WARN [tag.member:12]
            // message" followed by the exception on a new line.
            ExternalLogger?.Invoke($"{level.Name.ToUpperInvariant()} {line}{(exception != null ? Environment.NewLine + exception : string.Empty)}");

            return line;
        }
    }
}
