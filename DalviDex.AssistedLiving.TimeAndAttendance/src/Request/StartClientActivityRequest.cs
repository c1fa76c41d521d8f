/*
 * Starts a client visit inside the active workshift and records how the worker's arrival was
 * confirmed. ProcessRequest first checks that a workshift is active and a client is given, then
 * builds a PerformedClientActivity. For a lock receipt it controls the lock; for an NFC or
 * Bluetooth tag receipt it files an arrival report. It then links and stores any planned activity,
 * stores the new activity, starts its planned services, marks the client as last visited and sends
 * analytics. The ControlRequest field is set only by ControlLock, and IsCancellable and Cancel
 * read it, so cancelling works only while a lock is being controlled.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using DalviDex.AssistedLiving.DigitalKey.Exceptions;
using DalviDex.AssistedLiving.DigitalKey.Model;
using DalviDex.AssistedLiving.DigitalKey.Request;
using DalviDex.AssistedLiving.DigitalKey.Response;
using DalviDex.AssistedLiving.Exceptions;
using DalviDex.AssistedLiving.TimeAndAttendance.Model.Reports;
using DalviDex.AssistedLiving.TimeAndAttendance.Exceptions;
using DalviDex.AssistedLiving.TimeAndAttendance.Model;
using DalviDex.AssistedLiving.TimeAndAttendance.Response;
using SharedCore.Analytics;
using SharedCore.Helpers;
using SharedCore.Logging;
using SharedCore.Request;
using SharedCore.Request.Dependency;
using SharedCore.Settings;
using SharedCore.Settings.Model;
using SharedCore.Time;
using SharedResources.Resources;

namespace DalviDex.AssistedLiving.TimeAndAttendance.Request
{
    public class StartClientActivityRequest : AbstractStartActivityRequest
    {
        private const string DEBUG_TAG = nameof(StartClientActivityRequest);

        public string ClientId { get; set; } = string.Empty;
        /// <summary>
        /// Chooses the receipt path in both GetRequestDependencies and ProcessRequest;
        /// RecieptIdentifier is read as the lock id, NFC id or Bluetooth tag id depending on this
        /// value.
        /// </summary>
        public RenritoObjectType RecieptType { get; set; }
        public string PlannedClientActivityId { get; set; } = string.Empty;
        public string RecieptIdentifier { get; set; } = string.Empty;
        /// <summary>
        /// Read only on the lock path, where ControlLock throws if it has no value.
        /// </summary>
        public LockControlRequestType? LockControlType { get; set; }
        /// <summary>
        /// When set, it is converted to UTC and used as the start time; when null, the current UTC
        /// time from TimeManager is used.
        /// </summary>
        internal DateTime? StartTime { get; set; }

        /// <summary>
        /// Stays null unless the receipt is a lock, which leaves IsCancellable false for every
        /// other receipt type.
        /// </summary>
        private ControlClientLockRequest ControlRequest;

        /// <summary>
        /// A lock receipt depends on that specific lock, and an NFC receipt on NFC in general (null
        /// identifier). Every other type, BluetoothTag included, returns an empty array.
        /// </summary>
        public override RequestDependency[] GetRequestDependencies()
        {
            if (RecieptType == RenritoObjectType.Lock)
            {
                return new RequestDependency[]
                {
                    new RequestDependency(RequestDependencyType.Lock, RecieptIdentifier)
                };
            }

            if (RecieptType == RenritoObjectType.NFC)
            {
                return new RequestDependency[]
                {
                    new RequestDependency(RequestDependencyType.NFC, null)
                };
            }

            return new RequestDependency[]{};
        }

        protected override async Task<StartActivityResponse> ProcessRequest()
        {
            Logger.Info(DEBUG_TAG, $"Requested start of ClientActivity, ClientId: {ClientId}");

            var response = new StartActivityResponse();

            //If there is no Workshift started, ClientActivity cannot run
            if (Core.TimeAndAttendance.CurrentWorkspace.ActiveWorkshift == null)
                throw new TimeAndAttendanceException(TimeAndAttendanceErrorCode.WorkshiftNotStarted);

            // Only null or empty is rejected; a whitespace id passes this check.
            if (string.IsNullOrEmpty(ClientId))
                throw new AssistedLivingException(AssistedLivingErrorCode.MissingClient);

            // The id is a new GUID in "N" format, which is 32 hex digits with no dashes.
            // IsPrePlanned starts as false and is set to true further down only when a planned
            // activity is found.
            var startedActivity = new PerformedClientActivity {
                ObjectId = Guid.NewGuid().ToString("N"),
                StartTime = StartTime.HasValue ? StartTime.Value.ToUniversalTime() : TimeManager.GetTimeUTC(),
                Status = ActivityStatus.Normal,
                CurrentState = ActivityState.Ongoing,
                ClientId = ClientId,
                StartActivityReceiptType = RecieptType,
                StartActivityReceiptDeviceId = RecieptIdentifier,
                IsPrePlanned = false,
                ResourceId = Core.TimeAndAttendance.Authorization.CurrentUserId,
                WorkshiftId = Core.TimeAndAttendance.CurrentWorkspace.ActiveWorkshift.ObjectId,
                OrganizationId = Core.TimeAndAttendance.Authorization.CurrentOrganizationId
            };

            Logger.Info(DEBUG_TAG, $"Reciept is {RecieptType}, With Identifier: {RecieptIdentifier.MaskWithStars()}");

            // The lock control is awaited before anything is stored, so a failed or cancelled lock
            // throws and no activity is saved. The NFC and Bluetooth reports are not awaited here.
            if (RecieptType == RenritoObjectType.Lock)
            {
                response.LockControlResponse = await ControlLock();
            }
            else if (RecieptType == RenritoObjectType.NFC)
            {
                new CreateReportRequest(new ArrivedNfcReport()
                {
                   ClientId = ClientId,
                   NFCId = RecieptIdentifier,
                   OrganizationId = Core.AssistedLivingManager.Authorization.CurrentOrganizationId,
                   ResourceId = Core.AssistedLivingManager.Authorization.CurrentUserId,
                   MobilePhoneId = Core.Settings.GetCoreSetting<string>(SharedSettingTypes.DeviceId)
                }) { Token = Token }.SetExecutingCore(Core).Process().ForgetOrThrow();
            }
            else if (RecieptType == RenritoObjectType.BluetoothTag)
            {
                new CreateReportRequest(new ArrivedBluetoothTagReport()
                {
                    ClientId = ClientId,
                    BluetoothTagId = RecieptIdentifier,
                    OrganizationId = Core.AssistedLivingManager.Authorization.CurrentOrganizationId,
                    ResourceId = Core.AssistedLivingManager.Authorization.CurrentUserId,
                    MobilePhoneId = Core.Settings.GetCoreSetting<string>(SharedSettingTypes.DeviceId)
                }) { Token = Token }.SetExecutingCore(Core).Process().ForgetOrThrow();
            }

            //If there is a plannedClient specified, start all PlannedServices
            if (!string.IsNullOrEmpty(PlannedClientActivityId))
            {
                Logger.Info(DEBUG_TAG, $"ClientActivity is Planned, PlannedClientActivityId: {PlannedClientActivityId}");

                // By this point the lock has already been controlled or the arrival report already
                // issued, so a missing planned activity throws after those steps have run.
                var plannedClientActivity = await Core.TimeAndAttendance.Model
                    .GetPlannedClientActivityById(PlannedClientActivityId);
                if (plannedClientActivity == null)
                    throw new TimeAndAttendanceException(TimeAndAttendanceErrorCode.MissingPlannedClientActivity);

                // The planned activity takes on the new activity's Ongoing state and is saved
                // before the performed activity is.
                plannedClientActivity.CurrentState = startedActivity.CurrentState;
                await Core.TimeAndAttendance.Model.StorePlannedClientActivity(plannedClientActivity);

                startedActivity.IsPrePlanned = true;
                startedActivity.Name = plannedClientActivity.Name;
                startedActivity.Description = plannedClientActivity.Description;
                startedActivity.PlannedId = plannedClientActivity.ObjectId;
                startedActivity.PlannedStartTime = plannedClientActivity.StartTime;
                startedActivity.PlannedEndTime = plannedClientActivity.EndTime;
            }

            // This store must come before StartAllPlannedServices, because each service request
            // refers to the activity by its ObjectId.
            await Core.TimeAndAttendance.Model.StorePerformedClientActivity(startedActivity);

            if (startedActivity.IsPrePlanned)
                await StartAllPlannedServices(startedActivity);

            await Core.AssistedLivingManager.Model.AddToClientConvenienceList(
                Core.AssistedLivingManager.Authorization.CurrentUserId,
                ClientId, DalviDex.AssistedLiving.Model.ClientConvenienceListType.LastVisited);

            Logger.Info(DEBUG_TAG, $"Successfully started ClientActivity with ID: {startedActivity.ObjectId}");

            response.NewActivityState = startedActivity.CurrentState;

            // Runs only after every store has succeeded, so a start that throws is never tracked.
            TrackClientActivity(startedActivity.IsPrePlanned);

            return response;
        }

        /// <summary>
        /// Services are processed one at a time and each is awaited. If one throws, the services
        /// after it are not started, but the activity stays stored.
        /// </summary>
        private async Task StartAllPlannedServices(PerformedClientActivity clientActivity)
        {
            Logger.Info(DEBUG_TAG, $"Attempting to start all PlannedServices, PlannedClientActivityId: {PlannedClientActivityId}");

            var services = await clientActivity.GetPlannedServices(Core.TimeAndAttendance.Model, false);
            foreach (var service in services)
            {
                //Use the SetProvidedServiceRequest so a Performed service is created from the planned
                await new SetProvidedServiceRequest() {
                    ClientActivityId = clientActivity.ObjectId,
                    ServiceId = service.ObjectId,
                    Token = Core.Settings.GetCoreSetting<string>(SharedSettingTypes.CoreToken)
                }.SetExecutingCore(Core).Process();
            }
        }

        private async Task<LockControlResponse> ControlLock()
        {
            Logger.Info(DEBUG_TAG,
                $"Attempting to Control a lock as a reciept, ClientID: {ClientId} LockID: {RecieptIdentifier} ControlType: {LockControlType}");

            // Throws when no control type was given, before any lock request is built.
            if (!LockControlType.HasValue || LockControlType == null)
                throw new MissingMemberException("Missing LockControlType");

            // Assigned to the field before Process runs, so Cancel can reach the request while it
            // is running.
            ControlRequest = new ControlClientLockRequest(RecieptIdentifier) { Type = LockControlType.Value };
            ControlRequest.ClientIds.Add(ClientId);
            ControlRequest.Token = Core.Settings.GetCoreSetting<string>(SharedSettingTypes.CoreToken);

            ControlRequest.SetExecutingCore(Core);
            var response = await ControlRequest.Process();

            // Only Unlock and Arrive failures throw here; a failed control of any other type falls
            // through to the cancellation check.
            if (!response.LockEngineControlSuccessfull)
            {
                if (ControlRequest.Type == LockControlRequestType.Unlock)
                    throw new DigitalKeyException(DigitalKeyErrorCode.BluetoothLockControlUnlockFailed);
                if (ControlRequest.Type == LockControlRequestType.Arrive)
                    throw new DigitalKeyException(DigitalKeyErrorCode.BluetoothLockControlFailed);
            }

            // This is checked after the failure check, so a response that failed and was also
            // cancelled throws the Unlock or Arrive error first.
            if (response.HasBeenCancelled)
            {
                //If the response was cancelled, throw an exeption so the client activity is not created
                throw new DigitalKeyException(DigitalKeyErrorCode.LockControlCancelled);
            }

            Logger.Info(DEBUG_TAG,
                $"Lock operation successfull, Reciept created for ClientID: {ClientId} LockID: {RecieptIdentifier} ControlType: {LockControlType}");

            return response;
        }

        /// <summary>
        /// Is false until ControlLock has created its request. After that it defers to that
        /// request.
        /// </summary>
        public override bool IsCancellable()
        {
            return ControlRequest != null && ControlRequest.IsCancellable();
        }

        public override bool Cancel()
        {
            // Cancels this request's own lock control only if the base class accepts the cancel,
            // and then shows the aborting status first.
            if (base.Cancel())
            {
                UpdateStatus(SharedResource.TextAborting);
                ControlRequest?.Cancel();
                return true;
            }

            return false;
        }

        /// <summary>
        /// LockControlType and the workshift's planned flag become empty strings when absent. For
        /// example, an NFC start with no planned activity sends Receipt "NFC", LockControlType ""
        /// and PlannedActivity "False".
        /// </summary>
        private void TrackClientActivity(bool prePlanned)
        {
            Core.Analytics.TrackEvent("ClientActivity", new Dictionary<string, string>()
            {
                {"ActivityOperation", "Start"},
                {"Receipt", RecieptType.ToString()},
                {"LockControlType", LockControlType?.ToString() ?? string.Empty},
                {"PlannedActivity", prePlanned.ToString()},
                {"PlannedWorkshift", Core.TimeAndAttendance.CurrentWorkspace.ActiveWorkshift?.IsPrePlanned.ToString() ?? string.Empty}
            });
        }
    }
}
