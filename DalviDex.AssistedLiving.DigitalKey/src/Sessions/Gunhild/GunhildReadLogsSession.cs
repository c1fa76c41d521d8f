/*
 * Downloads the newest log records from a lock in chunks sized from the link MTU, reporting
 * progress along the way and finally delivering all the bytes at once. ExecuteAuthenticatedSession
 * asks the lock for its record count and caps it at maxLockLogsToRead. It then requests chunks
 * from the highest index downward, inserting each reply at the front of a list.
 * LogDownloadProgress is raised on every fifth chunk once an ETA exists. LogDownloadCompleted
 * always receives the chunks merged into one array. Cancel sets a token that stops the loop after
 * the current chunk.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using SharedCore.Analytics;
using SharedCore.Helpers.Progress;
using SharedCore.Logging;
using SharedCore.Settings;
using Resources = SharedResources.Resources;
using DalviDex.AssistedLiving.DigitalKey.Authorization;
using DalviDex.AssistedLiving.DigitalKey.Communication.Transports;
using DalviDex.AssistedLiving.DigitalKey.Model;

namespace DalviDex.AssistedLiving.DigitalKey.Sessions.Gunhild
{
    /// <summary>
    /// PercentComplete uses integer division. For example, 37 of 120 records gives 3700 / 120 = 30.
    /// A totalRecords of 0 would throw DivideByZeroException.
    /// </summary>
    internal class LogDownloadProgressEventArgs
    {
        public LogDownloadProgressEventArgs(int totalRecords, int transferedRecords, TimeSpan estimatedTimeLeft)
        {
            this.TotalRecords = totalRecords;
            this.TransferedRecords = transferedRecords;
            this.PercentComplete = transferedRecords * 100 / totalRecords;
            this.EstimatedTimeLeft = estimatedTimeLeft;
        }
        internal int TotalRecords { get; }
        internal int TransferedRecords { get; }
        internal int PercentComplete { get; }
        internal TimeSpan EstimatedTimeLeft { get; }
    }

    /// <summary>
    /// Concatenates the chunks in list order into one array. An empty list yields an empty array.
    /// </summary>
    internal class LogDownloadCompletedEventArgs
    {
        internal byte[] LogData { get; } = new byte[0];

        internal LogDownloadCompletedEventArgs(List<byte[]> logData)
        {
            var allLogs = new List<byte>();
            foreach (var log in logData)
            {
                allLogs.AddRange(log);
            }

            this.LogData = allLogs.ToArray();
        }
    }

    internal class GunhildReadLogsSession : AbstractAuthenticatedGunhildLockSession
    {
        private readonly string DEBUG_TAG;

        private readonly CancellationTokenSource downloadCancellationTokenSource = new CancellationTokenSource();
        private readonly int maxLockLogsToRead;

        internal event EventHandler<LogDownloadCompletedEventArgs> LogDownloadCompleted;
        internal event EventHandler<LogDownloadProgressEventArgs> LogDownloadProgress;

        internal GunhildReadLogsSession(
            BleCentralSessionTransport transport,
            DfuSessionTransport dfuTransport,
            DeviceInformationSessionTransport deviceInformationTransport,
            string lockId,
            int maxLockLogsToRead,
            IDigitalKeyAuthorization authorization,
            ISettingsManager settings,
            IAnalytics analytics,
            ModelManager model,
            DalviDex.Bluetooth.Interfaces.IBluetoothManager bluetoothManager)
            : base(transport, dfuTransport, deviceInformationTransport, lockId, authorization, settings, analytics, model, bluetoothManager)
        {
            this.maxLockLogsToRead = maxLockLogsToRead;
            this.DEBUG_TAG = lockId + " - GunhildReadLogsSession";
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                // Clearing the events drops all subscribers, so nothing is raised to them after
                // disposal.
                this.LogDownloadCompleted = null;
                this.LogDownloadProgress = null;
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// The token stops the download loop at its next check. The completed event still fires
        /// with whatever was collected.
        /// </summary>
        public override bool Cancel()
        {
            this.downloadCancellationTokenSource.Cancel();
            return base.Cancel();
        }

        protected override async Task ExecuteAuthenticatedSession()
        {
            Logger.Debug(DEBUG_TAG, "Executing authenticated session");

            //Check MTU coming from hardware
            var maxRecordsEachGet = (int)Math.Floor((GunhildCommunicator.Protocol.Transport.Mtu - 3 - 12) / 4.0);

            this.UpdateSessionStatus(Resources.SharedResource.TextDownloadingLogs);
            var totalNumberOfRecordsInLock = await this.GunhildCommunicator.GetLogInfo();

            //Find how many records to download
            int recordsToDownload = Math.Min(this.maxLockLogsToRead, totalNumberOfRecordsInLock);
            int recordsLeftToDownload = recordsToDownload;
            Logger.Info(DEBUG_TAG, $"Found {totalNumberOfRecordsInLock} records in Lock, Max allowed records to download is: { this.maxLockLogsToRead }, Downloading: { recordsLeftToDownload } records, Each get: { maxRecordsEachGet } records");
    
            List<byte[]> logData = new List<byte[]>();

            int recordsDownloaded = 0;

            // This first value is used only to plan the number of requests. For example, 100
            // records at 58 per request gives ceiling(100 / 58) = 2 requests.
            int logsToGet = Math.Min(recordsLeftToDownload, maxRecordsEachGet);

            //Calculate on how many gets we will need to downloads records
            double numberOfGets = Math.Ceiling(Convert.ToDouble(recordsToDownload) / Convert.ToDouble(logsToGet));

            var progress = new EtaCalculator(10, 10);
            while (recordsLeftToDownload > 0 && !this.downloadCancellationTokenSource.IsCancellationRequested)
            {
                logsToGet = Math.Min(recordsLeftToDownload, maxRecordsEachGet);
                // Reads from the top down. With 100 left and 58 per request, the first request
                // covers indices 42–99 and the next covers 0–41.
                var firstIndex = recordsLeftToDownload - logsToGet;

                Logger.Debug(DEBUG_TAG, $"Reading {logsToGet} logs, starting from index {firstIndex}");
                var response = await this.GunhildCommunicator.GetLogData(firstIndex, logsToGet);
                // Inserting at the front keeps the final list ordered from the lowest index to the
                // highest.
                logData.Insert(0, response);

                var logsReceived = response.Length / 4;
                // An empty reply ends the download. On a short reply the chunk size shrinks to what
                // the lock returned and everything collected so far is dropped; the counts are
                // reset, so reading restarts from the newest records.
                if (logsReceived == 0)
                {
                    Logger.Debug(DEBUG_TAG, $"Received no logs for logsToGet ({logsToGet}), stopping download");
                    break;
                }
                if (logsReceived != logsToGet)
                {
                    Logger.Debug(DEBUG_TAG, $"Received logs ({logsReceived}) didnt match logsToGet ({logsToGet}), resetting logsToGet to received logs");
                    maxRecordsEachGet = logsReceived;
                    logData.Clear();
                    recordsLeftToDownload = recordsToDownload;
                    recordsDownloaded = 0;
                }
                else
                {
                    recordsDownloaded += logsToGet;
                    recordsLeftToDownload -= logsToGet;

                    Logger.Info(DEBUG_TAG, $"Downloaded {logData.Count} chunks of LogData so far");

                    // The fraction is chunks received divided by the planned request count. That
                    // count is not recalculated after a short reply shrinks the chunk size.
                    progress.Update(logData.Count / numberOfGets);

                    // Throttles progress events to every fifth chunk, and only once the calculator
                    // can estimate time remaining.
                    if (logData.Count % 5 == 0 && progress.ETAIsAvailable)
                    {
                        this.LogDownloadProgress?.Invoke(this, new LogDownloadProgressEventArgs(recordsToDownload, recordsDownloaded, progress.ETR));
                    }
                }
            }
            // Fires after a normal finish, an empty reply or a cancellation, each time with the
            // records gathered up to that point.
            this.LogDownloadCompleted?.Invoke(this, new LogDownloadCompletedEventArgs(logData));
        }
    }
}
