/*
 * Wraps another IFirmwareUpgradeCallback and forwards each upgrade event to it. The event goes
 * either directly on the calling thread or, when UiThreadCallbacks is set, queued onto the main
 * thread. Every method first returns silently if no inner callback is assigned, so the wrapper can
 * be used before a listener exists. Both the inner callback and the threading choice can be
 * changed after construction, and each call reads them anew.
 */
using SharedCore.Device;

using DalviDex.AssistedLiving.DigitalKey.Communication.Protocols.DFU.DfuTask;
using DalviDex.AssistedLiving.DigitalKey.Communication.Protocols.DFU.Exceptions;

using static DalviDex.AssistedLiving.DigitalKey.Communication.Protocols.DFU.DFU.Settings;

namespace DalviDex.AssistedLiving.DigitalKey.Communication.Protocols.DFU.DFU {
    public class FirmwareUpgradeCallback : IFirmwareUpgradeCallback {
        public FirmwareUpgradeCallback(IFirmwareUpgradeCallback mCallback, bool uiThreadCallbacks) {
            Callback = mCallback;
            UiThreadCallbacks = uiThreadCallbacks;
        }

        public bool UiThreadCallbacks {
            get;
            set;
        }

        public IFirmwareUpgradeCallback Callback {
            get;
            set;
        }

        public void OnUpgradeStarted(IFirmwareUpgradeController controller) {
            if (Callback == null) {
                return;
            }

            // The lambda reads Callback when it runs on the main thread, not when it is queued, so
            // replacing Callback in between sends that event to the new listener.
            if (UiThreadCallbacks) {
                // BeginInvokeOnMainThread queues the call and returns at once, so the upgrade code
                // carries on before the listener has run.
                SharedEssentials.GetMainThread.BeginInvokeOnMainThread(() => Callback.OnUpgradeStarted(controller));
            }
            else {
                Callback.OnUpgradeStarted(controller);
            }
        }

        public void OnStateChanged(State prevState, State newState) {
            if (Callback == null) {
                return;
            }

            if (UiThreadCallbacks) {
                SharedEssentials.GetMainThread.BeginInvokeOnMainThread(() => Callback.OnStateChanged(prevState, newState));
            }
            else {
                Callback.OnStateChanged(prevState, newState);
            }
        }

        public void OnUpgradeCompleted() {
            if (Callback == null) {
                return;
            }

            if (UiThreadCallbacks) {
                SharedEssentials.GetMainThread.BeginInvokeOnMainThread(() => Callback.OnUpgradeCompleted());
            }
            else {
                Callback.OnUpgradeCompleted();
            }
        }

        /// <summary>
        /// With UiThreadCallbacks set, the listener learns of the failure only after this method
        /// has returned; the state and error are captured for the later call.
        /// </summary>
        public void OnUpgradeFailed(State state, McuMgrException error) {
            if (Callback == null) {
                return;
            }

            if (UiThreadCallbacks) {
                SharedEssentials.GetMainThread.BeginInvokeOnMainThread(() => Callback.OnUpgradeFailed(state, error));
            }
            else {
                Callback.OnUpgradeFailed(state, error);
            }
        }

        public void OnUpgradeCanceled(State state) {
            if (Callback == null) {
                return;
            }

            if (UiThreadCallbacks) {
                SharedEssentials.GetMainThread.BeginInvokeOnMainThread(() => Callback.OnUpgradeCanceled(state));
            }
            else {
                Callback.OnUpgradeCanceled(state);
            }
        }

        /// <summary>
        /// The parameters are captured by the closure and are not changed here, so a delayed
        /// delivery still shows the progress values from the moment of the call.
        /// </summary>
        public void OnUploadProgressChanged(int bytesSent, int imageSize, long timestamp) {
            if (Callback == null) {
                return;
            }

            if (UiThreadCallbacks) {
                SharedEssentials.GetMainThread.BeginInvokeOnMainThread(
                    () => Callback.OnUploadProgressChanged(bytesSent, imageSize, timestamp));
            }
            else {
                Callback.OnUploadProgressChanged(bytesSent, imageSize, timestamp);
            }
        }
    }
}
