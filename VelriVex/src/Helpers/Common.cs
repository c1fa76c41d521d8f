/*
 * Static helpers for a lock app. They look up the clients, locations, key safes, medicine cabinets
 * and locks tied to a lock by sending typed requests through ProcessRequest on the core, and they
 * run lock operations with user-driven retries. Each Do...Operation method builds a fresh request
 * for each attempt and sends it. On an exception it calls HandleLockControlExceptionAndRetries,
 * which shows an alert or a retry actionsheet and returns whether to try again. Cancellation comes
 * through a handler added to the navigation's ProgressCanceled event; the handler cancels the
 * current request and, in most operations, sets a cancelled flag. After a lock control response
 * arrives, FinishUpLockControlResponse runs its follow-ups in a fixed order: battery warning, lock
 * outcome alert, optional battery depassivation, critical firmware popup, then firmware transfer
 * handling.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using SharedCore;
using SharedCore.Exceptions;
using SharedCore.Helpers;
using SharedCore.Logging;
using SharedCore.Settings;
using static SharedResources.AutomationIds.AutomationIds;
using SharedUI;
using SharedUI.Controls.InformationSegments;
using SharedUI.Helpers;
using SharedUI.Navigation;
using SharedUI.Popup;
using DalviDex.AssistedLiving;
using DalviDex.AssistedLiving.DigitalKey;
using DalviDex.AssistedLiving.DigitalKey.Exceptions;
using DalviDex.AssistedLiving.DigitalKey.Extensions;
using DalviDex.AssistedLiving.DigitalKey.Helpers;
using DalviDex.AssistedLiving.DigitalKey.Model;
using DalviDex.AssistedLiving.DigitalKey.Request;
using DalviDex.AssistedLiving.DigitalKey.Response;
using DalviDex.AssistedLiving.DigitalKey.Sessions.Tyra;
using DalviDex.AssistedLiving.DigitalKey.Settings;
using DalviDex.AssistedLiving.Model;
using DalviDex.AssistedLiving.Response;
using VelriVex.Appearance;
using VelriVex.Pages;
using Xamarin.Forms;

using SharedResources.Resources;

namespace VelriVex.Helpers
{
    /// <summary>
    /// Holds no instance state; every member is static, and the operation methods share only the
    /// navigation service and core that the caller passes in.
    /// </summary>
    public class Common
    {
        /// <summary>
        /// Tag passed to every Logger call in this class, so its log lines can be filtered
        /// together.
        /// </summary>
        private const string DEBUG_TAG = "Helpers.Common";

        /// <summary>
        /// Returns the ids of the clients served by a lock, chosen by its category.
        /// selectedObjectHolderId is read as a client id for client locks, a key safe id for key
        /// safe locks and a medicine cabinet id for medicine cabinet locks.
        /// </summary>
        public static async Task<List<string>> GetClientsConnectedToLock(ISharedCore core, string coreToken, Lock lockDevice, string selectedObjectHolderId)
        {
            // A disconnected lock yields an empty list before any category check, so no request is
            // sent for it.
            if (lockDevice.Disconnected)
            {
                return new List<string>();
            }

            if (lockDevice.Category == LockCategoryType.ClientLock)
            {
                // For a client lock the holder is the client, so its own id is the only entry.
                return new List<string> { selectedObjectHolderId };
            }

            if (lockDevice.Category == LockCategoryType.KeySafeLock)
            {
                var request = new GetClientsByKeySafeRequest { Token = coreToken, KeySafeId = selectedObjectHolderId };
                var result = await core.ProcessRequest<GetClientsByKeySafeRequest, GetClientsResponse>(request);
                // Maps each returned client to its ObjectId; for example, a key safe with two
                // clients gives a two-item list.
                return result.Clients.Select(client => client.ObjectId).ToList();
            }
            
            // Location locks are answered with an empty list here, without a request.
            if (lockDevice.Category == LockCategoryType.LocationLock)
            {
                return new List<string>();
            }
            
            if (lockDevice.Category == LockCategoryType.MedicineCabinetLock)
            {
                var request = new GetClientsByMedicineCabinetRequest { Token = coreToken, MedicineCabinetId = selectedObjectHolderId };
                var result = await core.ProcessRequest<GetClientsByMedicineCabinetRequest, GetClientsResponse>(request);
                return result.Clients.Select(client => client.ObjectId).ToList();
            }
            
            // Any category not tested above also gives an empty list.
            return new List<string>();
        }
        
        /// <summary>
        /// Collects the clients linked to a lock in three steps: directly, through its key safes,
        /// then through its medicine cabinets. Requests run one after another, so a lock with two
        /// key safes and one cabinet costs 1 + 1 + 2 + 1 + 1 = 6 requests. Lists are appended with
        /// no de-duplication here.
        /// </summary>
        public static async Task<ClientCollection> FindClientsForLock(ISharedCore core, string coreToken, string lockId)
        {
            var clients = new ClientCollection();
            
            var clientRequest = new GetClientsByLockRequest { Token = coreToken, LockId = lockId };
            var clientResponse = await core.ProcessRequest<GetClientsByLockRequest, GetClientsResponse>(clientRequest);
            clients.AddRange(clientResponse.Clients);
            
            var keySafesRequest = new GetKeySafesByLockRequest { Token = coreToken, LockId = lockId };
            var keySafesResponse = await core.ProcessRequest<GetKeySafesByLockRequest, GetKeySafesResponse>(keySafesRequest);
            // Each key safe costs one extra request for its own clients.
            foreach (var keySafe in keySafesResponse.KeySafes)
            {
                var request = new GetClientsByKeySafeRequest { Token = coreToken, KeySafeId = keySafe.ObjectId };
                var response = await core.ProcessRequest<GetClientsByKeySafeRequest, GetClientsResponse>(request);
                clients.AddRange(response.Clients);
            }
            
            var medicineCabinetsRequest = new GetMedicineCabinetsByLockRequest { Token = coreToken, LockId = lockId };
            var medicineCabinetsResponse = await core.ProcessRequest<GetMedicineCabinetsByLockRequest, GetMedicineCabinetsResponse>(medicineCabinetsRequest);
            foreach (var medicineCabinet in medicineCabinetsResponse.MedicineCabinets)
            {
                var request = new GetClientsByMedicineCabinetRequest { Token = coreToken, MedicineCabinetId = medicineCabinet.ObjectId };
                var response = await core.ProcessRequest<GetClientsByMedicineCabinetRequest, GetClientsResponse>(request);
                clients.AddRange(response.Clients);
            }
            
            return clients;
        }
        
        /// <summary>
        /// One request; the response's Locations collection is returned directly.
        /// </summary>
        public static async Task<LocationCollection> FindLocationsForLock(ISharedCore core, string coreToken, string lockId)
        {
            var request = new GetLocationsByLockRequest { Token = coreToken, LockId = lockId };
            var result = await core.ProcessRequest<GetLocationsByLockRequest, GetLocationsResponse>(request);
            return result.Locations;
        }
        
        /// <summary>
        /// Same single-request shape as FindLocationsForLock, for medicine cabinets.
        /// </summary>
        public static async Task<MedicineCabinetCollection> FindMedicineCabinetsForLock(ISharedCore core, string coreToken, string lockId)
        {
            var request = new GetMedicineCabinetsByLockRequest { Token = coreToken, LockId = lockId };
            var result = await core.ProcessRequest<GetMedicineCabinetsByLockRequest, GetMedicineCabinetsResponse>(request);
            return result.MedicineCabinets;
        }
        
        /// <summary>
        /// Returns the first key safe linked to the lock, or null when the response holds none; any
        /// further key safes are ignored.
        /// </summary>
        public static async Task<KeySafe> FindKeySafeByLockId(ISharedCore core, string coreToken, string lockId)
        {
            var request = new GetKeySafesByLockRequest { Token = coreToken, LockId = lockId };
            var result = await core.ProcessRequest<GetKeySafesByLockRequest, GetKeySafesResponse>(request);

            // Guards against both a null and an empty collection before taking the first item.
            if (result.KeySafes != null && result.KeySafes.Count > 0)
            {
                return result.KeySafes.First();
            }

            return null;
        }

        /// <summary>
        /// Looks up a lock by its object id and returns the first match, or null when the Locks
        /// collection is empty.
        /// </summary>
        public static async Task<Lock> FindLockByLockId(ISharedCore core, string coreToken, string lockId)
        {
            var request = new GetLockByObjectIdRequest { Token = coreToken, LockId = lockId };
            var result = await core.ProcessRequest<GetLockByObjectIdRequest, GetLocksResponse>(request);

            if (result.Locks.Count > 0)
            {
                return result.Locks[0];
            }

            return null;
        }
        
        /// <summary>
        /// Reads the client from the assisted living model held by the core instead of sending a
        /// request.
        /// </summary>
        public static Task<Client> FindClientByClientId(IAssistedLivingSupportedCore core, string coreToken, string clientId)
        {
            return core.AssistedLivingManager.Model.GetClientByObjectId(clientId);
        }
        
        /// <summary>
        /// One request; the response's client collection is returned directly.
        /// </summary>
        public static async Task<ClientCollection> FindClientsByMedicineCabinetId(ISharedCore core, string coreToken, string medicineCabinetId)
        {
            var request = new GetClientsByMedicineCabinetRequest { Token = coreToken, MedicineCabinetId = medicineCabinetId };
            var result = await core.ProcessRequest<GetClientsByMedicineCabinetRequest, GetClientsResponse>(request);

            return result.Clients;
        }
        
        /// <summary>
        /// Returns the first matching location, or null when Locations is null or empty.
        /// </summary>
        public static async Task<Location> FindLocationByLocationId(ISharedCore core, string coreToken, string locationId)
        {
            var request = new GetLocationsByObjectIdRequest { Token = coreToken, LocationId = locationId };
            var result = await core.ProcessRequest<GetLocationsByObjectIdRequest, GetLocationsResponse>(request);

            if (result.Locations != null && result.Locations.Count > 0)
            {
                return result.Locations.First();
            }

            return null;
        }
        
        /// <summary>
        /// Returns the response's Locks collection directly. The three methods below follow the
        /// same shape, each keyed by a different holder id.
        /// </summary>
        public static async Task<LockCollection> FindLocksByClientId(ISharedCore core, string coreToken, string clientId)
        {
            var request = new GetLocksByClientRequest { Token = coreToken, ClientId = clientId };
            var result = await core.ProcessRequest<GetLocksByClientRequest, GetLocksResponse>(request);

            return result.Locks;
        }
        
        public static async Task<LockCollection> FindLocksByLocationId(ISharedCore core, string coreToken, string locationId)
        {
            var request = new GetLocksByLocationRequest { Token = coreToken, LocationId = locationId };
            var result = await core.ProcessRequest<GetLocksByLocationRequest, GetLocksResponse>(request);

            return result.Locks;
        }
        
        public static async Task<LockCollection> FindLocksByMedicineCabinetId(ISharedCore core, string coreToken, string medicineCabinetId)
        {
            var request = new GetLocksByMedicineCabinetRequest { Token = coreToken, MedicineCabinetId = medicineCabinetId };
            var result = await core.ProcessRequest<GetLocksByMedicineCabinetRequest, GetLocksResponse>(request);

            return result.Locks;
        }
        
        public static async Task<LockCollection> FindLocksByKeySafeId(ISharedCore core, string coreToken, string keySafeId)
        {
            var request = new GetLocksByKeySafeRequest { Token = coreToken, KeySafeId = keySafeId };
            var result = await core.ProcessRequest<GetLocksByKeySafeRequest, GetLocksResponse>(request);

            return result.Locks;
        }

        /// <summary>
        /// Builds the troubleshooting text shown from the More info choice. It has resource text 1,
        /// a blank line, texts 2 and 3, text 4 only for locks that need a manual wake-up, then
        /// texts 5 and 6, each preceded by a blank line.
        /// </summary>
        private static string GetLockOperationTroubleshootingMessage(Lock lockDevice)
        {
            var message = $"{SharedResource.TextLockOperationTroubleshootingMessageLine1}{Environment.NewLine}{Environment.NewLine}{SharedResource.TextLockOperationTroubleshootingMessageLine2}{Environment.NewLine}{SharedResource.TextLockOperationTroubleshootingMessageLine3}";

            // Text 4 is joined with a single line break right after text 3, so the blank-line
            // separators that follow are the same whether or not it is present.
            if (lockDevice.ManualWakeUp)
            {
                message = $"{message}{Environment.NewLine}{SharedResource.TextLockOperationTroubleshootingMessageLine4}";
            }

            message = $"{message}{Environment.NewLine}{Environment.NewLine}{SharedResource.TextLockOperationTroubleshootingMessageLine5}{Environment.NewLine}{Environment.NewLine}{SharedResource.TextLockOperationTroubleshootingMessageLine6}";

            return message;
        }
        
        /// <summary>
        /// Logs the exception, then picks from its type and error code what the user sees. Returns
        /// true only when the user chose to retry. The callers loop on this result, so returning
        /// false ends their attempt loop.
        /// </summary>
        public static async Task<bool> HandleLockControlExceptionAndRetries(INavigationService navigation, IDigitalKeySupportedCore core, Exception exception, Lock lockDevice)
        {
            Logger.Error(DEBUG_TAG, $"Exception during lock control. Exception: {exception}", exception);

            bool doRetry;
            
            if (exception is DigitalKeyException digitalKeyException)
            {
                // A connection failure gets its own title. Detailed troubleshooting is offered
                // only for client and location locks.
                if (digitalKeyException.GetEnumErrorCode() == DigitalKeyErrorCode.BluetoothConnectionFailed)
                {
                    doRetry = await ShowBluetoothRetryInformation(navigation, lockDevice, lockDevice.Category == LockCategoryType.ClientLock || lockDevice.Category == LockCategoryType.LocationLock, SharedResource.TextConnectionFailed);
                }
                else if (digitalKeyException.GetEnumErrorCode() == DigitalKeyErrorCode.BluetoothDeviceNotFound ||
                         digitalKeyException.GetEnumErrorCode() == DigitalKeyErrorCode.BluetoothInvalidCommand ||
                         digitalKeyException.GetEnumErrorCode() == DigitalKeyErrorCode.BluetoothCommandNotSupported ||
                         digitalKeyException.GetEnumErrorCode() == DigitalKeyErrorCode.BluetoothConnectionLost ||
                         digitalKeyException.GetEnumErrorCode() == DigitalKeyErrorCode.BluetoothCommandTimeout ||
                         digitalKeyException.GetEnumErrorCode() == DigitalKeyErrorCode.BluetoothWriteFailed ||
                         digitalKeyException.GetEnumErrorCode() == DigitalKeyErrorCode.BluetoothLockControlEventFailed ||
                         digitalKeyException.GetEnumErrorCode() == DigitalKeyErrorCode.BluetoothReadFailed)
                {
                    // Passing an empty title makes ShowBluetoothRetryInformation fall back to the
                    // generic Bluetooth failure title.
                    doRetry = await ShowBluetoothRetryInformation(navigation, lockDevice, lockDevice.Category == LockCategoryType.ClientLock || lockDevice.Category == LockCategoryType.LocationLock, "");
                }
                else if (digitalKeyException.GetEnumErrorCode() == DigitalKeyErrorCode.MissingAccess)
                {
                    // Missing access is never retried: the user may sync lock access instead, and
                    // the method returns false either way.
                    var answer = await navigation.AskQuestion(SharedResource.TextNoAccessToLock, SharedResource.TextNoAccessToLockUpdateInformation, SharedResource.TextAppInfoSyncData, SharedResource.ButtonCancel, QuestionPopupPage.Buttons.Both);

                    if (answer)
                    {
                        await SyncLockAccess(navigation, core.DigitalKeyManager);
                    }

                    return false;
                }
                else
                {
                    // Any other digital key error code shows its error alert and ends the retries.
                    doRetry = false;
                    await navigation.ShowErrorAlert(digitalKeyException);
                }
            }
            else if (exception is SharedCoreException sharedCoreException)
            {
                // An unknown operation from the shared core is treated like a Bluetooth failure
                // and offers a retry.
                if (sharedCoreException.GetEnumErrorCode() == SharedCoreErrorCode.UnknownOperation)
                {
                    doRetry = await ShowBluetoothRetryInformation(navigation, lockDevice, lockDevice.Category == LockCategoryType.ClientLock || lockDevice.Category == LockCategoryType.LocationLock, "");
                }
                else
                {
                    doRetry = false;
                    await navigation.ShowErrorAlert(sharedCoreException);
                }
            }
            else
            {
                // Exceptions of any other type are shown as an error and not retried.
                doRetry = false;
                await navigation.ShowErrorAlert(exception);
            }

            return doRetry;
        }

        /// <summary>
        /// Runs the follow-up steps for a lock control response in a fixed order and returns false
        /// only when response is null. Pushing the critical firmware upgrade popup ends the chain
        /// early, so FOTA handling is skipped for that response. The three skip flags let callers
        /// turn off that popup and the two FOTA steps.
        /// </summary>
        public static async Task<bool> FinishUpLockControlResponse(INavigationService navigation, IDigitalKeySupportedCore core, string coreToken, Lock lockDevice, List<string> clientIds, LockControlRequestType op, LockControlResponse response, bool skipCriticalFirmwareCheck = false, bool skipB3fotaApplyCheck = false, bool skipB3fotaSubseqTransfer = false)
        {
            if (response == null)
            {
                return false;
            }

            // The battery warning and lock outcome alert come first, so the user sees them before
            // any depassivation or firmware prompt.
            await HandleBatteryWarning(navigation, core, response);
            // The setting gates only the warning for a failed lock; a failed unlock is alerted
            // regardless.
            await HandleLockOperationWarning(navigation, op, response, core.Settings.GetCoreSetting<bool>(DigitalKeySettingTypes.DisplayWarningOfNotConfirmedLockingPopup));
            await HandleDepassivation(navigation, core, coreToken, lockDevice, clientIds, op, response);
            
            // The skip flag is tested first, so the upgrade check does not run when the caller
            // skips it.
            if (!skipCriticalFirmwareCheck && await HandleCriticalFirmwareUpgrade(navigation, lockDevice, clientIds, op, response))
            {
                return true;
            }
            
            await HandleFota(navigation, core, coreToken, lockDevice, clientIds, op, response, skipB3fotaApplyCheck, skipB3fotaSubseqTransfer);
            
            return true;
        }

        /// <summary>
        /// Shows an actionsheet with a Retry choice that yields true. When detailedInformation is
        /// set, it adds a More info choice whose result is the answer to a troubleshooting question
        /// (Retry gives true, Close gives false). The value returned is whatever
        /// PushActionsheetAsync yields for the user's choice.
        /// </summary>
        public static async Task<bool> ShowBluetoothRetryInformation(INavigationService navigation, Lock lockDevice, bool detailedInformation = false, string customTitle = "")
        {
            // A null, empty or whitespace title falls back to the generic Bluetooth failure text.
            var title = string.IsNullOrWhiteSpace(customTitle) ? SharedResource.TextBluetoothCommunicationFailedRetry : customTitle;

            var actionsheetPage = new ActionsheetQuestionPopupPage(navigation, title);

            var retrySegment = new ActionsheetWithResultSegment<bool>(SharedResource.TextRetry, () => Task.FromResult(true));
            retrySegment.SetAutomationId(DalviDexShared.LockControlFailedActionsheetQuestionPopupPage.Retry);
            actionsheetPage.AddSegment(retrySegment);

            if (detailedInformation)
            {
                // The More info question reuses the Retry label, so the user can retry straight
                // from the troubleshooting text.
                var questionSegment = new ActionsheetWithResultSegment<bool>(SharedResource.TextMoreInfo, () =>
                {
                    var message = GetLockOperationTroubleshootingMessage(lockDevice);

                    return navigation.AskQuestion(SharedResource.TextLockOperationTroubleshootingTitle, message, SharedResource.TextRetry, SharedResource.ButtonClose, QuestionPopupPage.Buttons.Both);
                });
                questionSegment.SetAutomationId(DalviDexShared.LockControlFailedActionsheetQuestionPopupPage.MoreInfo);
                actionsheetPage.AddSegment(questionSegment);
            }

            var result = await navigation.PushActionsheetAsync(actionsheetPage);

            return result;
        }

        /// <summary>
        /// Controls a medicine cabinet lock inside a retry loop. Returns true only when the
        /// operation was not cancelled, a response arrived and the lock engine reports success. The
        /// finish-up steps run whenever a response arrived, even if it reports a failure or a
        /// cancellation.
        /// </summary>
        public static async Task<bool> DoMedicineCabinetLockOperation(INavigationService navigation, IDigitalKeySupportedCore core, string coreToken, Lock lockDevice, List<string> clientIds, string medicineCabinetId, LockControlRequestType op, bool skipCriticalFirmwareCheck = false, bool skipB3fotaApplyCheck = false, bool skipB3fotaSubseqTransfer = false)
        {
            bool doRetry = false;
            bool hasBeenCanceled = false;

            LockControlResponse lockControlResponse = null;
            ControlMedicineCabinetLockRequest request = null;

            // The handler reads the captured request variable, so a cancel tap targets the attempt
            // currently in flight. It also switches the progress text to the cancelling message
            // and marks the operation as cancelled.
            navigation.ProgressCanceled += () => Task.Run(() =>
            {
                request?.Cancel();

                navigation.ResumeProgress();
                navigation.SetProgressMessage(SharedResource.ButtonCancelling, false);

                hasBeenCanceled = true;
            });

            do
            {
                // A new request is built for each attempt, so a retry never reuses a request that
                // failed or was cancelled.
                request = new ControlMedicineCabinetLockRequest(lockDevice.ObjectId) { MedicineCabineteId = medicineCabinetId, Token = coreToken, Type = op };
                request.ClientIds.AddRange(clientIds);

                try
                {
                    // Reset before sending, so a successful attempt ends the loop even after
                    // earlier retries.
                    doRetry = false;
                    lockControlResponse = await core.ProcessRequest<ControlMedicineCabinetLockRequest, LockControlResponse>(request);
                    // Once a response arrives, its own cancel flag replaces the local flag.
                    hasBeenCanceled = lockControlResponse.HasBeenCancelled;
                }
                catch (Exception exception)
                {
                    // The loop repeats only when the user picked Retry in the handler's dialog.
                    doRetry = await HandleLockControlExceptionAndRetries(navigation, core, exception, lockDevice);
                }
            }
            while (doRetry);

            if (lockControlResponse != null)
            {
                await FinishUpLockControlResponse(navigation, core, coreToken, lockDevice, clientIds, op, lockControlResponse, skipCriticalFirmwareCheck, skipB3fotaApplyCheck, skipB3fotaSubseqTransfer);
            }
            
            // For example, a response with LockEngineControlSuccessfull false returns false even
            // though the finish-up alerts were already shown.
            return (!hasBeenCanceled && lockControlResponse != null && lockControlResponse.LockEngineControlSuccessfull);
        }

        /// <summary>
        /// Same retry and cancel flow as DoMedicineCabinetLockOperation, but returns the raw
        /// response. That response is null when no attempt succeeded and the user stopped retrying.
        /// </summary>
        public static async Task<LockControlResponse> DoClientLockOperation(INavigationService navigation, IDigitalKeySupportedCore core, string coreToken, Lock lockDevice, List<string> clientIds, LockControlRequestType op, bool skipCriticalFirmwareCheck = false, bool skipB3fotaApplyCheck = false, bool skipB3fotaSubseqTransfer = false)
        {
            bool doRetry = false;
            bool hasBeenCancelled = false;

            LockControlResponse lockControlResponse = null;
            ControlClientLockRequest request = null;
            
            navigation.ProgressCanceled += () => Task.Run(() =>
            {
                request?.Cancel();

                navigation.ResumeProgress();
                navigation.SetProgressMessage(SharedResource.ButtonCancelling, false);

                hasBeenCancelled = true;
            });
            
            do
            {
                request = new ControlClientLockRequest(lockDevice.ObjectId) { Type = op, Token = coreToken };
                request.ClientIds.AddRange(clientIds);

                try
                {
                    doRetry = false;
                    lockControlResponse = await core.ProcessRequest<ControlClientLockRequest, LockControlResponse>(request);
                    hasBeenCancelled = lockControlResponse.HasBeenCancelled;
                }
                catch (Exception exception)
                {
                    // Logged at info level before the handler logs the same exception as an error.
                    Logger.Info(DEBUG_TAG, $"Exception during ControlClientLockRequest, attempting retry. Ex: {exception}");
                    doRetry = await HandleLockControlExceptionAndRetries(navigation, core, exception, lockDevice);
                }
            }
            while (doRetry);

            if (lockControlResponse != null)
            {
                await FinishUpLockControlResponse(navigation, core, coreToken, lockDevice, clientIds, op, lockControlResponse, skipCriticalFirmwareCheck, skipB3fotaApplyCheck, skipB3fotaSubseqTransfer);
            }
            
            // Callers read the cancel and success state from the response themselves.
            return lockControlResponse;
        }

        /// <summary>
        /// Same flow for a location lock, with the location id carried on each request.
        /// </summary>
        public static async Task<bool> DoLocationLockOperation(INavigationService navigation, IDigitalKeySupportedCore core, string coreToken, Lock lockDevice, List<string> clientIds, string locationId, LockControlRequestType op, bool skipCriticalFirmwareCheck = false, bool skipB3fotaApplyCheck = false, bool skipB3fotaSubseqTransfer = false)
        {
            bool doRetry = false;
            bool hasBeenCanceled = false;

            LockControlResponse lockControlResponse = null;
            ControlLocationLockRequest request = null;
            
            navigation.ProgressCanceled += () => Task.Run(() =>
            {
                request?.Cancel();

                navigation.ResumeProgress();
                navigation.SetProgressMessage(SharedResource.ButtonCancelling, false);

                hasBeenCanceled = true;
            });

            do
            {
                request = new ControlLocationLockRequest(lockDevice.ObjectId) { LocationId = locationId, Type = op, Token = coreToken };
                request.ClientIds.AddRange(clientIds);
                
                try
                {
                    doRetry = false;
                    lockControlResponse = await core.ProcessRequest<ControlLocationLockRequest, LockControlResponse>(request);
                    hasBeenCanceled = lockControlResponse.HasBeenCancelled;
                }
                catch (Exception exception)
                {
                    doRetry = await HandleLockControlExceptionAndRetries(navigation, core, exception, lockDevice);
                }
            }
            while (doRetry);

            // Starts as true but is returned only when a response exists, since a null response
            // returns false below.
            bool lockOperationConsideredSuccessfull = true;

            if (lockControlResponse != null)
            {
                lockOperationConsideredSuccessfull = lockControlResponse.LockEngineControlSuccessfull;

                await FinishUpLockControlResponse(navigation, core, coreToken, lockDevice, clientIds, op, lockControlResponse, skipCriticalFirmwareCheck, skipB3fotaApplyCheck, skipB3fotaSubseqTransfer);
            }

            // Trace: a cancel gives false; no response gives false; otherwise the engine success
            // flag decides, so a response reporting failure returns false.
            return (hasBeenCanceled || lockControlResponse == null) ? false : lockOperationConsideredSuccessfull;
        }
        
        /// <summary>
        /// Asks the lock to apply a transferred firmware and retries through the shared handler.
        /// Afterwards it confirms success unless the lock reported a cancel.
        /// </summary>
        public static async Task DoB3FotaApplyFirmware(INavigationService navigation, IDigitalKeySupportedCore core, string coreToken, Lock lockDevice, List<string> clientIds)
        {
            bool doRetry = false;
            
            B3FotaResponse applyB3FotaFirmwareResponse = null;

            // Progress is shown and hidden under the method's name, so this pair matches.
            await navigation.ShowProgress(string.Empty, false, true, null, nameof(DoB3FotaApplyFirmware));

            // The loop ends as soon as a response arrives or the user declines a retry. For
            // example, an exception followed by Retry sends a second request, while a declined
            // retry leaves the response null.
            do
            {
                try
                {
                    doRetry = false;

                    var request = new LockB3FotaApplyRequest(lockDevice.ObjectId) { ClientIds = clientIds, Token = coreToken };
                    applyB3FotaFirmwareResponse = await core.ProcessRequest<LockB3FotaApplyRequest, B3FotaResponse>(request);
                }
                catch (Exception exception)
                {
                    doRetry = await HandleLockControlExceptionAndRetries(navigation, core, exception, lockDevice);
                }
            }
            while (applyB3FotaFirmwareResponse == null && doRetry != false);
            
            await navigation.HideProgress(false, nameof(DoB3FotaApplyFirmware));

            // A null response makes this expression null, which is not false, so the success alert
            // appears only for a response that was not cancelled.
            if (applyB3FotaFirmwareResponse?.HasBeenCancelled == false)
            {
                await navigation.ShowAlert(SharedResource.TextFirmwareAppliedSuccessfullyMessage, SharedResource.TextFirmwareAppliedSuccessfullyHeader, SharedResource.ButtonOk);
            }
        }

        /// <summary>
        /// Runs battery depassivation on the lock, updating the progress text each cycle from the
        /// request's progress event. If the lock asks to continue and the user agrees, the request
        /// is sent again; otherwise the resulting battery status is shown. An empty or whitespace
        /// locationId leaves the request's object holder fields unset.
        /// </summary>
        public static async Task DoLockBatteryDepassivation(INavigationService navigation, IDigitalKeySupportedCore core, string coreToken, Lock lockDevice, List<string> clientIds, LockControlRequestType lockControlType, string locationId = "")
        {
            bool doRetry = false;
            bool continueDepassivation = false;
            
            LockDepassivationControlRequest lockDepassivationControlRequest = null;
            
            // Cancels the request in flight. Unlike the other operations, no cancelled flag is
            // kept, so the loop ends only through the retry and continue flags.
            navigation.ProgressCanceled += () => Task.Run(() =>
            {
                lockDepassivationControlRequest?.Cancel();
                navigation.ResumeProgress();
                navigation.SetProgressMessage(SharedResource.ButtonCancelling, false);
            });

            // Progress is shown before the first attempt and hidden after the loop ends, covering
            // every repeat.
            await navigation.ShowProgress(string.Empty, true, true, null, nameof(DoLockBatteryDepassivation));

            do
            {
                doRetry = false;
                // Both flags are cleared on each pass, so only this pass's answer or exception
                // decides whether to loop again.
                continueDepassivation = false;

                lockDepassivationControlRequest = new LockDepassivationControlRequest(lockDevice.ObjectId);
                // The handler is attached to each new request, so progress updates come only from
                // the current pass.
                lockDepassivationControlRequest.OnDepassivationProgress += (sender, e) =>
                {
                    // The format receives a line break, the current cycle count, the maximum count
                    // and the current battery value, in that order.
                    var text = string.Format(SharedResource.TextExercisingBattery, Environment.NewLine, e.Count, e.MaxCount, e.CurrentBatteryValue);
                    navigation.SetProgressMessage(text);
                };
                
                try
                {
                    // Only a non-blank location id marks the request as held by a location.
                    if (!string.IsNullOrWhiteSpace(locationId))
                    {
                        lockDepassivationControlRequest.TypeOfObjectHolder = DalviDex.AssistedLiving.Model.RenritoObjectHolderType.Location;
                        lockDepassivationControlRequest.ObjectHolderId = locationId;
                    }
                    
                    lockDepassivationControlRequest.ClientIds.AddRange(clientIds); 
                    lockDepassivationControlRequest.Token = coreToken;
                    lockDepassivationControlRequest.Type = lockControlType;

                    var depassivationResponse = await core.ProcessRequest<LockDepassivationControlRequest, LockControlResponse>(lockDepassivationControlRequest);

                    if (depassivationResponse.AskForDepassivation)
                    {
                        continueDepassivation = await navigation.AskQuestion(SharedResource.TextContinueDepassivationHeader, SharedResource.TextContinueDepassivationQuestion);
                        if (continueDepassivation)
                        {
                            // Inside a do-while, continue jumps to the loop condition.
                            // continueDepassivation is true, so another pass starts and the
                            // battery status alert is skipped for this pass.
                            continue;
                        }
                    }

                    // Reached when no continuation was asked for or the user declined. Each of the
                    // three handled statuses gets one alert; any other status gets none.
                    if (depassivationResponse.BatteryStatus == BatteryStatus.Discharged)
                    {
                        await navigation.ShowAlert(SharedResource.TextAppInfoBatteryAcute);
                    }
                    else if (depassivationResponse.BatteryStatus == BatteryStatus.Critical)
                    {
                        await navigation.ShowAlert(SharedResource.TextAppInfoBatteryCritical);
                    }
                    else if (depassivationResponse.BatteryStatus == BatteryStatus.Normal)
                    {
                        await navigation.ShowAlert(SharedResource.TextAppInfoBatteryNormal);
                    }
                }
                catch (Exception exception)
                {
                    // A failed pass may be retried. continueDepassivation stays false here, so
                    // only the user's Retry keeps the loop going.
                    doRetry = await HandleLockControlExceptionAndRetries(navigation, core, exception, lockDevice);
                }
            }
            while (doRetry || continueDepassivation);
            
            await navigation.HideProgress();
        }
        
        /// <summary>
        /// Runs a reference drive on the lock, retrying through the shared handler unless the core
        /// reports the operation as not implemented. A success popup is shown only when the drive
        /// was not cancelled, a response arrived and the app is not sleeping.
        /// </summary>
        public static async Task DoReferenceDriveOperation(INavigationService navigation, IDigitalKeySupportedCore core, string coreToken, Lock lockDevice, List<string> clientId)
        {
            bool doRetry = false;
            bool hasBeenCanceled = false;
            
            LockReferenceDriveResponse lockReferenceDriveResponse = null;
            LockReferenceDriveRequest lockReferenceDriveRequest = null;

            navigation.ProgressCanceled += () => Task.Run(() =>
            {
                lockReferenceDriveRequest?.Cancel();

                navigation.ResumeProgress();
                navigation.SetProgressMessage(SharedResource.ButtonCancelling, false);

                hasBeenCanceled = true;
            });

            // The progress shows a cancel button; cancelling it runs the ProgressCanceled handler
            // above, which cancels the running drive.
            await navigation.ShowProgress(SharedResource.TextReferenceDriveProgress, true);
            
            do
            {
                lockReferenceDriveRequest = new LockReferenceDriveRequest(lockDevice.ObjectId) { Token = coreToken };

                // A null client list leaves the request's ClientIds untouched.
                if (clientId != null)
                {
                    lockReferenceDriveRequest.ClientIds.AddRange(clientId);
                }
                
                try
                {
                    doRetry = false;
                    
                    lockReferenceDriveResponse = await core.ProcessRequest<LockReferenceDriveRequest, LockReferenceDriveResponse>(lockReferenceDriveRequest);
                    hasBeenCanceled = lockReferenceDriveResponse.HasBeenCancelled;
                }
                catch (Exception exception)
                {
                    Logger.Error(DEBUG_TAG, $"Unhandled Exception when runing lock calibration. Exception: {exception}", exception);
                    
                    // Not implemented is final: the error text is shown with a note that
                    // calibration must be done by hand, and the loop ends.
                    if (exception is SharedCoreException sharedCoreException && sharedCoreException.GetEnumErrorCode() == SharedCoreErrorCode.NotImplemented)
                    {
                        doRetry = false;
                        await navigation.ShowErrorAlert(sharedCoreException.ResolveErrorMessage() + Environment.NewLine + SharedResource.TextLockCalibrationManualNeeded);
                    }
                    else
                    {
                        doRetry = await HandleLockControlExceptionAndRetries(navigation, core, exception, lockDevice);
                    }
                }
            }
            while (doRetry);
            
            await navigation.HideProgress();

            // No popup is pushed while the app is sleeping.
            if (!hasBeenCanceled && lockReferenceDriveResponse != null && !SharedAppUI.Current.IsSleeping)
            {
                var popup = new ShowStatusPopupPage(SharedResource.TextReferenceDriveSuccess);
                await navigation.PushPopupAsync(popup);
            }
        }
        
        /// <summary>
        /// Runs a factory reset with the same retry and cancel flow, but with no progress call or
        /// finish-up steps. Returns true only when the reset was not cancelled and a response
        /// arrived.
        /// </summary>
        public static async Task<bool> DoFactoryResetOperation(INavigationService navigation, IDigitalKeySupportedCore core, string coreToken, Lock lockDevice, List<string> clientId)
        {
            bool doRetry = false;
            bool hasBeenCanceled = false;

            LockFactoryResetResponse lockFactoryResetResponse = null;
            LockFactoryResetRequest lockFactoryResetRequest = null;

            navigation.ProgressCanceled += () => Task.Run(() =>
            {
                lockFactoryResetRequest?.Cancel();

                navigation.ResumeProgress();
                navigation.SetProgressMessage(SharedResource.ButtonCancelling, false);

                hasBeenCanceled = true;
            });

            do
            { 
                // The client id list itself is assigned to the request, rather than its items
                // being added as in the other operations.
                lockFactoryResetRequest = new LockFactoryResetRequest(lockDevice.ObjectId) { Token = coreToken, ClientIds = clientId };
                
                try
                {
                    doRetry = false;
                    lockFactoryResetResponse = await core.ProcessRequest<LockFactoryResetRequest, LockFactoryResetResponse>(lockFactoryResetRequest);
                    hasBeenCanceled = lockFactoryResetResponse.HasBeenCancelled;
                }
                catch (Exception exception)
                {
                    doRetry = await HandleLockControlExceptionAndRetries(navigation, core, exception, lockDevice);
                }
            }
            while (doRetry);
            
            return (!hasBeenCanceled && lockFactoryResetResponse != null);
        }
        
        
        /// <summary>
        /// Gathers the locks of every given object holder, one holder after another. It then runs
        /// the battery check on them, passing ShowDischargedBatteryPopup as the callback.
        /// </summary>
        public static async Task CheckAndShowDischargedBatteryPopup(DalviDex.AssistedLiving.DigitalKey.Model.ModelManager modelManager, ISettingsManager settingsManager, List<RenritoObjectHolder> renritoObjectHolders)
        {
            var locks = new LockCollection();
            
            foreach (var renritoObjectHolder in renritoObjectHolders)
            {
                locks.AddRange(await renritoObjectHolder.GetLocksForObjectHolder(modelManager));
            }

            await LockHelpers.CheckForCriticalAndDischargedBatteryStatus(locks, settingsManager, modelManager, ShowDischargedBatteryPopup);
        }

        /// <summary>
        /// Downloads lock access into the digital key cache under a progress indicator and confirms
        /// with an alert. A failure is held until the finally block, so the progress is hidden
        /// before the error alert is shown.
        /// </summary>
        public static async Task SyncLockAccess(INavigationService navigation, DigitalKeyManager digitalKeyManager)
        {
            Exception exception = null;

            try
            {
                await navigation.ShowProgress(SharedResource.TextDownloadingLockAccess, false, true, null, nameof(SyncLockAccess));
                await digitalKeyManager.Cache.SyncLockAccess();
                Logger.Info(DEBUG_TAG, "Lock access Sync Completed, displaying TextAppInfoLockAccessSynced-dialog");
                await navigation.ShowAlert(SharedResource.TextAppInfoLockAccessSynced, SharedResource.TextInfo, SharedResource.TextClose);
            }
            catch (Exception ex)
            {
                exception = ex;
            }
            finally
            {
                // Runs on success and failure alike, using the same name that was used to show the
                // progress.
                await navigation.HideProgress(false, nameof(SyncLockAccess));

                if (exception != null)
                {
                    await navigation.ShowErrorAlert(exception);
                }
            }
        }
        
        /// <summary>
        /// Shows the discharged popup first and waits until it is closed, then shows the critical
        /// popup. At most two popups appear, one after the other.
        /// </summary>
        private static async Task ShowDischargedBatteryPopup(bool hasDischagerdLocks, bool hasCriticalLocks, TimeSpan criticalTimeLeft)
        {
            if (hasDischagerdLocks)
            {
                var textMessage = new FormattedString()
                {
                    Spans =
                    {
                        new Span(){ Text = SharedResource.TextLockDischargedMessageLine1 },
                        new Span(){ Text = Environment.NewLine },
                        new Span(){ Text = SharedResource.TextLockDischargedMessageLine2 }
                    }
                };

                var dischargedLocksWarningPopup = new MessagePopupPage(SharedResource.TextLockDischargedHeader, textMessage, SharedResource.ButtonClose, SharedControls.LoadImageSource(DalviDexSharedImages.LockBatteryUnusable), DalviDexShared.DischargedBatteryLocksWarningPopup);

                await SharedAppUI.Current.NavigationService.PushPopupAsync(dischargedLocksWarningPopup);
                
                // WaitOne blocks, so it runs on a thread pool thread; the await resumes only after
                // the popup has popped.
                await Task.Run(() => dischargedLocksWarningPopup.WaitForPageToPop.WaitOne());
            }
            
            if (hasCriticalLocks)
            {
                var messageHeader = string.Empty;
                var messageText = string.Empty;
                
                // Whole days are used when at least one remains. For example, 1.5 days gives the
                // days text with 1, while 20 hours gives 0 days and falls to the hours text with
                // 20.
                if ((int)criticalTimeLeft.TotalDays > 0)
                {
                    messageHeader = string.Format(SharedResource.TextLockDischargedWarningHeaderDays, (int)criticalTimeLeft.TotalDays);
                    messageText = string.Format(SharedResource.TextLockDischargedWarningMessageDays, (int)criticalTimeLeft.TotalDays);
                }
                else
                {
                    messageHeader = string.Format(SharedResource.TextLockDischargedWarningHeaderHours, (int)criticalTimeLeft.TotalHours);
                    messageText = string.Format(SharedResource.TextLockDischargedWarningMessageHours, (int)criticalTimeLeft.TotalHours);
                }

                var criticalLocksWarningPopup = new MessagePopupPage(messageHeader, messageText, SharedResource.ButtonClose, SharedControls.LoadImageSource(DalviDexSharedImages.LockBatteryWarnings), DalviDexShared.CriticalBatteryLocksWarningPopup);

                await SharedAppUI.Current.NavigationService.PushPopupAsync(criticalLocksWarningPopup);

                await Task.Run(() => criticalLocksWarningPopup.WaitForPageToPop.WaitOne());
            }
        }
        
        /// <summary>
        /// Shows one battery popup for a control response and waits for it to close. The header
        /// starts as the acute or critical battery text and is replaced by a countdown when the
        /// response asks for the blocking warning.
        /// </summary>
        private static async Task HandleBatteryWarning(INavigationService navigation, ISharedCore core, LockControlResponse response)
        {
            if (core.Settings.GetCoreSetting<bool>(DigitalKeySettingTypes.DisplayLockBatteryStatus) && response.BatteryStatus == BatteryStatus.Critical || response.BatteryStatus == BatteryStatus.Discharged)
            {
                var chooseReplaceBatterySupport = string.Empty;
                var message = SharedResource.TextAppInfoMakeSureToReplaceBattery;

                // Both are truncated totals: 2 days 5 hours gives days 2 and hours 53. Hours is
                // used only when days is 0.
                var days = (int)response.TimeUntilLockOperationAreBlocked.TotalDays;
                var hours = (int)response.TimeUntilLockOperationAreBlocked.TotalHours;

                if (response.BatteryStatus == BatteryStatus.Discharged)
                {
                    chooseReplaceBatterySupport = SharedResource.TextAppInfoBatteryAcute;
                }
                else if (response.BatteryStatus == BatteryStatus.Critical)
                {
                    chooseReplaceBatterySupport = SharedResource.TextAppInfoBatteryCritical;
                }

                // The countdown header and message replace the default ones; when less than one
                // day remains, the hours form is used.
                if (response.ShowLockOperationBlockingWarning)
                {
                    if (days > 0)
                    {
                        chooseReplaceBatterySupport = string.Format(SharedResource.TextLockDischargedWarningHeaderDays, days);
                        message = string.Format(SharedResource.TextLockDischargedWarningMessageDays, days);
                    }
                    else
                    {
                        chooseReplaceBatterySupport = string.Format(SharedResource.TextLockDischargedWarningHeaderHours, hours);
                        message = string.Format(SharedResource.TextLockDischargedWarningMessageHours, hours);
                    }
                }

                Logger.Info(DEBUG_TAG, $"Battery status was {response.BatteryStatus}, notify user.");
                var popup = new MessagePopupPage(chooseReplaceBatterySupport, message, SharedResource.ButtonClose, SharedControls.LoadImageSource(DalviDexSharedImages.LockBatteryWarnings), DalviDexShared.CriticalBatteryLocksWarningPopup);

                await navigation.PushPopupAndWaitForFinish(popup);
            }
        }

        /// <summary>
        /// Alerts after a lock engine failure: a failed lock only when the setting is on, a failed
        /// unlock always. Every other case is logged at debug level.
        /// </summary>
        private static async Task HandleLockOperationWarning(INavigationService navigation, LockControlRequestType op, LockControlResponse response, bool lockingFailedWarningDialogEnabled)
        {
            if (lockingFailedWarningDialogEnabled && op == LockControlRequestType.Lock && !response.LockEngineControlSuccessfull)
            {
                Logger.Info(DEBUG_TAG, "Reminding user to check that lock has locked properly");
                await navigation.ShowAlert(SharedResource.TextVerifyLockSucess);

            }
            else if (op == LockControlRequestType.Unlock && !response.LockEngineControlSuccessfull)
            {
                Logger.Info(DEBUG_TAG, "Notify user that unlock probably has failed.");
                await navigation.ShowAlert(SharedResource.TextUnlockFailed);
            }
            else
            {
                Logger.Debug(DEBUG_TAG, $"No locking failed dialog was displayed due to: LockingFailedWarningDialogEnabled: {lockingFailedWarningDialogEnabled} Operation: {op} LockingSuccessful: {response.LockEngineControlSuccessfull}");
            }
        }
        
        /// <summary>
        /// When the response asks for depassivation, the user may run it now. It is called without
        /// a location id, so the request's holder fields stay unset.
        /// </summary>
        private static async Task HandleDepassivation(INavigationService navigation, IDigitalKeySupportedCore core, string coreToken, Lock lockDevice, List<string> clientIds, LockControlRequestType op, LockControlResponse response)
        {
            if (response.AskForDepassivation)
            {
                Logger.Info(DEBUG_TAG, "Asking user if they want to run depassivation.");
                var exerciseBattery = await navigation.AskQuestion(SharedResource.TextDoYouWantExerciseBatteryTitle, SharedResource.TextDoYouWantExerciseBattery, SharedResource.TextDoTest, SharedResource.TextNotNow);
                Logger.Info(DEBUG_TAG, $"User answered: {exerciseBattery}");
                if (exerciseBattery)
                {
                    await DoLockBatteryDepassivation(navigation, core, coreToken, lockDevice, clientIds, op);
                }
            }
        }
        
        /// <summary>
        /// Pushes the firmware upgrade popup when the response marks a critical upgrade and the
        /// operation is an unlock, then returns true so FinishUpLockControlResponse skips FOTA
        /// handling. Any other case returns false.
        /// </summary>
        private static async Task<bool> HandleCriticalFirmwareUpgrade(INavigationService navigation, Lock lockDevice, List<string> clientIds, LockControlRequestType op, LockControlResponse response)
        {
            if (response.CriticalFirmwareUpgradeNeeded)
            {
                if (op == LockControlRequestType.Unlock || op == LockControlRequestType.Unlock)
                {
                    var firmwareUpgradePopup = new PerformFirmwareUpgradePopup(lockDevice.ObjectId, clientIds);
                    // The popup is initialized before it is pushed.
                    await firmwareUpgradePopup.InitializePage();
                    await navigation.PushPopupAsync(firmwareUpgradePopup);
                    return true;
                }
            }
            
            return false;
        }
        
        /// <summary>
        /// Acts only when a firmware transfer started during this operation and was not cancelled.
        /// A completed Tyra transfer may lead to an apply prompt. An unfinished transfer whose
        /// firmware is not yet applied may be continued in the background.
        /// </summary>
        private static async Task HandleFota(INavigationService navigation, IDigitalKeySupportedCore core, string coreToken, Lock lockDevice, List<string> clientIds, LockControlRequestType op, LockControlResponse response, bool skipB3fotaApplyCheck, bool skipB3fotaSubseqTransfer)
        {
            if (response.FotaDidStart && !response.HasBeenCancelled)
            {
                // Completed transfers are handled only for the Tyra protocol. A completed
                // transfer on any other protocol falls through to the last branch, which only logs.
                if (response.FotaTransferCompleted && lockDevice.Protocol == LockProtocolType.Tyra)
                {
                    // The prompt appears only when the caller has not skipped it and the user has
                    // permission to apply firmware; otherwise nothing is shown.
                    if (!skipB3fotaApplyCheck && core.DigitalKeyManager.Authorization.Permissions.EnableApplyB3FotaFirmware)
                    {
                        var answer = await navigation.AskQuestion(SharedResource.TextB3FotaApplyFirmwareQuestionTitle, SharedResource.TextB3FotaApplyFirmwareQuestionMessage,
                            SharedResource.ButtonUpgrade, SharedResource.TextLater);

                        if (answer)
                        {
                            // Accepting and declining are each tracked as an analytics event.
                            core.Analytics.TrackEvent("B3Fota Apply Firmware User Accepted");
                            await DoB3FotaApplyFirmware(navigation, core, coreToken, lockDevice, clientIds);
                        }
                        else
                        {
                            core.Analytics.TrackEvent("B3Fota Apply Firmware User Denied");
                        }
                    }
                }
                else if (!response.FotaTransferCompleted && !response.FotaFirmwareAlreadyApplied)
                {
                    // Otherwise, the firmware upload should happen after the lock operation
                    if (!skipB3fotaSubseqTransfer)
                    {
                        Logger.Debug(DEBUG_TAG, $"Injecting post-lock-ctrl ({op}) B3FOTA subseq. transfer?");

                        // The remaining transfer is started only after an unlock, and it runs
                        // as a background task that is not awaited.
                        if (op == LockControlRequestType.Unlock || op == LockControlRequestType.Unlock)
                        {
                            Logger.Debug(DEBUG_TAG, $"Inject B3FOTA subseq. transfer");
                            // The request carries SkipInitialTransfer set, since it follows a
                            // transfer that the lock operation already started.
                            var request = new LockFotaTransferRequest(lockDevice.ObjectId)
                            {
                                ClientIds = clientIds,
                                Token = coreToken,
                                SkipInitialTransfer = true
                            };

                            try
                            {
                                // Only a TellaRenException raised here is caught and logged as a
                                // warning; any other exception propagates to the caller.
                                core.ProcessRequestAsBackgroundTask<LockFotaTransferRequest, B3FotaResponse>(request).ForgetOrThrow();
                            }
                            catch (TellaRen.Exceptions.TellaRenException ex)
                            {
                                Logger.Warn(DEBUG_TAG, "Launch Subseq. B3FOTA failed", ex);
                            }
                        }
                    }
                }
                else
                {
                    // Reached when the transfer completed on a non-Tyra lock, or when the lock
                    // reported the firmware as already applied.
                    Logger.Info(DEBUG_TAG, "Firmware already installed");
                }
            }
        }
    }
}
