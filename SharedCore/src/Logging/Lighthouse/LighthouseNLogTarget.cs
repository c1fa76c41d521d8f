using System;
using System.Collections.Generic;
using System.Net.Http;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using Newtonsoft.Json;
using NLog;
using NLog.Targets;

namespace SharedCore.Logging.Lighthouse
{
    /// <summary>
    /// Where and how much the app sends to the Lighthouse log server.
    /// </summary>
    public class LighthouseTargetConfig
    {
        public bool IsEnabled { get; set; }

        /// <summary>
        /// The customer system (the licence key).
        /// </summary>
        public string SystemIdentifier { get; set; } = string.Empty;

        public string DeviceIdentifier { get; set; } = string.Empty;

        public string ServerUrl { get; set; } = string.Empty;

        /// <summary>
        /// 0 sends nothing, 1 errors, 2 warnings, 3 information, 4 debug, 5 and above everything.
        /// </summary>
        public int LogLevel { get; set; }

        public string DeviceModel { get; set; } = string.Empty;

        public string DeviceOSVersion { get; set; } = string.Empty;

        public string SoftwareVersion { get; set; } = string.Empty;
    }

    /// <summary>
    /// An NLog target that posts each log event (as JSON) to the Lighthouse log server, once it
    /// is configured and enabled and the event's level is within the configured level.
    /// </summary>
    [Target("Lighthouse")]
    public class LighthouseNLogTarget : AsyncTaskTarget
    {
        private static readonly HttpClient httpClient = new HttpClient { Timeout = TimeSpan.FromSeconds(30) };

        private LighthouseTargetConfig config = new LighthouseTargetConfig();

        internal void Configure(LighthouseTargetConfig lighthouseTargetConfig)
        {
            config = lighthouseTargetConfig ?? new LighthouseTargetConfig();
        }

        private static NLog.LogLevel MinimumLevel(int configuredLevel)
        {
            switch (configuredLevel)
            {
                case 1: return NLog.LogLevel.Error;
                case 2: return NLog.LogLevel.Warn;
                case 3: return NLog.LogLevel.Info;
                case 4: return NLog.LogLevel.Debug;
                default: return NLog.LogLevel.Trace;
            }
        }

        protected override async Task WriteAsyncTask(LogEventInfo logEvent, CancellationToken cancellationToken)
        {
            LighthouseTargetConfig current = config;
            if (!current.IsEnabled || current.LogLevel <= 0 || string.IsNullOrWhiteSpace(current.ServerUrl)
                || logEvent.Level < MinimumLevel(current.LogLevel))
            {
                return;
            }

            var entry = new Dictionary<string, object>
            {
                { "SystemIdentifier", current.SystemIdentifier },
                { "DeviceIdentifier", current.DeviceIdentifier },
                { "DeviceModel", current.DeviceModel },
                { "DeviceOSVersion", current.DeviceOSVersion },
                { "SoftwareVersion", current.SoftwareVersion },
                { "Timestamp", logEvent.TimeStamp.ToUniversalTime().ToString("o") },
                { "Level", logEvent.Level.Name },
                { "Message", logEvent.FormattedMessage },
                { "Exception", logEvent.Exception?.ToString() }
            };

            using (StringContent content = new StringContent(JsonConvert.SerializeObject(entry), Encoding.UTF8, "application/json"))
            {
                using (HttpResponseMessage response = await httpClient.PostAsync(current.ServerUrl, content, cancellationToken))
                {
                    // A refused entry is dropped; logging must not fail the app.
                }
            }
        }
    }
}
