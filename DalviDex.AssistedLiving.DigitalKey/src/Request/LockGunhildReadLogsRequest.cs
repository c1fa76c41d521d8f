/*
 * Downloads the event log of a Gunhild lock over Bluetooth and saves it as a file.
 * CreateLockSession validates the transport and protocol, keeps the lock, and starts a read-logs
 * session limited to RecordsToDownload. It subscribes to that session's progress and completion
 * events. Progress events become localized status text with a percentage and a time estimate. The
 * completion handler writes the bytes into the lock-log folder and stores the path in the response
 * that CreateResponse returns, while DestroyLockSession clears the lock and removes both handlers.
 */
using System;
using System.IO;
using System.Threading.Tasks;
using SharedCore.Logging;
using DalviDex.AssistedLiving.DigitalKey.Communication.Transports;
using DalviDex.AssistedLiving.DigitalKey.Exceptions;
using DalviDex.AssistedLiving.DigitalKey.Model;
using DalviDex.AssistedLiving.DigitalKey.Model.Reports;
using DalviDex.AssistedLiving.DigitalKey.Response;
using DalviDex.AssistedLiving.DigitalKey.Sessions;
using DalviDex.AssistedLiving.DigitalKey.Sessions.Gunhild;
using DalviDex.Bluetooth.Transport;

namespace DalviDex.AssistedLiving.DigitalKey.Request
{
    /// <summary>
    /// Represents a LockGunhildReadLogsRequest
    /// </summary>
    public sealed class LockGunhildReadLogsRequest : AbstractLockSingleSessionRequest<LockGunhildReadLogsResponse>
    {
        private readonly string DEBUG_TAG;
        
        /// <summary>
        /// One response object for the whole request; the completion handler sets its FilePath, and
        /// CreateResponse returns this same instance.
        /// </summary>
        private readonly LockGunhildReadLogsResponse lockGunhildReadLogsResponse =
            new LockGunhildReadLogsResponse();

        /// <summary>
        /// Set for each session; the completion handler needs its serial number to name the file.
        /// </summary>
        private Lock currentLockDevice;
        
        /// <summary>
        /// Gets and sets number of records to download
        /// </summary>
        public int RecordsToDownload { get; set; } = int.MaxValue;
        
        /// <summary>
        /// Initializes an instance of <see cref="LockGunhildReadLogsRequest"/>
        /// </summary>
        /// <param name="lockId">The lock identifier</param>
        public LockGunhildReadLogsRequest(string lockId) : base(lockId)
        {
            DEBUG_TAG = LockId + " - LockGunhildReadLogsRequest";
        }

        internal override void CreateSessionFailedReport(Exception exception)
        {
            var digitalKeyException = exception as DigitalKeyException;

            Logger.Debug(DEBUG_TAG, "Adding comm-fail report for submission to backend 'later'");

            OnCreateLockReport(new CommunicationFailedLockReport
            {
                ErrorCode = digitalKeyException?.ErrorCode ?? 0xFF,
                MinorErrorCode = digitalKeyException?.MinorErrorCode ?? 0
            });
        }

        internal override Task<AbstractSession> CreateLockSession(AbstractTransport transport, Lock lockObject)
        {
            // Verify parameters
            if (!(transport is BleCentralSessionTransport bleCentralSessionTransport))
                throw new DigitalKeyException(DigitalKeyErrorCode.IncompatibleLockTransport);
            if (lockObject.Protocol != LockProtocolType.Gunhild)
                throw new DigitalKeyException(DigitalKeyErrorCode.DeviceDontSupportLockProtocol);

            currentLockDevice = lockObject;

            var dfuSessionTransport = new DfuSessionTransport(Core.BluetoothManager, lockObject.SerialNumber,
                lockObject.DeviceAddress, lockObject.DiscoveredIdentifier);
            var deviceInformationTransport = new DeviceInformationSessionTransport(Core.BluetoothManager, lockObject.SerialNumber,
                lockObject.DeviceAddress, lockObject.DiscoveredIdentifier);

            // RecordsToDownload is read at this point, so changing it after the session exists
            // does not affect that session; unless the caller lowers it, int.MaxValue is passed.
            var readLogsSession = new GunhildReadLogsSession(bleCentralSessionTransport, dfuSessionTransport,
                deviceInformationTransport, lockObject.ObjectId, RecordsToDownload, Core.DigitalKeyManager.Authorization,
                Core.Settings, Core.Analytics, Core.DigitalKeyManager.Model, Core.BluetoothManager);
            // Both handlers are attached here and detached in DestroyLockSession.
            readLogsSession.LogDownloadCompleted += GunhildReadLogsSession_LogDownloadCompleted;
            readLogsSession.LogDownloadProgress += GunhildReadLogsSession_LogDownloadProgress;

            return Task.FromResult<AbstractSession>(readLogsSession);
        }

        /// <summary>
        /// Overrides the <see cref="AbstractRequest{TResponse}.CreateResponse"/>>
        /// </summary>
        protected override Task<LockGunhildReadLogsResponse> CreateResponse()
        {
            return Task.FromResult(lockGunhildReadLogsResponse);
        }

        private void GunhildReadLogsSession_LogDownloadProgress(object sender, LogDownloadProgressEventArgs e)
        {
            // Status text is the localized downloading label, then the percentage on its own line;
            // for example, 42 gives "42%".
            var message = SharedResources.Resources.SharedResource.TextDownloadingLogs + Environment.NewLine +
                          e.PercentComplete + "%" + Environment.NewLine;
            // Minutes are truncated to a whole number: an estimate of 2.9 minutes shows 2, while
            // 0.9 minutes becomes 0 and shows the less-than-a-minute text instead.
            message += (int)e.EstimatedTimeLeft.TotalMinutes > 0
                ? string.Format(
                    SharedResources.Resources.SharedResource.TextDownloadLogsEstimatedTimeRemaining,
                    (int)e.EstimatedTimeLeft.TotalMinutes)
                : SharedResources.Resources.SharedResource.TextGenericLessThanAMinute;
            // Passes true with the percentage and the stop text; the completion handler later
            // passes false, -1 and null instead.
            UpdateStatus(message, true, e.PercentComplete,
                SharedResources.Resources.SharedResource.TextReadLockLogsStop);
        }

        private void GunhildReadLogsSession_LogDownloadCompleted(object sender, LogDownloadCompletedEventArgs e)
        {
            // Status switches to saving before the lock check and the file write.
            UpdateStatus(SharedResources.Resources.SharedResource.TextGenericSaving, false, -1, null);
            // The file name depends on the stored lock, so with no lock set the handler only logs
            // an error and saves nothing.
            if (currentLockDevice == null)
            {
                Logger.Error(DEBUG_TAG, "No lockdevice available unable to handle downloaded logs");
                return;
            }

            Logger.Info(DEBUG_TAG, $"Read {e.LogData.Length} bytes of LogData from LockDevice, saving to disk.");
            // The name depends only on the serial number; for example, serial 1234 gives
            // LockLog_1234.log, so a later download from the same lock overwrites the earlier
            // file.
            var fileName = $"LockLog_{currentLockDevice.SerialNumber}.log";
            var filePath = Path.Combine(LogFiles.GetLogFilePath(LogFileType.LockLogs), fileName);
            File.WriteAllBytes(filePath, e.LogData);

            // The path is set only after the write returns, so FilePath stays unset if no lock was
            // stored or the write throws.
            lockGunhildReadLogsResponse.FilePath = filePath;
        }

        internal override Task DestroyLockSession(AbstractSession session)
        {
            currentLockDevice = null;

            // Only a read-logs session carries these handlers, so other session types are skipped.
            if (session is GunhildReadLogsSession readLogsSession)
            {
                readLogsSession.LogDownloadCompleted -= GunhildReadLogsSession_LogDownloadCompleted;
                readLogsSession.LogDownloadProgress -= GunhildReadLogsSession_LogDownloadProgress;
            }
            return Task.CompletedTask;
        }
    }
}
