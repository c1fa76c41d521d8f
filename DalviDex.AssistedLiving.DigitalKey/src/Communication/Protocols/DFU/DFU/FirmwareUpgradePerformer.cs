/*
 * Runs a firmware upgrade as a chain of DFU tasks on TaskPerformer and reports its progress to an
 * IFirmwareUpgradeCallback. Start wraps the mode, the numbered images and the erase flag in a
 * PerformDfu task, which queues the next step. The base performer then calls the hooks here as
 * tasks start, report progress, fail or are cancelled, and as the upgrade completes. Each hook
 * turns into the matching callback call. Settings, built through its Builder, carry the transport
 * and tuning values that tasks read back from the performer. StateExtensions decides which states
 * count as an upgrade in progress.
 */
using System.Collections.Generic;

using SharedCore.Helpers;
using SharedCore.Logging;

using DalviDex.AssistedLiving.DigitalKey.Communication.Protocols.DFU.DFU.Task;
using DalviDex.AssistedLiving.DigitalKey.Communication.Protocols.DFU.DfuTask;
using DalviDex.AssistedLiving.DigitalKey.Communication.Protocols.DFU.Exceptions;
using DalviDex.AssistedLiving.DigitalKey.Communication.Protocols.DFU.Images;
using DalviDex.AssistedLiving.DigitalKey.Communication.Protocols.DFU.Response;
using DalviDex.AssistedLiving.DigitalKey.Communication.Protocols.DFU.Task;
using DalviDex.AssistedLiving.DigitalKey.Communication.Protocols.DFU.Transport;

namespace DalviDex.AssistedLiving.DigitalKey.Communication.Protocols.DFU.DFU {
    public class FirmwareUpgradePerformer : TaskPerformer<Settings, State> {
        private const string DEBUG_TAG = nameof(FirmwareUpgradePerformer);

        private readonly IFirmwareUpgradeCallback callback;

        public FirmwareUpgradePerformer(IFirmwareUpgradeCallback callback) {
            this.callback = callback;
        }

        /// <summary>
        /// The current state is the running task's state, or NONE when no task is current; the cast
        /// throws if the current task is not a FirmwareUpgradeTask.
        /// </summary>
        public State GetState() {
            var fTask = (FirmwareUpgradeTask) GetCurrentTask();
            return fTask == null ? State.NONE : fTask.GetState();
        }

        public void Start(Settings settings, Mode mode, List<KeyValuePair<int, McuMgrImage>> images,
            bool eraseSettings) {
            Logger.Developer(DEBUG_TAG, $"Starting DFU, mode: {mode}");
            Start(settings, new PerformDfu(mode, images, eraseSettings));
        }

        public override void OnTaskStarted(DfuTask<Settings, State> previousTask, DfuTask<Settings, State> newTask) {
            // The first task has no predecessor, so its start reports no state change. Later tasks
            // report one only when their state differs from the previous task's, so two tasks in a
            // row with the same state produce no event.
            if (previousTask == null) {
                return;
            }

            var previousState = previousTask.GetState();
            var newState = newTask.GetState();
            if (newState != previousState) {
                Logger.Developer(DEBUG_TAG, $"Moving from state {previousState} to state {newState}");
                callback.OnStateChanged(previousState, newState);
            }
        }

        public override void OnCompleted(DfuTask<Settings, State> task) {
            callback.OnUpgradeCompleted();
        }

        public override void OnTaskProgressChanged(DfuTask<Settings, State> task, int current, int total,
            long timestamp) {
            callback.OnUploadProgressChanged(current, total, timestamp);
        }

        public override void OnCancelled(DfuTask<Settings, State> task) {
            callback.OnUpgradeCanceled(task.GetState());
        }

        public override void OnTaskFailed(DfuTask<Settings, State> task, McuMgrException error) {
            callback.OnUpgradeFailed(task.GetState(), error);
        }
    }

    public class Settings {
        /// <summary>
        /// The constructor is private, so instances come only from Builder.Build, and the Builder
        /// setters have already clamped the values by then.
        /// </summary>
        private Settings(IMcuMgrTransport transport, int estimatedSwapTime, int windowCapacity, int memoryAlignment) {
            Transport = transport;
            EstimatedSwapTime = estimatedSwapTime;
            WindowCapacity = windowCapacity;
            MemoryAlignment = memoryAlignment;
        }

        public IMcuMgrTransport Transport { get; }

        public int EstimatedSwapTime { get; }

        public int WindowCapacity { get; }
        public int MemoryAlignment { get; }

        public class Builder {
            private readonly IMcuMgrTransport transport;
            private int estimatedSwapTime;
            /// <summary>
            /// Defaults when no setter is called: swap time 0, window capacity 1 and memory
            /// alignment 1.
            /// </summary>
            private int windowCapacity = 1;
            private int memoryAlignment = 1;

            public Builder(IMcuMgrTransport transport) {
                this.transport = transport;
            }

            public Builder SetEstimatedSwapTime(int time) {
                // Negative values are clamped, so -5 becomes 0.
                estimatedSwapTime = System.Math.Max(0, time);
                return this;
            }

            public Builder SetWindowCapacity(int windowCapacity) {
                // The floor is 0, below the default of 1, so SetWindowCapacity(0) stores 0 and a
                // negative value also becomes 0.
                this.windowCapacity = System.Math.Max(0, windowCapacity);
                return this;
            }

            public Builder SetMemoryAlignment(int alignment) {
                // The floor here is 1 rather than 0, so both 0 and -3 become 1.
                memoryAlignment = System.Math.Max(1, alignment);
                return this;
            }

            public Settings Build() {
                return new Settings(transport, estimatedSwapTime, windowCapacity, memoryAlignment);
            }
        }
    }

    public static class StateExtensions {
        /// <summary>
        /// NONE and any state not listed here count as not in progress.
        /// </summary>
        public static bool IsInProgress(this State state) {
            return state == State.VALIDATE ||
                    state == State.UPLOAD ||
                    state == State.TEST ||
                    state == State.RESET ||
                    state == State.CONFIRM;
        }
    }
}
