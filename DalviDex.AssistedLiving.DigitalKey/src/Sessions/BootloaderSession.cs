/*
 * Uploads a firmware image to a device bootloader over a given transport through a
 * BootloaderCommunicator. Execute parses the image as Intel HEX for ARM or PIC and validates it.
 * For PIC only, it then queries the bootloader size, patches the image and initialises the boot
 * mode. It sends the records one at a time until the parser returns an empty one. During the
 * transfer it reports percent and an estimated remaining time, both through UpdateSessionStatus
 * and the OnProgressChange event. Dispose drops all event subscribers.
 */
using System;
using System.Threading.Tasks;
using SharedCore.Analytics;
using SharedCore.Logging;
using SharedCore.Time;
using SharedCore.Settings;
using SharedResources.Resources;
using DalviDex.AssistedLiving.DigitalKey.Exceptions;
using DalviDex.AssistedLiving.DigitalKey.Model;
using DalviDex.AssistedLiving.DigitalKey.Communication.Communicators;
using DalviDex.Bluetooth.Transport;

namespace DalviDex.AssistedLiving.DigitalKey.Sessions
{
    internal class BootloaderSession : AbstractCommunicatorSession
    {
        /// <summary>
        /// Carries the percent done and the estimated time left. It is raised only when a measuring
        /// window of more than five seconds closes, not after every record.
        /// </summary>
        public event Action<int, TimeSpan> OnProgressChange;

        readonly string DEBUG_TAG = "BootloaderSession";
        readonly FirmwareFile FirmwareFile;

        internal BootloaderSession(AbstractTransport transport, FirmwareFile file, ISettingsManager settings, IAnalytics analytics) : base(settings, analytics, new BootloaderCommunicator(transport))
        {
            Logger.Debug(DEBUG_TAG, "Created!");
            FirmwareFile = file;
        }

        // ****************************************************
        // Communicator
        // ****************************************************

        internal BootloaderCommunicator Communicator => GetCommunicator<BootloaderCommunicator>();

        /// <summary>
        /// Shows the reconnect text on a retry and the first-connect text otherwise, and completes
        /// at once.
        /// </summary>
        internal override Task SetSettingsUpStatus(bool isRetry, int nbrOfAttemptsLeft)
        {
            UpdateSessionStatus(isRetry ? SharedResource.TextConnectingAgain : SharedResource.TextConnectingToLock, true);

            return Task.CompletedTask;
        }

        internal override void SetSetupFailedStatus()
        {
            UpdateSessionStatus(SharedResource.TextFailedToConnect, false);
        }

        /// <summary>
        /// The requested behaviour is ignored, and the base cleanup always runs with Gracefully.
        /// </summary>
        protected override async Task<bool> Cleanup(SessionCleanupBehaviour behaviour = SessionCleanupBehaviour.Gracefully)
        {
            Logger.Info(DEBUG_TAG, "Cleanup session: force transport disconnection!");
            var res = await base.Cleanup(SessionCleanupBehaviour.Gracefully);

            return res;
        }

        protected override async Task<bool> Execute()
        {
            Logger.Debug(DEBUG_TAG, "Executing!");

            UpdateSessionStatus(SharedResource.PreparingForFirmwareUpgrade, false);

            // Missing content fails before the parser is built and before any traffic reaches the
            // bootloader.
            if (FirmwareFile.FileContent == null)
            {
                throw new ArgumentNullException("No firmware content available");
            }

            AbstractIntelHexFile intelHexFile;

            // The architecture decides the parser type; an unsupported value ends the session with
            // LegacyFirmwareUpgradeFailed.
            switch (FirmwareFile.ArchitectureType)
            {
                case FirmwareArchitectureType.Arm:
                    Logger.Debug(DEBUG_TAG, "Creating IntelHex-file for ARM!");
                    intelHexFile = new ArmIntelHexFile(FirmwareFile.FileContent.Content);
                    break;
                case FirmwareArchitectureType.Pic:
                    Logger.Debug(DEBUG_TAG, "Creating IntelHex-file for PIC!");
                    intelHexFile = new PicIntelHexFile(FirmwareFile.FileContent.Content);
                    break;
                default:
                    Logger.Warn(DEBUG_TAG, $"Failed creating IntelHex file -- unsupported type: {FirmwareFile.ArchitectureType}");
                    throw new DigitalKeyException(DigitalKeyErrorCode.LegacyFirmwareUpgradeFailed, $"Unsupported type: {FirmwareFile.ArchitectureType}");
            }

            Logger.Debug(DEBUG_TAG, "Ensure IntelHex-file is valid!");

            if (!intelHexFile.CheckValidFile())
            {
                throw new Exception("Created IntelHex-file is invalid!");
            }

            await Task.Delay(100);

            // ARM images skip patching and InitBoot altogether and go straight to the record
            // transfer.
            if (intelHexFile is PicIntelHexFile) // Only PIC files need patching
            {
                Logger.Info(DEBUG_TAG, "Extract boot-loader size..");

                // If the size query below throws, this default is the value passed to PatchFile.
                var bootLoaderSize = 1234;

                try
                {
                    bootLoaderSize = await Communicator.GetBootloaderSize();
                }
                catch (Exception ex)
                {
                    Logger.Error(DEBUG_TAG, $"Silently failed extracting boot loader size... ignore and proceed: {ex}", ex);
                }

                Logger.Debug(DEBUG_TAG, $"Applying patch to PIC IntelHex-file using boot-loader size: {bootLoaderSize}");
                intelHexFile.PatchFile(bootLoaderSize);

                Logger.Debug(DEBUG_TAG, "Initializing BootloaderComm");
                // A false result aborts before any record is sent.
                var bootInitialized = await Communicator.InitBoot();

                if (!bootInitialized)
                {
                    throw new DigitalKeyException(DigitalKeyErrorCode.LegacyFirmwareUpgradeFailed, "Failed initializing communicator!");
                }
            }

            Logger.Info(DEBUG_TAG, "Start the actual transfer of data, one record at a time...");
            UpdateSessionStatus(SharedResource.StartingFirmwareUpgradeDataTransfer, false);

            // Get start record
            var nextRecord = intelHexFile.GetFirstRecord();

            // While data to be send
            var done = false;
            // Zero means no timing reference yet; it is set after the first record is sent.
            long dateTimeEstimateLastReference = 0;
            var nbrOfTransferredRecordsSinceLastReference = 0;
            var totalNbrOfRecords = intelHexFile.GetNbrOfRecords();
            var nbrOfSentRecords = 0;

            while (!done)
            {
                try
                {
                    // A false result and any thrown exception, including the one raised just
                    // below, both end up wrapped in the outer generic DigitalKeyException, with
                    // the original kept as the inner exception.
                    var res = await Communicator.SendLine(nextRecord);

                    if (!res)
                    {
                        throw new DigitalKeyException(DigitalKeyErrorCode.LegacyFirmwareUpgradeFailed, $"Failed sending data-chunk (record: {intelHexFile.CurrentRecordIndex}) to boot-loader!");
                    }
                }
                catch (Exception ex)
                {
                    throw new DigitalKeyException(DigitalKeyErrorCode.LegacyFirmwareUpgradeFailed, "Failed sending data to boot-loader!", ex);
                }

                // Counts the record just sent before computing; for example, 37 of 400 gives 3700
                // / 400 = 9.25, truncated to 9.
                var percent = (int)(++nbrOfSentRecords * 100.0 / totalNbrOfRecords);

                if (dateTimeEstimateLastReference == 0)
                {
                    dateTimeEstimateLastReference = TimeManager.GetTimeLocal().Ticks;
                }

                nbrOfTransferredRecordsSinceLastReference++;

                var now = TimeManager.GetTimeLocal().Ticks;
                var ticksSinceLastReference = now - dateTimeEstimateLastReference;

                // A tick is 100 ns, so 50,000,000 ticks is 5 s. Example: 60,000,000 ticks over 120
                // records gives 500,000 ticks per record, and with 880 records left that is
                // 440,000,000 ticks, or 44 s.
                if (ticksSinceLastReference > 50000000) // 5 seconds in C# ticks
                {
                    var nbrOfRecordsLeft = totalNbrOfRecords - nbrOfSentRecords;
                    var ticksPerRecord = ticksSinceLastReference / nbrOfTransferredRecordsSinceLastReference; // We know it is not zero at this point
                    var estimatedTicks = ticksPerRecord * nbrOfRecordsLeft;
                    var estimatedEndTimeSpan = TimeSpan.FromTicks(estimatedTicks);

                    // Resets the window, so each estimate reflects only the speed of the latest
                    // window.
                    dateTimeEstimateLastReference = now;
                    nbrOfTransferredRecordsSinceLastReference = 0;

                    Logger.Info(DEBUG_TAG, $"Data transfer progress: {percent}%, estimate time for completion: {estimatedEndTimeSpan}");

                    var opStr = SharedResource.OngoingFirmwareUpgradeDataTransfer;
                    // Only the Minutes and Seconds components are formatted, so an estimate of 1 h
                    // 2 min 3 s is shown as 2 and 3.
                    if (estimatedEndTimeSpan != TimeSpan.MaxValue)
                    {
                        opStr += Environment.NewLine;
                        opStr += string.Format(SharedResource.EstimateTimeRemaining, estimatedEndTimeSpan.Minutes, estimatedEndTimeSpan.Seconds);
                    }

                    UpdateSessionStatus(opStr, false, percent);
                    OnProgressChange?.Invoke(percent, estimatedEndTimeSpan);
                }

                nextRecord = intelHexFile.GetNextRecord();

                // An empty record from the parser is the end-of-data signal that stops the loop.
                if (nextRecord.Length == 0)
                {
                    done = true;
                }
            }

            Logger.Info(DEBUG_TAG, "Data transfer successful! We're done!");
            return true;
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                // Releasing the handlers drops the session's references to its subscribers.
                OnProgressChange = null; // Just to be safe
            }

            base.Dispose(disposing);
        }
    }
}
