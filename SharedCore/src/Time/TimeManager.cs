using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using SharedCore.Analytics;
using SharedCore.Exceptions;
using SharedCore.Logging;
using SharedCore.Server;

namespace SharedCore.Time
{
    /// <summary>
    /// The app's clock. Once a server heartbeat has told the server's time, the verified times
    /// follow the server's clock (the device clock plus the difference seen then); before that
    /// they are the device clock.
    /// </summary>
    public static class TimeManager
    {
        private const string DEBUG_TAG = nameof(TimeManager);

        /// <summary>
        /// A device clock further off the server's than this is refused by ValidateDeviceTime.
        /// </summary>
        public static readonly TimeSpan MaximumDeviceTimeDeviation = TimeSpan.FromMinutes(5);

        private static TimeSpan serverOffset = TimeSpan.Zero;

        /// <summary>
        /// Records the server's UTC time as seen just now.
        /// </summary>
        internal static void SetServerTime(DateTime serverUtc)
        {
            serverOffset = serverUtc - DateTime.UtcNow;
        }

        public static DateTime GetTimeUTC()
        {
            return DateTime.UtcNow + serverOffset;
        }

        public static DateTime GetTimeLocal()
        {
            return GetTimeUTC().ToLocalTime();
        }

        /// <summary>
        /// The device clock as it is, not corrected by the server's time.
        /// </summary>
        public static DateTime GetUnverifiedTimeLocal()
        {
            return DateTime.Now;
        }

        /// <summary>
        /// The UTC time from the internet (the servers' heartbeats); the device's time when no
        /// server can be asked.
        /// </summary>
        public static async Task<DateTime> GetInternetUtcTime(IConnectionStatusManager connectionStatus)
        {
            if (connectionStatus != null && connectionStatus.HasInternetConnection)
            {
                try
                {
                    await connectionStatus.GetConnectionStatus<AbstractServerConnection>(true);
                }
                catch (Exception e)
                {
                    Logger.Warn(DEBUG_TAG, $"Unable to ask the server for the time: {e.Message}");
                }
            }
            return GetTimeUTC();
        }

        /// <summary>
        /// Asks the server of type TServer for its time and refuses a device clock that is more
        /// than five minutes off it (AutomaticallySettingsNotEnabled: the user must turn on
        /// automatic date and time). Without contact to the server the clock is not checked.
        /// </summary>
        public static async Task ValidateDeviceTime<TServer>(IConnectionStatusManager connectionStatus, IAnalytics analytics) where TServer : AbstractServerConnection
        {
            ServerConnectionState state = await connectionStatus.GetConnectionStatus<TServer>(true);
            if (state != ServerConnectionState.Connected)
            {
                Logger.Info(DEBUG_TAG, $"Device time not validated, server state {state}");
                return;
            }

            TimeSpan deviation = serverOffset.Duration();
            if (deviation > MaximumDeviceTimeDeviation)
            {
                Logger.Warn(DEBUG_TAG, $"Device time is {deviation} off the server's time");
                analytics?.TrackEvent("Device time deviates", new Dictionary<string, string>
                {
                    { "DeviationMinutes", ((int)deviation.TotalMinutes).ToString() }
                });
                throw new SharedCoreException(SharedCoreErrorCode.AutomaticallySettingsNotEnabled, "The device's date and time differ from the server's. Turn on automatic date and time.");
            }
        }
    }
}
