/*
 * Unlocks and locks one lock again and again until cancelled, pausing after each command, so the
 * lock is exercised over many cycles. ProcessRequest checks that the lock exists, resets the
 * counters, then alternates ControlLock and Fallback. ControlLock runs a nested
 * ControlClientLockRequest on the same core and token, and records either the time of success or a
 * failure count grouped by error. Fallback publishes those statistics through UpdateStatus before
 * it waits. Cancel stops this request and then whichever nested command or wait is held in the
 * shared fields at that moment.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using SharedCore.Exceptions;
using SharedCore.Logging;
using SharedCore.Time;
using DalviDex.AssistedLiving.DigitalKey.Communication;
using DalviDex.AssistedLiving.DigitalKey.Exceptions;
using DalviDex.AssistedLiving.DigitalKey.Response;
using DalviDex.AssistedLiving.Exceptions;
using DalviDex.AssistedLiving.Request;

namespace DalviDex.AssistedLiving.DigitalKey.Request
{
    public class LockTestRequest : AbstractLoggedInRequest<LockTestResponse, IDigitalKeySupportedCore> {
        private const string DEBUG_TAG = nameof(LockTestRequest);
        public string LockId { get; set; } = string.Empty;
        public List<string> ClientId { get; set; } = new();

        protected CancellationTokenSource FallbackCancellationToken;
        protected ControlClientLockRequest CurrentControlRequest;

        protected int UnlockFallbackSeconds = 10;
        protected int LockFallbackSeconds = 10;

        protected int NbrOfControls;

        protected DateTime LastSuccessfulControl;
        protected DateTime LastFailedControl;

        protected Dictionary<string, int> ExceptionTracker = new();
        
        /// <summary>
        /// The base checks run first, then the test refuses to start while Bluetooth is disabled.
        /// </summary>
        protected override async Task VerifyPreconditions() {
            await base.VerifyPreconditions();
            if (!Core.BluetoothManager.IsBluetoothEnabled) {
                throw new SharedCoreException(SharedCoreErrorCode.BluetoothOffline);
            }
        }

        protected override async Task<LockTestResponse> ProcessRequest() {
            Logger.Debug(DEBUG_TAG, $"Time to start testing for lock {LockId}");

            var lockObject = await Core.DigitalKeyManager.Model.GetLockByObjectId(LockId);
            if (lockObject == null) {
                throw new DigitalKeyException(DigitalKeyErrorCode.MissingLock, $"No such lock object ({LockId}) found");
            }

            NbrOfControls = 0;
            LastSuccessfulControl = DateTime.MinValue;
            LastFailedControl = DateTime.MinValue;
            // A fresh tracker for each run keeps counts from an earlier run of this instance from
            // carrying over.
            ExceptionTracker = new Dictionary<string, int>();
            
            // Each step re-checks cancellation, so a Cancel arriving mid-cycle stops before the
            // next command or wait. The loop only exits once HasBeenCancelled is true, and an
            // empty response is then returned.
            while (!HasBeenCancelled) {
                if (!HasBeenCancelled) {
                    await ControlLock(LockControlRequestType.Unlock);
                }

                if (!HasBeenCancelled) {
                    await Fallback(UnlockFallbackSeconds);
                }

                if (!HasBeenCancelled) {
                    await ControlLock(LockControlRequestType.Lock);
                }

                if (!HasBeenCancelled) {
                    await Fallback(LockFallbackSeconds);
                }
            }

            return new LockTestResponse();
        }

        private async Task ControlLock(LockControlRequestType type) {
            Logger.Info(DEBUG_TAG, $"Attempt to control lock (type: {type})");
            // The request is kept in a field so Cancel can reach it while it runs. It reuses this
            // request's client ids and token.
            CurrentControlRequest = new ControlClientLockRequest(LockId) {
                ClientIds = ClientId,
                Token = Token,
                Type = type
            };
            CurrentControlRequest.SetExecutingCore(Core);
            try {
                await CurrentControlRequest.Process();
                LastSuccessfulControl = TimeManager.GetTimeLocal();
            } catch (Exception e) {
                Logger.Warn(DEBUG_TAG, $"Opps -- failed trying control ({e.Message})", e);
                // Failures are keyed by message, or by enum error code for an
                // AssistedLivingException, so repeats of the same error share one counter.
                var exKey = e.Message;
                if (e is AssistedLivingException ale) {
                    exKey = ale.GetEnumErrorCode().ToString() ?? "";
                }
                // For a new key TryGetValue leaves nbrFailed at 0, so the first failure stores 1
                // and the second stores 2.
                ExceptionTracker.TryGetValue(exKey, out var nbrFailed);
                ExceptionTracker[exKey] = ++nbrFailed;
                LastFailedControl = TimeManager.GetTimeLocal();
            }
            // Counts every attempt, whether it succeeded or failed.
            NbrOfControls++;
        }
        
        private async Task Fallback(int seconds) {
            Logger.Info(DEBUG_TAG, $"Fallback for {seconds}s");
            var stringBuilder = new StringBuilder($"Fallback for {seconds}s{Environment.NewLine}");
            stringBuilder.AppendLine($"NbrOfControls: {NbrOfControls}");
            // DateTime.MinValue, set in ProcessRequest, means no success or failure has happened
            // yet, so that line is left out.
            if (LastSuccessfulControl != DateTime.MinValue) {
                stringBuilder.AppendLine($"Last success: {LastSuccessfulControl}");
            }
            if (LastFailedControl != DateTime.MinValue) {
                stringBuilder.AppendLine($"Last failure: {LastFailedControl}");
            }

            if (ExceptionTracker.Count > 0) {
                stringBuilder.AppendLine("---");
                foreach (var key in ExceptionTracker.Keys) {
                    stringBuilder.AppendLine($"{key}: {ExceptionTracker[key]}");
                }
            }
            UpdateStatus(stringBuilder.ToString());
            // Each wait gets a new source so Cancel can cut the delay short. Nulling it afterwards
            // leaves a later Cancel with no finished wait to cancel.
            FallbackCancellationToken = new CancellationTokenSource();
            try {
                await Task.Delay(TimeSpan.FromSeconds(seconds), FallbackCancellationToken.Token);
                Logger.Info(DEBUG_TAG, "Fallback done!");
            } catch (Exception e) {
                Logger.Warn(DEBUG_TAG, "Failed during fallback", e);
            }
            FallbackCancellationToken = null;
        }

        public override bool Cancel() {
            Logger.Debug(DEBUG_TAG, "Cancel!!!");
            // Nested work is cancelled only when the base cancel succeeds. Otherwise the method
            // returns false and touches nothing.
            if (base.Cancel()) {
                CurrentControlRequest?.Cancel();
                FallbackCancellationToken?.Cancel();
                return true;
            }

            return false;
        }
    }
}
