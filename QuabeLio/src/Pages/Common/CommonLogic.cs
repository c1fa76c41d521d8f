/*
 * Logs each firmware-upgrade event and reports upload progress to the navigation service. On
 * completion, cancellation or failure it signals WaitForCompletetion before showing an alert, so a
 * thread blocked on that event resumes without waiting for the user. TestResult and DevicesStruct
 * are plain data holders, the latter printed as comma-separated user, device name and address.
 */
using DalviDex.AssistedLiving.DigitalKey.Communication.Protocols.DFU.DFU;
using DalviDex.AssistedLiving.DigitalKey.Communication.Protocols.DFU.Exceptions;
using SharedUI.Navigation;

namespace QuabeLio.Pages.Common
{
    public class FirmwareUpgradecallback : IFirmwareUpgradeCallback
    {
        private readonly string DEBUG_TAG = "FirmwareUpgradecallback";
        private readonly INavigationService navigationService;

        /// <summary>
        /// Starts unsignaled and each terminal callback sets it; being auto-reset, one waiter is
        /// released and the event returns to unsignaled, so a later wait blocks until the next
        /// terminal callback.
        /// </summary>
        public System.Threading.AutoResetEvent WaitForCompletetion { get; } = new System.Threading.AutoResetEvent(false);

        public FirmwareUpgradecallback(bool uiThreadCallbacks, INavigationService navigationService)
        {
            UiThreadCallbacks = uiThreadCallbacks;
            this.navigationService = navigationService;
        }

        public bool UiThreadCallbacks { get; set; }
        public IFirmwareUpgradeCallback Callback { get; set; }


        public void OnStateChanged(State prevState, State newState)
        {
            SharedCore.Logging.Logger.Info(DEBUG_TAG, string.Format("onStateChanged prevState: {0} newState: {1}", prevState, newState));
        }

        public void OnUpgradeCanceled(State state)
        {
            SharedCore.Logging.Logger.Info(DEBUG_TAG, string.Format("onUpgradeCanceled state: {0}", state));
            // Signaling before the alert lets the waiting thread continue even while the alert is
            // still on screen.
            WaitForCompletetion.Set();
            navigationService.ShowAlert("Firmware upgrade canceled");
        }

        public void OnUpgradeCompleted()
        {
            SharedCore.Logging.Logger.Info(DEBUG_TAG, "onUpgradeCompleted!! GREAT SUCCESS");
            WaitForCompletetion.Set();
            navigationService.ShowAlert("Firmware upgrade COMPLETED! GREAT SUCCESS!");
        }

        public void OnUpgradeFailed(State state, McuMgrException error)
        {
            SharedCore.Logging.Logger.Info(DEBUG_TAG, string.Format("onUpgradeFailed state: {0} error: {1}", state, error));
            WaitForCompletetion.Set();
            // Reads error.Message, so a failure callback is expected to carry an exception
            // instance.
            navigationService.ShowAlert(string.Format("Firmware upgrade FAILED with Error: {0} in State: {1}", error.Message, state));
        }

        public void OnUpgradeStarted(IFirmwareUpgradeController controller)
        {
            SharedCore.Logging.Logger.Info(DEBUG_TAG, "onUpgradeStarted");
        }

        public void OnUploadProgressChanged(int bytesSent, int imageSize, long timestamp)
        {
            SharedCore.Logging.Logger.Info(DEBUG_TAG, string.Format("onUploadProgressChanged bytesSent: {0} / {1} timestamp: {2}", bytesSent, imageSize, timestamp));
            // Widening to long keeps bytesSent * 100 from overflowing int on large images, and a
            // zero or negative size yields 0 instead of dividing by zero; for example 512000 of
            // 2048000 bytes gives 51200000 / 2048000 = 25.
            var percent = imageSize > 0 ? (int)((long)bytesSent * 100 / imageSize) : 0;
            // Integer division by 1000 shows whole thousands, so 512000 / 2048000 bytes appears as
            // "Sent: 512 / 2048".
            navigationService.SetProgressMessage(string.Format("Sent: {0} / {1}", bytesSent / 1000, imageSize / 1000), true, percent);
        }
    }

    /// <summary>
    /// Counts are fixed at construction, while the four timing values are filled in afterwards
    /// through their setters.
    /// </summary>
    public class TestResult
    {
        public TestResult(int success, int failure, string name, int gatt133)
        {
            Success = success;
            Failure = failure;
            Name = name;
            Gatt133 = gatt133;
        }

        public int Success { get; }
        public int Failure { get; }
        public int Gatt133 { get; }

        public string Name { get; }

        public long TotalTime { get; set; }
        public long MeanTime { get; set; }
        public long LongestTime { get; set; }
        public long ShortestTime { get; set; }
    }

    public struct DevicesStruct
    {
        public string User { get; set; }
        public string DeviceName { get; set; }
        public string DeviceAddress { get; set; }
        public override string ToString()
        {
            return $"{User}, {DeviceName}, {DeviceAddress}";
        }
    }
}
