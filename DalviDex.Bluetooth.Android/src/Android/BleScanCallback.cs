/*
 * Receives BLE scan callbacks and passes each result that carries a device to the manager's
 * OnBleDiscoveredDevice; results without a device are dropped silently.
 */
namespace DalviDex.Bluetooth.Android
{
    using System.Collections.Generic;
    using global::Android.Bluetooth.LE;
    using Logging = SharedCore.Logging;

    internal class BleScanCallback : ScanCallback
    {
        private const string DEBUG_TAG = nameof(BleScanCallback);

        private readonly BluetoothManager manager;

        public BleScanCallback(BluetoothManager manager)
        {
            this.manager = manager;
        }

        public override void OnScanResult(ScanCallbackType callbackType, ScanResult result)
        {
            if (result?.Device != null)
            {
                Logging.Logger.Developer(DEBUG_TAG, $"Scan result Address: {result.Device.Address} Name:{result.Device.Name}");
                this.manager.OnBleDiscoveredDevice(result);
            }
        }

        /// <summary>
        /// Batched results are only logged and not forwarded, so discovery relies on individual
        /// OnScanResult calls.
        /// </summary>
        public override void OnBatchScanResults(IList<ScanResult> results)
        {
            Logging.Logger.Debug(DEBUG_TAG, "Batch scan result");
        }

        /// <summary>
        /// Failures are logged at debug level only; the manager is not told.
        /// </summary>
        public override void OnScanFailed(ScanFailure errorCode)
        {
            Logging.Logger.Debug(DEBUG_TAG, "Scan failed: " + errorCode);
        }
    }
}
