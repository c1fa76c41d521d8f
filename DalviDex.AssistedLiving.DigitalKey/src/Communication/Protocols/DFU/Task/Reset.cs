/*
 * Asks the device to reset, and completes only after the device drops its connection and the
 * estimated image swap time has passed. Start first registers a connection observer on the
 * settings' transport, then sends the reset command. The command callback records when a
 * successful response arrived, or reports failure. The observer's disconnect handler uses that
 * time to decide how much longer to wait before it reports completion to the task manager.
 */
using System;
using System.Threading.Tasks;
using SharedCore.Logging;
using DalviDex.AssistedLiving.DigitalKey.Communication.Protocols.DFU.Exceptions;
using DalviDex.AssistedLiving.DigitalKey.Communication.Protocols.DFU.Managers;
using DalviDex.AssistedLiving.DigitalKey.Communication.Protocols.DFU.Response;
using DalviDex.AssistedLiving.DigitalKey.Communication.Protocols.DFU.Transport;

namespace DalviDex.AssistedLiving.DigitalKey.Communication.Protocols.DFU.Task
{
    public class Reset : FirmwareUpgradeTask
    {
        private const string DEBUG_TAG = "Reset";
        private long mResetResponseTime;

        public Reset()
        {
        }

        /// <summary>
        /// Holds the UTC time a successful reset response was received; it stays at the default
        /// value until then, which the disconnect handler treats as zero elapsed time.
        /// </summary>
        public DateTime TimeSinceReset { get; set; }

        public override DFU.State GetState()
        {
            return DFU.State.RESET;
        }

        public override int GetPriority()
        {
            return PRIORITY_RESET;
        }

        public override void Start(ITaskManager<DFU.Settings, DFU.State> performer)
        {
            var settings = performer.GetSettings();
            var transport = settings.Transport;
            // Registered before the reset request goes out, so that a disconnect caused by the
            // reset is observed.
            transport.AddObserver(new ResetConnectionObserver(this, transport, performer, mResetResponseTime));

            var manager = new DefaultManager(transport);
            manager.Reset(new ResetCallback(this, performer, ref mResetResponseTime));
        }

        private sealed class ResetConnectionObserver : IMcuMgrTransport.IConnectionObserver
        {
            private readonly Reset reset;
            private readonly IMcuMgrTransport transport;
            private readonly ITaskManager<DFU.Settings, DFU.State> performer;
            private readonly long mResetResponseTime;
            private readonly DFU.Settings settings;

            public ResetConnectionObserver(
                Reset reset, 
                IMcuMgrTransport transport, 
                ITaskManager<DFU.Settings, DFU.State> performer, 
                long mResetResponseTime
            )
            {
                this.reset = reset;
                this.transport = transport;
                this.performer = performer;
                this.mResetResponseTime = mResetResponseTime;   
                this.settings = performer.GetSettings();
            }

            public void OnConnected()
            {
            }

            public void OnDisconnected()
            {
                Logger.Info(DEBUG_TAG, "Device disconnected");
                // Removes itself first, so a later disconnect does not run this handler again.
                transport.RemoveObserver(this);
                // Elapsed milliseconds between the reset response and this disconnect, or 0 when
                // no successful response was recorded, in which case the full estimated swap time
                // is waited.
                var resetTime = reset.TimeSinceReset == default(DateTime)
                    ? 0
                    : (int)(DateTime.UtcNow - reset.TimeSinceReset).TotalMilliseconds;
                // For example, an EstimatedSwapTime of 10000 ms and a disconnect 3000 ms after the
                // response leaves 7000 ms to wait; if the disconnect comes at or past the swap
                // time, the result is zero or negative and completion is reported at once.
                var timeRemaining = settings.EstimatedSwapTime - resetTime;

                if (timeRemaining > 0)
                {
                    Logger.Debug(DEBUG_TAG, $"Waiting remaining {timeRemaining} ms for the swap operation to complete");

                    System.Threading.Tasks.Task.Delay(timeRemaining)
                        .ContinueWith(t =>
                        {
                            performer.OnTaskCompleted(reset);
                            return System.Threading.Tasks.Task.CompletedTask;
                        });
                }
                else
                {
                    Logger.Debug(DEBUG_TAG, $"Waiting remaining {timeRemaining} ms for the swap operation to complete");
                    performer.OnTaskCompleted(reset);
                }
            }
        }

        private sealed class ResetCallback : IMcuMgrCallback<McuMgrResponse>
        {
            private readonly Reset reset;
            private readonly ITaskManager<DFU.Settings, DFU.State> performer;
            private readonly long mResetResponseTime;
            public ResetCallback(Reset reset, ITaskManager<DFU.Settings, DFU.State> performer, ref long mResetResponseTime)
            {
                this.reset = reset;
                this.performer = performer;
                this.mResetResponseTime = mResetResponseTime;   
            }

            public void OnError(McuMgrException error)
            {
                performer.OnTaskFailed(reset, error);
            }

            public void OnResponse(McuMgrResponse response)
            {
                if (!response.IsSuccess())
                {
                    performer.OnTaskFailed(reset, new McuMgrErrorException(response.GetReturnCode()));
                    return;
                }
                // A successful response does not complete the task; completion comes from the
                // connection observer once the device disconnects.
                reset.TimeSinceReset = DateTime.UtcNow;
                Logger.Developer(DEBUG_TAG, "Reset request success. Waiting for disconnect...");
            }
        }
    }
}
