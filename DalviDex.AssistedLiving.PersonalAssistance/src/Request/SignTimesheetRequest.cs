/*
 * Signs a timesheet for the current user, either with one server call (Basic) or through an
 * external signing session that is polled until it ends (BankId). ProcessRequest looks up the
 * local timesheet and the user's resource, then chooses the path from the resource's signing
 * method. On success it moves the timesheet from the unsigned list to the signed list. In the
 * BankId path it starts a session, registers a core blocker and starts a one-shot timer, then
 * blocks on an AutoResetEvent for up to SigningTimeout. Each Timer_Elapsed poll updates the shared
 * signingStatus, raises SignStatus, re-arms the timer while the status is Pending and sets the
 * event when signing ends; CancelProcess and the core blocker callback can also set it.
 */
using Newtonsoft.Json;
using SharedCore.Exceptions;
using SharedCore.Helpers;
using SharedCore.Logging;
using SharedCore.Request;
using SharedCore.Server;
using SharedResources.Resources;
using System;
using System.Threading;
using System.Threading.Tasks;
using System.Timers;
using DalviDex.AssistedLiving.Exceptions;
using DalviDex.AssistedLiving.Model;
using DalviDex.AssistedLiving.PersonalAssistance.Model;
using DalviDex.AssistedLiving.PersonalAssistance.Response;
using DalviDex.AssistedLiving.PersonalAssistance.Server;
using DalviDex.AssistedLiving.PersonalAssistance.Server.Response;
using DalviDex.AssistedLiving.Request;
using Timer = System.Timers.Timer;

namespace DalviDex.AssistedLiving.PersonalAssistance.Request
{
    public class SignTimesheetRequest : AbstractLoggedInRequest<SignTimesheetResponse, IPersonalAssistanceSupportedCore>
    {
        /// <summary>
        /// Upper bound on the BankId wait; if the event is not set within it, ProcessRequest throws
        /// HttpLoginTimeOutCode. The default of 120 s allows about 40 polls at 3 s each.
        /// </summary>
        public TimeSpan SigningTimeout { get; set; } = TimeSpan.FromSeconds(120);

        /// <summary>
        /// Used to find the local timesheet and passed as the timesheet id to the status poll,
        /// while the sign calls pass timesheet.ObjectId instead.
        /// </summary>
        public string TimesheetId { get; set; } = string.Empty;


        /// <summary>
        /// Raised both from ProcessRequest and from thread-pool tasks in Timer_Elapsed, so handlers
        /// may run off the caller's thread.
        /// </summary>
        public event EventHandler<SignStatusEventArgs>? SignStatus;

        /// <summary>
        /// Starts unsignaled; a Set that happens before WaitOne is kept, so the wait then returns
        /// at once.
        /// </summary>
        readonly AutoResetEvent MobileBankIDSigningCompleted = new(false);

        readonly string DEBUG_TAG = nameof(SignTimesheetRequest);

        /// <summary>
        /// Same key for RegisterCoreBlocker and UnregisterCoreblocker; both calls must use this
        /// value.
        /// </summary>
        readonly string CORE_BLOCKER_TOKEN = "Havrekaka";

        /// <summary>
        /// AutoReset is false, so each Start gives exactly one Elapsed; the poll re-arms the timer
        /// itself only after it finishes, so polls never overlap.
        /// </summary>
        private readonly Timer signingStatusTimer;
        /// <summary>
        /// Written by the poll task and CancelProcess, then read by ProcessRequest after the wait
        /// to decide success.
        /// </summary>
        private TimesheetSignStatus signingStatus;
        private string? signingSessionToken;

        public SignTimesheetRequest()
        {
            // 3000 ms between polls; ProcessRequest sets the same interval again before starting.
            signingStatusTimer = new Timer(interval: 3000)
            {
                AutoReset = false
            };
            signingStatusTimer.Elapsed += Timer_Elapsed;
        }

        /// <summary>
        /// Base checks run first; afterwards any connection state other than Connected aborts with
        /// HttpServerConnectionNotOnline.
        /// </summary>
        protected override async Task VerifyPreconditions()
        {
            await base.VerifyPreconditions();

            ServerConnectionState connectionState = await Core.ConnectionStatus.GetConnectionStatus<ServerConnection>();
            if (connectionState != ServerConnectionState.Connected)
            {
                throw new SharedCoreException(SharedCoreErrorCode.HttpServerConnectionNotOnline);
            }
        }

        /// <summary>
        /// Wakes the waiting ProcessRequest with status Failed, so it returns Success = false
        /// instead of waiting for the timeout.
        /// </summary>
        public void CancelProcess()
        {
            signingStatusTimer.Stop();
            signingStatus = TimesheetSignStatus.Failed;
            MobileBankIDSigningCompleted.Set();
        }

        protected override async Task<SignTimesheetResponse> ProcessRequest()
        {
            // An unknown TimesheetId throws before any server call.
            Model.Timesheet? timesheet = Core.PersonalAssistanceManager.TimesheetManager.GetTimesheetById(TimesheetId);
            if (timesheet == null)
            {
                throw new SharedCoreException(SharedCoreErrorCode.Empty);
            }

            // A null resource matches neither branch and ends in the not-supported exception.
            Resource? resource = await Core.AssistedLivingManager.Model.GetResourceByObjectId(Core.AssistedLivingManager.Authorization.CurrentUserId);

            if (resource != null && resource.AssistanceSigningMethod == SigningMethod.Basic)
            {
                // Basic path: a single server call whose bool result becomes Success directly,
                // with no polling or timeout.
                bool signingResult = await Core.PersonalAssistanceManager.Server.SignTimesheetBasic(resourceId: Core.AssistedLivingManager.Authorization.CurrentUserId, timesheetObjectId: timesheet.ObjectId);

                if (signingResult)
                {
                    SignStatus?.Invoke(this, new SignStatusEventArgs(SharedResource.TextMobileBandIDSigningDone));
                    // Move timesheet to SignedTimesheets (like server)
                    Core.PersonalAssistanceManager.TimesheetManager.UnsignedTimesheets.Remove(timesheet);
                    // Status is changed between the removal and the add, so the timesheet is never
                    // in the signed list while still marked unsigned.
                    timesheet.Status = TimesheetStatus.Signed;
                    Core.PersonalAssistanceManager.TimesheetManager.SignedTimesheets.Add(timesheet);
                }
                else
                {
                    SignStatus?.Invoke(this, new SignStatusEventArgs(SharedResource.TextMobileBandIDSigningFailed));
                }

                return new SignTimesheetResponse()
                {
                    Success = signingResult
                };
            }
            else if (resource != null && resource.AssistanceSigningMethod == SigningMethod.BankId)
            {
                Logger.Debug(DEBUG_TAG, $"Beginning MobileBankID Signing for timesheet: {TimesheetId}");

                // BankId path: starts a session whose SessionId and QRCode drive the polling
                // below.
                JsonTimesheetSignResponse? timesheetSigningSession = await Core.PersonalAssistanceManager.Server.SignTimesheetMobileBankID(resourceId: Core.AssistedLivingManager.Authorization.CurrentUserId, timesheetObjectId: timesheet.ObjectId);

                // A null response or a blank SessionId throws before the timer or core blocker are
                // set up, so nothing needs undoing.
                if (timesheetSigningSession == null || string.IsNullOrWhiteSpace(timesheetSigningSession.SessionId))
                {
                    Logger.Warn(DEBUG_TAG, $"Failed to receive SigningSession for Timesheet {TimesheetId} , unable to continue");

                    throw new SharedCoreException(SharedCoreErrorCode.Empty);
                }

                // Stored before the timer starts because Timer_Elapsed reads it on each poll.
                signingSessionToken = timesheetSigningSession.SessionId;

                Logger.Debug(DEBUG_TAG, $"MobileBankID Signing started SessionID: {signingSessionToken.MaskWithStars()} for timesheet: {TimesheetId}");

                bool signingTimedOut = false;

                // The callback only sets the event, so releasing the blocker ends the wait with
                // whatever signingStatus holds at that moment.
                Core.Coreblockers.RegisterCoreBlocker(CORE_BLOCKER_TOKEN, (parameters) =>
                {
                    Logger.Debug(DEBUG_TAG, "Release MobileBankID Signing");
                    MobileBankIDSigningCompleted.Set();
                });

                signingStatusTimer.Interval = 3000;
                // The first status poll happens 3 s after this Start.
                signingStatusTimer.Start();

                // First Pending notification, carrying the QR code from the session response.
                SignStatus?.Invoke(this, new SignStatusEventArgs(SharedResource.TextMobileBandIDSigningPending, timesheetSigningSession.QRCode));

                Logger.Debug(DEBUG_TAG, $"Awaiting signing with Mobile BankID in 3rd party app with timeout: {SigningTimeout}");

                // WaitOne runs on a pool thread so the async caller is not blocked; it returns
                // false on timeout, which the negation turns into signingTimedOut = true.
                signingTimedOut = await Task.Run(() => !MobileBankIDSigningCompleted.WaitOne(SigningTimeout));

                Logger.Debug(DEBUG_TAG, $"3rd party app MobileBankID Signing done (timeout = {signingTimedOut})");

                // Stopped before returning so no new poll is scheduled from here; the core blocker
                // is removed on the same path.
                signingStatusTimer.Stop();


                Core.Coreblockers.UnregisterCoreblocker(CORE_BLOCKER_TOKEN);

                // A timeout throws without touching the timesheet lists.
                if (signingTimedOut)
                {
                    throw new SharedCoreException(SharedCoreErrorCode.HttpLoginTimeOutCode);
                }

                // Only Done moves the timesheet; Failed or cancelled signing returns Success =
                // false and leaves the lists as they were.
                if (signingStatus == TimesheetSignStatus.Done)
                {
                    // Move timesheet to SignedTimesheets (like server)
                    Core.PersonalAssistanceManager.TimesheetManager.UnsignedTimesheets.Remove(timesheet);
                    timesheet.Status = TimesheetStatus.Signed;
                    // Cleared only in the BankId path; the Basic path leaves this flag untouched.
                    timesheet.UnapprovedClientActivities = false;
                    Core.PersonalAssistanceManager.TimesheetManager.SignedTimesheets.Add(timesheet);
                }

                return new SignTimesheetResponse()
                {
                    Success = signingStatus == TimesheetSignStatus.Done
                };
            }
            else
            {
                // Reached for a null resource or any signing method other than Basic and BankId.
                throw new AssistedLivingException(AssistedLivingErrorCode.PersonalAssistanceSigningMethodNotSupported);
            }
        }

        private void Timer_Elapsed(object? sender, ElapsedEventArgs e)
        {
            // The poll runs as a discarded task, so its errors are handled only by the catch
            // below.
            _ = Task.Run(async () =>
            {
                try
                {
                    // Returning here still runs the finally block, which re-arms the timer if the
                    // status is Pending.
                    if (string.IsNullOrEmpty(signingSessionToken))
                    {
                        Logger.Warn(DEBUG_TAG, "No signingSessionToken available");
                        return;
                    }
                    JsonTimesheetSignStatusResponse? timesheetSigningStatus = await Core.PersonalAssistanceManager.Server.SignTimesheetStatus(resourceId: Core.AssistedLivingManager.Authorization.CurrentUserId, timesheetObjectId: TimesheetId, signingSessionID: signingSessionToken);
                    if (timesheetSigningStatus != null)
                    {
                        signingStatus = timesheetSigningStatus.SigningStatus;
                    }
                    else
                    {
                        // A null status response counts as Failed, so the switch ends the wait.
                        signingStatus = TimesheetSignStatus.Failed;
                    }

                    switch (signingStatus)
                    {
                        case TimesheetSignStatus.Pending:
                            {
                                // Pending passes on the latest QR code, or an empty string if the
                                // response has none.
                                SignStatus?.Invoke(this, new SignStatusEventArgs(SharedResource.TextMobileBandIDSigningPending, timesheetSigningStatus?.QRCode ?? string.Empty));
                                break;
                            }
                        case TimesheetSignStatus.Failed:
                            {
                                SignStatus?.Invoke(this, new SignStatusEventArgs(SharedResource.TextMobileBandIDSigningFailed));
                                MobileBankIDSigningCompleted.Set();
                                break;
                            }
                        case TimesheetSignStatus.Done:
                            {
                                SignStatus?.Invoke(this, new SignStatusEventArgs(SharedResource.TextMobileBandIDSigningDone));
                                MobileBankIDSigningCompleted.Set();
                                break;
                            }
                    }
                }
                catch (Exception exception)
                {
                    Logger.Error(DEBUG_TAG, $"Exception when checking status for timesheet signing. Timesheet: {TimesheetId} SessionToken: {signingSessionToken?.MaskWithStars()}. Exception: {exception}", exception);
                    // Only the cancellation error code ends the wait; any other exception leaves
                    // signingStatus unchanged, so a Pending session keeps polling until it ends or
                    // SigningTimeout elapses.
                    if (exception is AssistedLivingException assistedLivingException && assistedLivingException.GetEnumErrorCode() == AssistedLivingErrorCode.PersonalAssistanceTimesheetSigningCancelled)
                    {
                        SignStatus?.Invoke(this, new SignStatusEventArgs(SharedResource.TextMobileBandIDSigningFailed));
                        MobileBankIDSigningCompleted.Set();
                    }
                }
                finally
                {
                    // Re-arming only while Pending stops polling once the status is Done or
                    // Failed.
                    if (signingStatus == TimesheetSignStatus.Pending)
                    {
                        signingStatusTimer.Interval = 3000;
                        signingStatusTimer.Start();
                    }
                }
            });
        }

        protected override void Dispose(bool disposing)
        {
            base.Dispose(disposing);

            if (disposing)
            {
                // Only the timer is disposed here; base.Dispose runs first.
                signingStatusTimer.Dispose();
            }
        }
    }
}
