/*
 * Runs battery depassivation on a Tyra lock inside an authenticated session. It sends lock or
 * unlock commands, alternating between them, and after each one waits for the communicator's
 * lock-controlled event before re-reading the lock information. Communicator_OnLockControlled and
 * the loop in ExecuteAuthenticatedSession share the AutoResetEvent, and the loop waits on it to
 * learn that an attempt finished. The loop stops on a good or too-low reading, at the attempt
 * limit, on a falling reading, on cancellation or after a 30-second timeout. Progress,
 * continuation and battery status go out through the three delegate fields, and the session ends
 * with an analytics event and a BatteryStatusLockReport.
 */
using System;
using DalviDex.AssistedLiving.DigitalKey.Communication.Communicators.Tyra;
using System.Collections.Generic;
using System.Diagnostics;
using DalviDex.AssistedLiving.Authorization;
using DalviDex.AssistedLiving.DigitalKey.Model;
using Lock = DalviDex.AssistedLiving.DigitalKey.Model.Lock;
using DalviDex.AssistedLiving.DigitalKey.Model.Reports;
using DalviDex.Bluetooth.Interfaces;
using DalviDex.Bluetooth.Transport;
using SharedCore.Helpers;
using SharedCore.Settings;
using SharedCore.Analytics;
using SharedResources.Resources;
using System.Threading;
using System.Threading.Tasks;
using SharedCore.Logging;

namespace DalviDex.AssistedLiving.DigitalKey.Sessions.Tyra
{
    internal class TyraLockDepassivationSession : AbstractAuthenticatedTyraLockSession
    {
        private readonly string DEBUG_TAG;
        /// <summary>
        /// Set by Communicator_OnLockControlled and consumed by WaitOne in the loop. Because it
        /// resets automatically, a signal that arrives before the wait stays set until one wait
        /// takes it, and each wait takes one signal.
        /// </summary>
        readonly AutoResetEvent LockControlledEventReceived = new AutoResetEvent(false);
        /// <summary>
        /// Command for the next attempt; it starts as the constructor argument and is flipped after
        /// each finished cycle, so the attempts alternate.
        /// </summary>
        TyraLockControlType LockControl;

        /// <summary>
        /// These are plain delegate fields rather than events, so any holder can assign or invoke
        /// them; Dispose sets all three to null so that no callback runs after disposal.
        /// </summary>
        internal EventHandler<DepassivationProgressEventArgs> OnDepassivationProgress;
        internal EventHandler<bool> OnContinueDepassivation;
        internal EventHandler<BatteryStatus> OnCustomBatteryStatus;

        internal TyraLockDepassivationSession(AbstractTransport transport, string lockId, TyraLockControlType lockControl, IAssistedLivingAuthorization authorization, ISettingsManager settings, IAnalytics analytics, ModelManager model, IBluetoothManager bluetoothManager) : base(transport, lockId, authorization, settings, analytics, model, bluetoothManager)
        {
            DEBUG_TAG = lockId + " - " + nameof(TyraLockDepassivationSession);
            Logger.Debug(DEBUG_TAG, "Created!");

            LockControl = lockControl;

            // Without this subscription the loop would see no finished attempts and would stop at
            // its 30-second timeout; Dispose removes it.
            Communicator.OnLockControlled += Communicator_OnLockControlled;
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                Communicator.OnLockControlled -= Communicator_OnLockControlled;

                OnDepassivationProgress = null;
                OnContinueDepassivation = null;
                OnCustomBatteryStatus = null;
            }
            base.Dispose(disposing);
        }

        protected override Task ExecutePreAuthenticatedSession()
        {
            return Task.CompletedTask;
        }

        protected override async Task ExecuteAuthenticatedSession()
        {
            Logger.Debug(DEBUG_TAG, "Executing authenticated session");

            Logger.Debug(DEBUG_TAG, "Depassivation is starting.");
            Lock selectedLock = await GetLockObject();

            // The reply is indexed at bytes 0, 1, 2 and, with temperature support, 12. Bytes 1 and
            // 2 become the before and after battery readings, and a shorter reply throws
            // IndexOutOfRangeException.
            byte[] lockInformation = await Communicator.GetInformation();
            // Temperature is read only when byte 0 is at least 2 and the lock model's protocol is
            // Tyra; otherwise it stays null through to the report.
            bool supportsTemperature = lockInformation[0] >= 2 && selectedLock.Protocol == LockProtocolType.Tyra;

            // A BatteryDepassivationLevel of 0 counts as unset. With the fallback of 190, the loop
            // ends as Normal once the after reading exceeds 200.
            int goodBatteryValue = selectedLock.BatteryDepassivationLevel != 0 ? selectedLock.BatteryDepassivationLevel : 190; //Use BatteryDepassivationLevel if set otherwise use 190
            int criticalBatteryValue = selectedLock.BatteryLevelCritical;
            int intervallBetweenDepassivationAttempts = 3000; //3s
            int currentDepassivationCount = 0;
            int maxDepassivationAttempts = 30;

            // The starting values are the baseline for the improvement and worsening checks, while
            // the last-known values are overwritten each cycle.
            byte startingBeforeBatteryValue = lockInformation[1];
            byte startingAfterBatteryValue = lockInformation[2];

            byte lastKnownBeforeBatteryValue = lockInformation[1];
            byte lastKnownAfterBatteryValue = lockInformation[2];

            int? lastKnownTemperature = supportsTemperature ? lockInformation[12] : (int?)null;

            bool performDepassivation = true;

            // Cancellation is checked once here before the first command, so a session that is
            // already cancelled sends nothing but still produces analytics and a report.
            OnContinueDepassivation?.Invoke(this, false);
            if (IsCancelled)
            {
                performDepassivation = false;
            }

            // Count 1 is reported before any command is sent, and the first cycle reports count 1
            // again after its reading.
            OnDepassivationProgress?.Invoke(this, new DepassivationProgressEventArgs
            {
                Count = 1,
                MaxCount = maxDepassivationAttempts,
                CurrentBatteryValue = lastKnownAfterBatteryValue
            });

            while (performDepassivation)
            {
                currentDepassivationCount++;

                switch (LockControl)
                {
                    case TyraLockControlType.Lock:
                        Logger.Debug(DEBUG_TAG, $"Attepmting depassivation with {LockControl.ToString()}");
                        await Communicator.Lock();
                        break;
                    case TyraLockControlType.Unlock:
                        Logger.Debug(DEBUG_TAG, $"Attepmting depassivation with {LockControl.ToString()}");
                        await Communicator.Unlock();
                        break;
                    default:
                        break;
                }

                Logger.Debug(DEBUG_TAG, "Awaiting lock control event!");

                bool timedOutAwaitingLockControlled = false;
                // WaitOne blocks, so it runs on a pool thread through Task.Run. On a timeout the
                // loop exits at once: no status callback is raised, LockControl is not flipped,
                // and the analytics and report still run with the last readings.
                timedOutAwaitingLockControlled = await Task.Run(() => !LockControlledEventReceived.WaitOne(TimeSpan.FromSeconds(30)));
                if (timedOutAwaitingLockControlled)
                {
                    Logger.Debug(DEBUG_TAG, "Depassivation attempt reporting timeout on LockControl, abort and resume LockControlSession");
                    break;
                }

                await Task.Delay(intervallBetweenDepassivationAttempts);
                byte[] lockInformationUpdated = await Communicator.GetInformation();
                lastKnownBeforeBatteryValue = lockInformationUpdated[1];
                lastKnownAfterBatteryValue = lockInformationUpdated[2];
                lastKnownTemperature = supportsTemperature ? lockInformationUpdated[12] : (int?)null;

                // If either starting reading is 255, both baselines are replaced with the first
                // fresh reading. The check repeats each cycle but matches only while a baseline is
                // still 255.
                if (startingAfterBatteryValue == 255 || startingBeforeBatteryValue == 255)
                {
                    Logger.Debug(DEBUG_TAG, "Detected hardcoded battery values, proberly after battery change, resetting starting values to correct values.");
                    startingBeforeBatteryValue = lockInformationUpdated[1];
                    startingAfterBatteryValue = lockInformationUpdated[2];
                }

                OnDepassivationProgress?.Invoke(this, new DepassivationProgressEventArgs
                {
                    Count = currentDepassivationCount,
                    MaxCount = maxDepassivationAttempts,
                    CurrentBatteryValue = lastKnownAfterBatteryValue
                });

                //If after is good
                if (lastKnownAfterBatteryValue > (goodBatteryValue + 10))
                {
                    // The checks run in this order and the first match wins, so a good reading on
                    // the last attempt ends as Normal. For example, with goodBatteryValue 190 a
                    // reading of 201 ends here and 200 does not.
                    Logger.Debug(DEBUG_TAG, $"BatteryValue {lastKnownAfterBatteryValue} is considered good, depassivation can end.");
                    OnCustomBatteryStatus?.Invoke(this, BatteryStatus.Normal);
                    performDepassivation = false;
                }
                else if (lastKnownAfterBatteryValue < criticalBatteryValue)
                {
                    // A reading below BatteryLevelCritical ends as Critical, and it is tested
                    // before the attempt limit.
                    Logger.Debug(DEBUG_TAG, $"BatteryValue {lastKnownAfterBatteryValue} is considered too bad, depassivation will not help.");
                    OnCustomBatteryStatus?.Invoke(this, BatteryStatus.Critical);
                    performDepassivation = false;
                }
                else if (currentDepassivationCount >= maxDepassivationAttempts)
                {
                    // At attempt 30 the improvement is the current after reading minus the
                    // starting one. For example, a start of 170 and a reading of 174 give 4, so
                    // the user is asked whether to continue; a reading of 173 gives 3 and ends as
                    // Critical.
                    if ((lastKnownAfterBatteryValue - startingAfterBatteryValue) >= 4)
                    {
                        //Battery has improved, ask the user through OnContinueDepassivation
                        Logger.Debug(DEBUG_TAG, $"Max depassivation attempts reached. Battery has improved with {lastKnownAfterBatteryValue - startingAfterBatteryValue} points, Last known BatteryValue {lastKnownAfterBatteryValue}, asking user if they want to contiue.");
                        OnContinueDepassivation?.Invoke(this, true);
                        performDepassivation = false;
                    }
                    else
                    {
                        Logger.Debug(DEBUG_TAG, $"Max depassivation attempts reached. Last known BatteryValue {lastKnownAfterBatteryValue}, depassivation can end.");
                        OnCustomBatteryStatus?.Invoke(this, BatteryStatus.Critical);
                        OnContinueDepassivation?.Invoke(this, false);
                        performDepassivation = false;
                    }
                }
                //Check after 5 depassivation attemts, if we get worse after 5 attmpts, dont kill the battery!
                else if (currentDepassivationCount > 5 && lastKnownAfterBatteryValue < (startingAfterBatteryValue - 7))
                {
                    // This applies only from attempt 6 on. With a start of 180, a reading of 172
                    // is below 173 and ends the loop, while 173 continues. The subtraction is done
                    // in int, so a small start gives a negative limit rather than a wrapped byte.
                    Logger.Debug(DEBUG_TAG, $"5 depassivation attempts reached. Starting BatteryValue was: {startingAfterBatteryValue} Last known BatteryValue {lastKnownAfterBatteryValue}, depassivation ending, dont want to kill the battery.");
                    OnCustomBatteryStatus?.Invoke(this, BatteryStatus.Critical);
                    performDepassivation = false;
                }

                Logger.Debug(DEBUG_TAG, $"Depassivation cycle is complete, Count: {currentDepassivationCount}, Last known battery value: {lastKnownAfterBatteryValue}, Should run another cycle: {performDepassivation}.");

                // This second 3-second pause makes each cycle last about 6 seconds plus the lock
                // operation and its event.
                await Task.Delay(intervallBetweenDepassivationAttempts);

                // A cancel is seen only here, after the cycle's command, reading and pauses have
                // finished.
                if (IsCancelled)
                {
                    performDepassivation = false;
                    Logger.Debug(DEBUG_TAG, $"Depassivation cancelled by user at attempt {currentDepassivationCount}");
                }

                //Revert between lock and unlock
                if (LockControl == TyraLockControlType.Lock)
                {
                    LockControl = TyraLockControlType.Unlock;
                }
                else
                {
                    LockControl = TyraLockControlType.Lock;
                }
            }            

            // The attempt count includes an attempt that timed out.
            analyticsManager.TrackEvent("Lock Battery depassivation completed", new Dictionary<string, string>() { { "Battery Start value", startingAfterBatteryValue.ToString() }, { "Battery End value", lastKnownAfterBatteryValue.ToString() }, { "Count", currentDepassivationCount.ToString() } });

            if (lastKnownAfterBatteryValue < criticalBatteryValue)
            {
                // Raising the communicator's event here also runs Communicator_OnLockControlled,
                // which sets the reset event. Other subscribers see Success true with
                // LockEngineControlSuccessfull false.
                Communicator.OnLockControlled?.Invoke(this, new LockControlledEventArgs { Success = true, LockEngineControlSuccessfull = false });
            }
            //Extra disastrous battery value handling, if selectedLock.SupportsBatteryLevelDisastrous is true
            else if (selectedLock.SupportsBatteryLevelDisastrous)
            {
                //1- Check battery before is below "BatteryLevelDisastrousBeforeLockOperation" or battery after is below "BatteryLevelDisastrousAfterLockOperation"
                if (lastKnownBeforeBatteryValue < selectedLock.BatteryLevelDisastrousBeforeLockOperation || lastKnownAfterBatteryValue < selectedLock.BatteryLevelDisastrousAfterLockOperation)
                {
                    // Reached only when the last reading is not below critical and the model
                    // supports the disastrous levels. Either reading under its own limit is enough
                    // to report Acute.
                    OnCustomBatteryStatus?.Invoke(this, BatteryStatus.Acute);                    
                    analyticsManager.TrackEvent("Detected ACUTE battery status in lock during Depassivation.", new Dictionary<string, string>() { { "Battery value before", lastKnownBeforeBatteryValue.ToString() }, { "Battery value after", lastKnownAfterBatteryValue.ToString() } });
                    Logger.Debug(DEBUG_TAG, $"Battery status is considered ACUTE since, Before value: {lastKnownBeforeBatteryValue} < {selectedLock.BatteryLevelDisastrousBeforeLockOperation} After value: {lastKnownAfterBatteryValue} < {selectedLock.BatteryLevelDisastrousAfterLockOperation}");
                }
            }

            //Write report BatteryStatusLockReport
            Logger.Debug(DEBUG_TAG, "Depassivation is ending, Creating BatteryStatusReport");
            // The report carries the last readings, the attempt count, and the temperature, which
            // is null when unsupported.
            CreateLockReport(new BatteryStatusLockReport
            {
                ValueBefore = lastKnownBeforeBatteryValue,
                ValueAfter = lastKnownAfterBatteryValue,
                BatteryDepassivationAttempts = currentDepassivationCount,
                TemperatureCelsius = lastKnownTemperature
            });
        }

        protected override Task ExecutePostAuthenticatedSession()
        {
            return Task.CompletedTask;
        }

        /// <summary>
        /// Signals the loop whatever e.Success is, so a failed lock operation still counts as a
        /// finished attempt.
        /// </summary>
        private void Communicator_OnLockControlled(object sender, LockControlledEventArgs e)
        {
            Logger.Debug(DEBUG_TAG, "Received lock controlled event with success == " + e.Success);
            LockControlledEventReceived.Set();
        }
    }
}
