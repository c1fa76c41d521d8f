/*
 * Ends a performed client activity: it loads the activity by id, stamps the end time, receipt type
 * and receipt device, and marks it ended, then acts on the receipt type. A lock receipt drives a
 * lock control request, and that response is returned to the caller. NFC and Bluetooth tag
 * receipts start a report request that is not awaited. For a pre-planned activity, the planned
 * record is marked completed and stored before the performed one, and an analytics event follows.
 * The ControlRequest field links ControlLock with IsCancellable and Cancel, so an in-flight lock
 * operation can be aborted.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using SharedCore.Analytics;
using SharedCore.Helpers;
using SharedCore.Logging;
using SharedCore.Request;
using SharedCore.Request.Dependency;
using SharedCore.Settings;
using SharedCore.Settings.Model;
using SharedCore.Time;
using DalviDex.AssistedLiving.Authorization;
using DalviDex.AssistedLiving.DigitalKey.Exceptions;
using DalviDex.AssistedLiving.DigitalKey.Model;
using DalviDex.AssistedLiving.DigitalKey.Request;
using DalviDex.AssistedLiving.DigitalKey.Response;
using DalviDex.AssistedLiving.TimeAndAttendance.Exceptions;
using DalviDex.AssistedLiving.TimeAndAttendance.Model;
using DalviDex.AssistedLiving.TimeAndAttendance.Model.Reports;
using DalviDex.AssistedLiving.TimeAndAttendance.Response;


namespace DalviDex.AssistedLiving.TimeAndAttendance.Request
{
    public class EndClientActivityRequest : AbstractEndActivityRequest
    {
        private const string DEBUG_TAG = "EndClientActivityRequest";
        public string ClientActivityId { get; set; } = string.Empty;
        /// <summary>
        /// Chooses both the dependencies declared in GetRequestDependencies and the branch taken in
        /// ProcessRequest.
        /// </summary>
        public RenritoObjectType RecieptType { get; set; }
        public string RecieptIdentifier { get; set; } = string.Empty;
        /// <summary>
        /// When null, the end time comes from TimeManager's current UTC time; a supplied value is
        /// converted to UTC first.
        /// </summary>
        public DateTime? EndTime { get; set; }
        /// <summary>
        /// Needed only for a Lock receipt; ControlLock throws MissingMemberException when it has no
        /// value.
        /// </summary>
        public LockControlRequestType? LockControlType { get; set; }
        /// <summary>
        /// Assigned only inside ControlLock, so it stays null for non-lock receipts and
        /// IsCancellable then returns false.
        /// </summary>
        private ControlClientLockRequest ControlRequest;

        /// <summary>
        /// A lock receipt depends on the specific lock named by RecieptIdentifier and an NFC
        /// receipt on NFC in general. Every other receipt type, BluetoothTag included, declares no
        /// dependency.
        /// </summary>
        public override RequestDependency[] GetRequestDependencies()
        {
            if(RecieptType == RenritoObjectType.Lock)
            {
                return new[] { new RequestDependency(RequestDependencyType.Lock, RecieptIdentifier) };
            }
            if(RecieptType == RenritoObjectType.NFC)
            {
                return new[] { new RequestDependency(RequestDependencyType.NFC) };
            }
            return new RequestDependency[0];
        }
        protected override async Task<EndActivityResponse> ProcessRequest()
        {

            Logger.Info(DEBUG_TAG, $"Requested end of ClientActivity, ClientActivityId: {ClientActivityId}");

            var response = new EndActivityResponse();
            /* Get ClientActivity */
            var clientActivity = await Core.TimeAndAttendance.Model.GetPerformedClientActivityById(ClientActivityId);

            if (clientActivity == null)
            {
                throw new TimeAndAttendanceException(TimeAndAttendanceErrorCode.MissingClientActivity);
            }
            /* Add to ClientActivity */
            clientActivity.EndTime = EndTime?.ToUniversalTime() ?? TimeManager.GetTimeUTC();
            clientActivity.EndActivityReceiptType = RecieptType;
            clientActivity.EndActivityReceiptDeviceId = RecieptIdentifier;
            // These changes stay in memory until StorePerformedClientActivity near the end. Any
            // exception thrown before then, such as a failed lock or a missing plan, means that
            // store call is never reached.
            clientActivity.CurrentState = ActivityState.Ended;

            Logger.Info(DEBUG_TAG, $"Reciept is {RecieptType}, With Identifier: {RecieptIdentifier.MaskWithStars()}");
            /* Control Lock or Create DeviceEvent */
            if (RecieptType == RenritoObjectType.Lock)
            {
                // Awaited, so a lock failure or cancellation throws out of ProcessRequest and the
                // ended activity is not stored.
                response.LockControlResponse = await ControlLock(clientActivity.ClientId);
            }
            else if (RecieptType == RenritoObjectType.NFC)
            {
                // The report request reuses this request's Token and core. Its task is handed to
                // ForgetOrThrow rather than awaited, so ending continues without waiting for the
                // report.
                new CreateReportRequest(new WentNfcReport
                {
                    ClientId = clientActivity.ClientId,
                    NFCId = RecieptIdentifier,
                    OrganizationId = Core.AssistedLivingManager.Authorization.CurrentOrganizationId,
                    ResourceId = Core.AssistedLivingManager.Authorization.CurrentUserId,
                    MobilePhoneId = Core.Settings.GetCoreSetting<string>(SharedSettingTypes.DeviceId)
                })
                {
                    Token = Token
                }.SetExecutingCore(Core).Process().ForgetOrThrow(nameof(ProcessRequest));
            }
            else if (RecieptType == RenritoObjectType.BluetoothTag)
            {
                new CreateReportRequest(new WentBluetoothTagReport
                {
                    ClientId = clientActivity.ClientId,
                    BluetoothTagId = RecieptIdentifier,
                    OrganizationId = Core.AssistedLivingManager.Authorization.CurrentOrganizationId,
                    ResourceId = Core.AssistedLivingManager.Authorization.CurrentUserId,
                    MobilePhoneId = Core.Settings.GetCoreSetting<string>(SharedSettingTypes.DeviceId)
                })
                {
                    Token = Token
                }.SetExecutingCore(Core).Process().ForgetOrThrow(nameof(ProcessRequest));
            }


            /* Mark planned ClientActivity as done */
            if (clientActivity.IsPrePlanned && !string.IsNullOrEmpty(clientActivity.PlannedId))
            {
                Logger.Info(DEBUG_TAG, $"ClientActivity is Planned, PlannedClientActivityId: {clientActivity.PlannedId}");

                var planned = await Core.TimeAndAttendance.Model.GetPlannedClientActivityById(clientActivity.PlannedId);

                if (planned == null)
                {
                    throw new TimeAndAttendanceException(TimeAndAttendanceErrorCode.MissingPlannedClientActivity);
                }

                planned.IsCompleted = true;
                // Copies the Ended state just set on the performed activity.
                planned.CurrentState = clientActivity.CurrentState;

                // The planned record is stored before the performed one. If the later store fails,
                // the plan already shows as completed.
                await Core.TimeAndAttendance.Model.StorePlannedClientActivity(planned);
            }

            /* Store performedClientActivity */
            await Core.TimeAndAttendance.Model.StorePerformedClientActivity(clientActivity);

            Logger.Info(DEBUG_TAG, $"Successfully marked ClientActivity as ended, ClientActivityID: {clientActivity.ObjectId}");

            // Runs only after both stores succeed, so failed ends are not tracked.
            TrackClientActivity(clientActivity.IsPrePlanned);

            return response;

        }

        /// <summary>
        /// Builds the lock request for the receipt lock with this client as its only client id. It
        /// authenticates with the core token from settings rather than this request's Token, and
        /// uses LockControlType as the operation.
        /// </summary>
        private async Task<LockControlResponse> ControlLock(string clientId)
        {
            Logger.Info(DEBUG_TAG, $"Attempting to Control a lock as a reciept, ClientID: {clientId} LockID: {RecieptIdentifier} ControlType: {LockControlType}");

            if(!LockControlType.HasValue && !LockControlType.HasValue)
            {
                throw new MissingMemberException("Missing LockControlType");
            }

            ControlRequest = new ControlClientLockRequest(RecieptIdentifier);
            ControlRequest.ClientIds.Add(clientId);
            ControlRequest.Token = Core.Settings.GetCoreSetting<string>(SharedSettingTypes.CoreToken);
            ControlRequest.Type = LockControlType.Value;
            ControlRequest.SetExecutingCore(Core);

            var controlResponse = await ControlRequest.Process();

            // An unsuccessful Lock or Unlock throws a matching error. An unsuccessful request of
            // any other type falls through to the cancellation check and can still be returned.
            if (!controlResponse.LockEngineControlSuccessfull)
            {
                if (ControlRequest.Type == LockControlRequestType.Lock)
                {
                    throw new DigitalKeyException(DigitalKeyErrorCode.BluetoothLockControlLockFailed);
                }
                if (ControlRequest.Type == LockControlRequestType.Unlock)
                {
                    throw new DigitalKeyException(DigitalKeyErrorCode.BluetoothLockControlUnlockFailed);
                }
            }

            // Checked only after the success check, so an unsuccessful Lock or Unlock reports its
            // failure code rather than cancellation.
            if (controlResponse.HasBeenCancelled)
            {
                throw new DigitalKeyException(DigitalKeyErrorCode.LockControlCancelled);
            }

            Logger.Info(DEBUG_TAG, $"Lock operation successfull, Reciept created for ClientID: {clientId} LockID: {RecieptIdentifier} ControlType: {LockControlType}");

            return controlResponse;
        }
        /// <summary>
        /// Reports true only while a lock control request exists and itself reports that it can be
        /// cancelled.
        /// </summary>
        public override bool IsCancellable()
        {
            return ControlRequest != null && ControlRequest.IsCancellable();
        }

        /// <summary>
        /// The status text update and the forwarding to the lock request happen only when
        /// base.Cancel accepts; the base result is returned either way.
        /// </summary>
        public override bool Cancel()
        {
            if (base.Cancel())
            {
                UpdateStatus(SharedResources.Resources.SharedResource.TextAborting);
                if (ControlRequest != null)
                {
                    ControlRequest.Cancel();
                }
                return true;
            }
            return false;
        }


        /// <summary>
        /// PlannedWorkshift is an empty string when there is no active workshift; the planned flag
        /// is passed in by ProcessRequest.
        /// </summary>
        private void TrackClientActivity(bool prePlanned)
        {
            Core.Analytics.TrackEvent("ClientActivity", new Dictionary<string, string>
            {
                {"ActivityOperation", "End" },
                {"Receipt",  RecieptType.ToString()},
                {"LockControlType", LockControlType.ToString() ?? string.Empty },
                {"PlannedActivity", prePlanned.ToString()},
                {"PlannedWorkshift", Core.TimeAndAttendance.CurrentWorkspace.ActiveWorkshift?.IsPrePlanned.ToString() ?? string.Empty }
            });
        }
    }
}
