/*
 * Runs firmware upgrades on one lock. Requests go through a shared core, and every dialog, alert
 * and progress display goes through a navigation service. CheckForCriticalUpgradeAvailable asks
 * the server for critical firmware, then gates on user consent, battery level and the active
 * access schedule. Three upgrade paths follow: a single legacy upgrade request, a B3FOTA transfer
 * followed by a separate apply request, or a Gunhild transfer. Each path wraps its request in a
 * retry loop, and on each failure HandleExceptionAndRetry decides whether another attempt is made.
 * Every request carries the token, the lock id and a client list that GetClientsConnectedToLock
 * rebuilds for each attempt.
 */
using SharedCore;
using SharedCore.Exceptions;
using SharedCore.Logging;
using SharedUI;
using SharedUI.Navigation;
using SharedUI.Pages;
using SharedUI.Popup;
using SharedResources.Resources;
using SharedResources.AutomationIds;
using Xamarin.Forms;
using System;
using System.Collections.Generic;
using DalviDex.AssistedLiving.DigitalKey;
using DalviDex.AssistedLiving.DigitalKey.Communication.Protocols.NordicSemiconductor;
using DalviDex.AssistedLiving.DigitalKey.Exceptions;
using DalviDex.AssistedLiving.DigitalKey.Model;
using DalviDex.AssistedLiving.DigitalKey.Request;
using DalviDex.AssistedLiving.DigitalKey.Response;
using normalException = System.Exception;
using VelriVex;
using System.Linq;
using System.Threading.Tasks;

// Ignore Spelling: Fota

namespace VelriVex.Helpers
{
    /// <summary>
    /// The lock, holder id, navigation, core and token are fixed at construction, so every request
    /// built here targets the same lock with the same token; a different lock needs a new instance.
    /// </summary>
    public class FirmwareUpgradeHelpers
    {
        #region Private fields
        private const string DEBUG_TAG = "FirmwareUpgradeHelpers";

        /// <summary>
        /// The lock's ObjectId, battery status, category, software version and connection state
        /// feed every request and check below.
        /// </summary>
        private readonly Lock selectedLock;
        /// <summary>
        /// For a client lock this id is sent as the only client; for key safe and medicine cabinet
        /// locks it is the id used to look up the clients.
        /// </summary>
        private readonly string selectedObjectHolderId;
        private readonly INavigationService navigation;
        private readonly ISharedCore core;
        private readonly string coreToken;
        #endregion

        /// <summary>
        /// Arguments are stored without checks, so a null only shows up when a method later
        /// dereferences it.
        /// </summary>
        public FirmwareUpgradeHelpers(
            Lock selectedLock,
            string selectedObjectHolderId,
            INavigationService navigation,
            ISharedCore core,
            string coreToken)
        {
            this.selectedLock = selectedLock;
            this.selectedObjectHolderId = selectedObjectHolderId;
            this.navigation = navigation;
            this.core = core;
            this.coreToken = coreToken;
        }

        #region Public actions
        /// <summary>
        /// Returns true only when critical firmware exists, the user agrees, the battery is not
        /// critical and the access schedule allows the operation. Every other outcome returns
        /// false, and failures also show an error alert.
        /// </summary>
        public async Task<bool> CheckForCriticalUpgradeAvailable()
        {
            try
            {
                FirmwareFile availableCriticalFirmware = await GetAvailableCriticalFirmware();
                // The server reports "no critical firmware" as a null file, which falls through to
                // the final return false without asking the user anything.
                if (availableCriticalFirmware != null)
                {
                    bool yesSelected = await this.navigation.AskQuestion(SharedResource.TextAskFirmwareUpgrade, SharedResource.TextAskFirmwareUpgradeQuestion);
                    if (!yesSelected)
                    {
                        return false;
                    }

                    // Any battery status at Critical or at a higher enum value blocks the upgrade
                    // before anything is sent to the lock.
                    if (this.selectedLock.LastKnownBatteryStatus >= BatteryStatus.Critical)
                    {
                        await this.navigation.ShowAlert($"{SharedResource.TextFirmwareUpgradeUnableToStart}{ Environment.NewLine }{ SharedResource.TextGenericReason} { SharedResource.TextAppInfoBatteryCritical}", null, SharedResource.ButtonOk);
                        return false;
                    }

                    // The schedule check uses the app-wide workspace reached through
                    // AbstractVelriVex.Core rather than the injected core.
                    LockAccessScheduleState activeAccessScheduleState = await AbstractVelriVex.Core.DigitalKeyManager.CurrentWorkspace.EvaluateLockAccessSchedule(AbstractVelriVex.Core.DigitalKeyManager.CurrentWorkspace.ActiveLockAccessSchedules);
                    if (activeAccessScheduleState == LockAccessScheduleState.DeniedAccordningToSchedule)
                    {
                        // Schedule denials are thrown rather than returned, so the catch below
                        // logs them and shows them through ShowErrorAlert like any other failure.
                        throw new DigitalKeyException(DigitalKeyErrorCode.MissingAccessByLockAccessSchedule);
                    }
                    else if (activeAccessScheduleState == LockAccessScheduleState.DeniedUnableToVerifyTime)
                    {
                        throw new DigitalKeyException(DigitalKeyErrorCode.MissingAccessByLockAccessScheduleTimeValidationFailed);
                    }

                    return true;
                }
            }
            catch (normalException ex)
            {
                Logger.Error(DEBUG_TAG, $"Exception during {nameof(CheckForCriticalUpgradeAvailable)}. Ex: {ex}", ex);
                await this.navigation.ShowErrorAlert(ex);
            }
            // Reached when there is no critical firmware, or after an exception has been logged
            // and shown.
            return false;
        }

        /// <summary>
        /// Sends one upgrade request per attempt and repeats while HandleExceptionAndRetry returns
        /// true. After the loop, a too-low device battery gets a dedicated popup, and any other
        /// unrecovered failure gets a battery-disconnection message.
        /// </summary>
        public async System.Threading.Tasks.Task DoLegacyFirmwareUpgrade(FirmwareFile firmware)
        {
            core.Analytics.TrackEvent(
                $"Leagacy Firmware upgrade used by Locksmith",
                new Dictionary<string, string>
                {
                    { "FirmwareFile", firmware.Name },
                    { "LockSoftwareVerison", selectedLock.SoftwareVersion.ToString() }
                });

            #region Variables

            bool doRetry = false;
            LockUpgradeFirmwareResponse firmwareUpgradeResponse = null;
            normalException recievedException = null;
            #endregion

            //The retry-loop
            do
            {
                try
                {
                    var firmwareUpgradeRequest = new LockUpgradeFirmwareRequest
                    {
                        Token = coreToken,
                        LockId = selectedLock.ObjectId,
                        FirmwareFile = firmware,
                        ClientIds = await GetClientsConnectedToLock()
                    };

                    // The progress dialog is shown for each attempt and hidden again in the
                    // finally block, so a retry question is never shown on top of it.
                    await this.navigation.ShowProgress(SharedResource.TextLocksmithUpgradeFirmwareStart, false, true);
                    //Setting to null for every iteration
                    recievedException = null;
                    // The response is assigned only when the request completes without throwing,
                    // so a non-null value after the loop marks the successful attempt.
                    firmwareUpgradeResponse = await core.ProcessRequest<LockUpgradeFirmwareRequest, LockUpgradeFirmwareResponse>(firmwareUpgradeRequest);
                }
                catch (normalException ex)
                {
                    Logger.Error(DEBUG_TAG, $"RenritoException during {nameof(DoLegacyFirmwareUpgrade)}: {ex}", ex);
                    recievedException = ex;
                }
                finally
                {
                    // Progress is hidden before any alert or question, whether the attempt
                    // succeeded or failed.
                    await this.navigation.HideProgress();

                    if (recievedException != null)
                    {
                        // A battery-too-low SharedCoreException makes this return false without a
                        // dialog, leaving the popup after the loop to explain it.
                        doRetry = await HandleExceptionAndRetry(recievedException);
                    }
                    else
                    {
                        // The success alert is shown from the finally block because that block
                        // runs for both outcomes of the attempt.
                        doRetry = false;
                        //Notify the user
                        await this.navigation.ShowAlert(SharedResource.TextLocksmithUpgradeFirmwareSuccessful);
                    }
                }
            }
            while (doRetry);

            // The exception kept from the last attempt decides which message follows the loop;
            // retries have already ended when this runs.
            if (recievedException is SharedCoreException debtex && debtex.GetEnumErrorCode() == SharedCoreErrorCode.DeviceBatteryToLowForFirmwareUpgrade)
            {
                MessagePopupPage message = new MessagePopupPage(
                                        SharedResource.TextDeviceBatteryToLowForFirmwareUpgradeHeader,
                                        SharedResource.TextDeviceBatteryToLowForFirmwareUpgradeDescription,
                                        SharedResource.ButtonOk, AutomationIds.HomeCare.Locksmith.UpgradeFirmwarePage.PhoneBatteryTooLowPopup);

                await this.navigation.PushPopupAsync(message);

                // Blocks a thread-pool thread on the popup's wait handle, so the method does not
                // finish until the user closes the popup.
                await Task.Run(() => message.WaitForPageToPop.WaitOne());

                Logger.Info(DEBUG_TAG, $"{nameof(SharedCoreErrorCode.DeviceBatteryToLowForFirmwareUpgrade)}-popup displayed and closed");
            }
            else if (firmwareUpgradeResponse == null)
            {
                // A null response here means the final attempt failed for a reason other than low
                // battery and the user did not retry.
                await this.navigation.ShowAlert($"{SharedResource.TextFirmwareUpgradeConfirmBatteryDisconnectionDescriptionPart1} {SharedResource.TextFirmwareUpgradeConfirmBatteryDisconnectionDescriptionPart2}");
            }
        }

        /// <summary>
        /// Transfers the firmware with progress and cancel support, then applies it through
        /// HandleB3FotaApply unless the lock reports it as already applied. The result decides how
        /// the progress dialog is closed.
        /// </summary>
        public async System.Threading.Tasks.Task DoB3FOTAFirmwareUpgrade(FirmwareFile firmware)
        {
            bool firmwareApplied = false;

            core.Analytics.TrackEvent(
                $"B3Fota firmware upgrade used by Locksmith",
                new Dictionary<string, string>
                {
                    { "FirmwareFile", firmware.Name },
                    { "LockSoftwareVerison", selectedLock.SoftwareVersion.ToString() }
                });

            #region Variables
            LockFotaTransferRequest b3fotaTransferRequest = null;

            // CancelTransfer captures the variable, not a value, so a cancel always reaches the
            // request of the current attempt. If no request exists yet, it only changes the
            // progress message.
            Task CancelTransfer()
            {
                return Task.Run(() =>
                {
                    b3fotaTransferRequest?.Cancel();
                    navigation.ResumeProgress();
                    navigation.SetProgressMessage(SharedResource.ButtonCancelling, false);
                });
            }

            bool doRetry = false;
            normalException recievedException = null;
            B3FotaResponse b3FotaTransferResponse = null;
            #endregion

            #region Setup/show progress dialog
            // The cancel handler stays subscribed across all retries and is removed only after the
            // loop and the apply step.
            navigation.ProgressCanceled += CancelTransfer;
            // Always show the percentage, even when it's 0
            await navigation.ShowProgress(string.Empty, true, true);
            #endregion

            //The retry-loop
            do
            {
                doRetry = false;

                // Cleared before each attempt so that, if construction fails, neither
                // CancelTransfer nor the finally block touches the previous attempt's request.
                b3fotaTransferRequest = null;

                try
                {
                    //Setting to null for every iteration that a new request is sent to the endpoint
                    recievedException = null;

                    //Create the B3FOTA-transfer request
                    b3fotaTransferRequest = new LockFotaTransferRequest(selectedLock.ObjectId)
                    {
                        NoFallback = true,
                        SkipInitialTransfer = false,
                        ShouldFailSilently = false,
                        ClientIds = await GetClientsConnectedToLock(),
                        Token = coreToken,
                        FotaFirmwareFile = firmware
                    };

                    // Attached per request and detached in the finally block, so a retry never
                    // leaves an old request updating the dialog.
                    b3fotaTransferRequest.FotaTransferProgress += B3fotaTransferRequest_B3fotaTransferProgress;

                    b3FotaTransferResponse = await core.ProcessRequest<LockFotaTransferRequest, B3FotaResponse>(b3fotaTransferRequest);
                }
                catch (normalException ex)
                {
                    Logger.Warn(DEBUG_TAG, $"Transfer. B3FOTA failed", ex);
                    recievedException = ex;
                }
                finally
                {
                    if (b3fotaTransferRequest != null)
                    {
                        b3fotaTransferRequest.FotaTransferProgress -= B3fotaTransferRequest_B3fotaTransferProgress;
                    }

                    if (recievedException != null)
                    {
                        doRetry = await HandleExceptionAndRetry(recievedException);
                    }
                    else if (b3FotaTransferResponse?.FotaFirmwareAlreadyApplied == true)
                    {
                        // The lock already runs this firmware. No apply is sent, and the code
                        // below still counts the firmware as applied.
                        await navigation.ShowAlert(SharedResource.TextB3FotaFirmwareAlreadyApplied);
                    }
                }
            }
            while (doRetry);

            // Apply is attempted only after a completed, uncancelled transfer. The response keeps
            // the value from the last successful attempt, because a later failure does not reset
            // it.
            if (b3FotaTransferResponse?.FotaTransferCompleted == true && b3fotaTransferRequest.HasBeenCancelled == false)
            {
                if (b3FotaTransferResponse?.FotaFirmwareAlreadyApplied == false)
                {
                    firmwareApplied = await HandleB3FotaApply(firmware);
                }
            }
            // An already-applied report counts as success even though this method sent no apply
            // request.
            if (b3FotaTransferResponse?.FotaFirmwareAlreadyApplied == true)
            {
                firmwareApplied = b3FotaTransferResponse.FotaFirmwareAlreadyApplied;
            }

            #region Hide and destroy progress dialog
            navigation.ProgressCanceled -= CancelTransfer;
            // The flag is passed on so the dialog can be closed differently after a successful
            // apply.
            await navigation.HideProgress(firmwareApplied);
            #endregion
        }

        /// <summary>
        /// Transfers firmware through the Gunhild request in the same retry pattern. Success is
        /// judged only by the absence of an exception and of a cancel, not by the response
        /// contents.
        /// </summary>
        public async Task DoGunhildFirmwareUpgrade(FirmwareFile firmwareFile)
        {
            #region Variables
            LockTransferFirmwareGunhildRequest gunhildFirmwareTransferRequest = null;

            Task CancelTransfer()
            {
                return Task.Run(() =>
                {
                    gunhildFirmwareTransferRequest?.Cancel();
                    navigation.ResumeProgress();
                    navigation.SetProgressMessage(SharedResource.ButtonCancelling, false);
                });
            }

            bool firmwareApplied = false;
            bool doRetry = false;
            normalException recievedException = null;
            #endregion

            #region Setup/show progress dialog
            // Always show the percentage, even when it's 0
            await navigation.ShowProgress(string.Empty, false, true);
            #endregion

            //The retry-loop
            do
            {
                doRetry = false;

                gunhildFirmwareTransferRequest = null;

                try
                {
                    // Subscribed inside each attempt and removed in the finally block, so retries
                    // do not stack several copies of the cancel handler.
                    navigation.ProgressCanceled += CancelTransfer;
                    //Setting to null for every iteration that a new request is sent to the endpoint
                    recievedException = null;

                    //Create the firmware transfer request
                    gunhildFirmwareTransferRequest = new LockTransferFirmwareGunhildRequest(
                        selectedLock.ObjectId,
                        firmwareFile,
                        false)
                    {
                        Token = coreToken,
                        ClientIds = await GetClientsConnectedToLock(),

                    };

                    // The progress handler also decides, from the upgrade state, what the second
                    // argument of SetProgressMessage is.
                    gunhildFirmwareTransferRequest.FirmwareUpgradeProgressChanged += GunhildFirmwareTransferRequest_FirmwareUpgradeProgressChanged;
                    var resp = await core.ProcessRequest<LockTransferFirmwareGunhildRequest, AbstractLockSessionResponse>(gunhildFirmwareTransferRequest);
                }
                catch (normalException ex)
                {
                    Logger.Warn(DEBUG_TAG, $"DFU transfer failed", ex);
                    recievedException = ex;
                }
                finally
                {
                    if (gunhildFirmwareTransferRequest != null)
                    {
                        gunhildFirmwareTransferRequest.FirmwareUpgradeProgressChanged -= GunhildFirmwareTransferRequest_FirmwareUpgradeProgressChanged;
                    }
                    // Removing the cancel handler before any retry question means a cancel tap
                    // during the question reaches no request.
                    navigation.ProgressCanceled -= CancelTransfer;

                    if (recievedException != null)
                    {
                        doRetry = await HandleExceptionAndRetry(recievedException);
                    }
                }
            }
            while (doRetry);

            // The success alert requires that the last attempt threw nothing and that the user did
            // not cancel the transfer.
            if (recievedException == null && gunhildFirmwareTransferRequest.HasBeenCancelled == false)
            {
                Logger.Info(DEBUG_TAG, $"DFU transfer completed and firmware applied");
                await navigation.ShowAlert(SharedResource.TextFirmwareAppliedSuccessfullyMessage, SharedResource.TextFirmwareAppliedSuccessfullyHeader, SharedResource.ButtonOk);

                firmwareApplied = true;
            }

            #region Hide and destroy progress dialog
            await navigation.HideProgress(firmwareApplied);
            #endregion
        }
        #endregion

        #region Public help methods
        /// <summary>
        /// Asks the server for critical firmware for the selected lock. The returned file is null
        /// when none exists, and the log then shows an empty name.
        /// </summary>
        public async Task<FirmwareFile> GetAvailableCriticalFirmware()
        {
            var gcfRequest = new GetCriticalFirmwareRequest
            {
                Token = coreToken,
                LockId = selectedLock.ObjectId
            };

            var getCriticalFirmwareResponse = await core.ProcessRequest<GetCriticalFirmwareRequest, GetFirmwareResponse>(gcfRequest);
            Logger.Info(DEBUG_TAG, $"Got {getCriticalFirmwareResponse.FirmwareFile?.Name} critical firmwares for lock {selectedLock.SerialNumber}");
            return getCriticalFirmwareResponse.FirmwareFile;
        }

        #endregion

        #region Private help methods
        /// <summary>
        /// TimeSpan.Minutes is only the minutes part, not the total, so an ETA of 1 h 5 min is
        /// shown as 5.
        /// </summary>
        private void B3fotaTransferRequest_B3fotaTransferProgress(object sender, FotaTransferRequestProgressEventArgs transferEvent)
        {
            navigation.SetProgressMessage($"{SharedResource.TextB3FotaTransferring}{Environment.NewLine}{string.Format(SharedResource.TextB3FotaProgress, transferEvent.Progress)}{Environment.NewLine}{string.Format(SharedResource.EstimateTimeRemaining, transferEvent.TotalETA.Minutes)}", true);
        }

        /// <summary>
        /// The second argument is true only while the upgrade is in the Confirm state; for the
        /// other states it is false.
        /// </summary>
        private void GunhildFirmwareTransferRequest_FirmwareUpgradeProgressChanged(object sender, FirmwareUpgradeRequestProgressChangedEventArgs e)
        {
            navigation.SetProgressMessage($"{SharedResource.TextB3FotaTransferring}{Environment.NewLine}{string.Format(SharedResource.TextB3FotaProgress, e.Percent)}", e.UpgradeState == SmpFirmwareState.Confirm);
        }

        /// <summary>
        /// Handles the exception and returns true if the user chooses to retry.
        /// </summary>
        /// <param name="recievedException">The exception to handle.</param>
        /// <returns>True if the operation should be retried.</returns>
        private async Task<bool> HandleExceptionAndRetry(normalException recievedException)
        {
            if (recievedException is DigitalKeyException ex)
            {
                // No-connection
                // Wrong encoded side
                // Timeout
                // Communication error
                // All read values was null
                // You are missing Access Rights to perform the action
                // Unexpected result, read and compare proccess failed
                // Unexpected result, authorization proccess failed
                if (ex.GetEnumErrorCode() == DigitalKeyErrorCode.BluetoothConnectionFailed)
                {
                    // Returns the user's answer: the Retry button gives true, which makes the
                    // caller's loop send a new request.
                    return await navigation.AskQuestion(SharedResource.TextConnectionFailed, SharedResource.TextConnectionFailedRetry, SharedResource.TextRetry, SharedResource.TextNo);
                }
                else if (ex.GetEnumErrorCode() == DigitalKeyErrorCode.BluetoothInvalidCommand
                    || ex.GetEnumErrorCode() == DigitalKeyErrorCode.BluetoothCommandTimeout
                    || ex.GetEnumErrorCode() == DigitalKeyErrorCode.BluetoothWriteFailed
                    || ex.GetEnumErrorCode() == DigitalKeyErrorCode.BluetoothReadFailed
                    || ex.GetEnumErrorCode() == DigitalKeyErrorCode.MissingAccess
                    || ex.GetEnumErrorCode() == DigitalKeyErrorCode.BluetoothCommandNotSupported
                    || ex.GetEnumErrorCode() == DigitalKeyErrorCode.LockOperationPermissionMissing
                    || ex.GetEnumErrorCode() == DigitalKeyErrorCode.BluetoothLockControlFailed
                    )
                {
                    // Each of these codes gets the same retry question, with a
                    // communication-failure title instead of the connection-failure one.
                    return await navigation.AskQuestion(SharedResource.TextBluetoothCommunicationFailedRetry, SharedResource.TextConnectionFailedRetry, SharedResource.TextRetry, SharedResource.TextNo);
                }
                else
                {
                    // Any other digital-key error is shown once and ends the retry loop.
                    await navigation.ShowErrorAlert(ex);
                    return false;
                }
            }
            else if (recievedException is SharedCoreException apiException)
            {
                if (apiException.GetEnumErrorCode() == SharedCoreErrorCode.NoMatchingDigitalKeyFound)
                {
                    // NoMatchingDigitalKeyFound is offered a retry with the same wording as a
                    // Bluetooth communication failure.
                    return await navigation.AskQuestion(SharedResource.TextBluetoothCommunicationFailedRetry, SharedResource.TextConnectionFailedRetry, SharedResource.TextRetry, SharedResource.TextNo);
                }
                else if (apiException.GetEnumErrorCode() == SharedCoreErrorCode.DeviceBatteryToLowForFirmwareUpgrade)
                {
                    // No dialog is shown here; the legacy path shows its own low-battery popup
                    // after its loop.
                    return false;
                }
                else
                {
                    await navigation.ShowErrorAlert(apiException);
                    return false;
                }
            }

            // Exceptions of any other type are shown and never retried.
            await navigation.ShowErrorAlert(recievedException);
            return false;
        }

        /// <summary>
        /// Builds the client id list sent with every upgrade and apply request. It runs again on
        /// each attempt, so a key safe or medicine cabinet lookup is repeated on each retry.
        /// </summary>
        private async Task<List<string>> GetClientsConnectedToLock()
        {
            //If the lock is disconnected some how, we should not force it.
            if (selectedLock.Disconnected)
            {
                // A disconnected lock always gets an empty list, before its category is looked at.
                return new List<string>();
            }

            if (selectedLock.Category == LockCategoryType.ClientLock)
            {
                // A client lock has exactly one client: the holder id given to the constructor.
                return new List<string> { selectedObjectHolderId };
            }
            else if (selectedLock.Category == LockCategoryType.KeySafeLock)
            {
                GetClientsByKeySafeRequest gcbksr = new GetClientsByKeySafeRequest
                {
                    Token = coreToken,
                    KeySafeId = selectedObjectHolderId
                };

                var gcbksreps = await core.ProcessRequest<GetClientsByKeySafeRequest, DalviDex.AssistedLiving.Response.GetClientsResponse>(gcbksr);
                // The clients returned for the key safe are reduced to their ObjectIds; an empty
                // result gives an empty list.
                return gcbksreps.Clients.Select(client => client.ObjectId).ToList();
            }
            else if (selectedLock.Category == LockCategoryType.LocationLock)
            {
                // Location locks, like unknown categories, send no client ids.
                return new List<string>();
            }
            else if (selectedLock.Category == LockCategoryType.MedicineCabinetLock)
            {
                GetClientsByMedicineCabinetRequest gcbmcr = new GetClientsByMedicineCabinetRequest()
                {
                    Token = coreToken,
                    MedicineCabinetId = selectedObjectHolderId
                };

                var gcbsmcreps = await core.ProcessRequest<GetClientsByMedicineCabinetRequest, DalviDex.AssistedLiving.Response.GetClientsResponse>(gcbmcr);
                // Same mapping as the key safe branch, using the holder id as the medicine cabinet
                // id.
                return gcbsmcreps.Clients.Select(client => client.ObjectId).ToList();
            }
            else
            {
                // Should not be here, just return an empty list
                return new List<string>();
            }
        }

        /// <summary>
        /// Handles B3Fota transfer completed and apply.
        /// </summary>
        /// <returns>Returns true if firmware successfully has been applied.</returns>
        private async Task<bool> HandleB3FotaApply(FirmwareFile firmware)
        {
            // The ten-second wait below happens once, before the first apply attempt, not before
            // each retry.
            Logger.Info(DEBUG_TAG, "B3Fota Transfer completed, starting ApplyFirmwareRequest");

            //Different use of cores may require a little delay
            await System.Threading.Tasks.Task.Delay(TimeSpan.FromSeconds(10));

            #region Variables
            normalException recievedException;
            bool doRetry;
            #endregion
            do
            {
                doRetry = false;
                recievedException = null;
                try
                {
                    // Each attempt builds a new apply request with a freshly fetched client list.
                    LockB3FotaApplyRequest b3FotaApplyRequest = new LockB3FotaApplyRequest(selectedLock.ObjectId)
                    {
                        FotaFirmwareFile = firmware,
                        ClientIds = await GetClientsConnectedToLock(),
                        Token = coreToken
                    };
                    var resp = await core.ProcessRequest<LockB3FotaApplyRequest, B3FotaResponse>(b3FotaApplyRequest);

                    // Returning here still runs the finally block. Because no exception was
                    // recorded, that block shows the success alert before the method returns true.
                    return true;
                }
                catch (normalException ex)
                {
                    Logger.Warn(DEBUG_TAG, $"B3FOTA Apply failed", ex);
                    recievedException = ex;
                }
                finally
                {
                    if (recievedException != null)
                    {
                        doRetry = await HandleExceptionAndRetry(recievedException);
                    }
                    else
                    {
                        // Only a successful apply reaches this branch; a failed attempt takes the
                        // retry question instead.
                        await navigation.ShowAlert(SharedResource.TextFirmwareAppliedSuccessfullyMessage, SharedResource.TextFirmwareAppliedSuccessfullyHeader, SharedResource.ButtonOk);
                    }
                }

            } while (doRetry);

            // Reached only when an apply failed and HandleExceptionAndRetry returned false, so the
            // caller treats the firmware as not applied.
            return false;
        }
        #endregion
    }
}
