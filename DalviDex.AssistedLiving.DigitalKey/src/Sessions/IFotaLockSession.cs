/*
 * Declares two internal contracts for over-the-air firmware sessions. The first exposes progress
 * figures: total and transferred bytes, a whole-number percentage and a remaining-time estimate.
 * The second exposes an ETA calculator and raises events for transfer start, progress, transfer
 * completion and firmware installation. It takes its firmware through SetFirmwareFile and offers
 * cancellation.
 */
using SharedCore.Helpers.Progress;
using System;
using DalviDex.AssistedLiving.DigitalKey.Model;
namespace DalviDex.AssistedLiving.DigitalKey.Sessions
{
    interface IFirmwareUpgradeProgressChangedEventArgs
    {
        int BytesTotal { get; }
        int BytesTransfered { get; } 
        int PercentComplete { get; }
        TimeSpan EstimatedTimeRemaining { get; }
    } 

    interface IFotaLockSession
    {
        IEtaCalculator EtaCalculator { get; }
        event EventHandler<FotaSessionTransferProgressEventArgs> FotaUpgradeProgressChanged;
        event EventHandler<FotaSessionTransferCompleteEventArgs> FotaTransferComplete;
        event EventHandler<FotaSessionStartedEventArgs> FotaTransferStarted;
        event EventHandler<FotaSessionFirmwareInstalledEventArgs> FirmwareInstalled;
        void SetFirmwareFile(FirmwareFile firmwareFile);
        int ExtendedExecutionSeconds { get; set; }
        /// <summary>
        /// Cancel reports its outcome as a bool, and what true signals is left to the implementer.
        /// </summary>
        bool Cancel();
    }
}
