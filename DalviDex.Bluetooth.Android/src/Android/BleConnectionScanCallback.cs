/*
 * Watches BLE scan results for one target device, matched either by name or by address, and hands
 * each match to the create-device operation handler. Batch results and scan failures are only
 * logged.
 */
using System.Collections.Generic;
using Android.Bluetooth;
using Android.Bluetooth.LE;
using SharedCore.Logging;

namespace DalviDex.Bluetooth.Android
{
    internal class BleConnectionScanCallback : ScanCallback
    {
        const string DEBUG_TAG = "BleConnectionScanCallback";

        private readonly string deviceNameToFind;
        private readonly string deviceAddressToFind;

        private readonly CreateDeviceBleCentralOperationHandler operationHandler;

        public BleConnectionScanCallback (string deviceNameToFind, string deviceAddressToFind, CreateDeviceBleCentralOperationHandler operationHandler) : base ()
        {
            this.operationHandler = operationHandler;
            this.deviceNameToFind = deviceNameToFind;
            this.deviceAddressToFind = deviceAddressToFind;
        }

        /// <summary>
        /// Every matching result is passed on, so a device that keeps advertising is reported to
        /// OnDeviceFound once per result, not once per scan.
        /// </summary>
        public override void OnScanResult(ScanCallbackType callbackType, ScanResult result)
        {
            if (result != null && result.Device != null)
            {
                // A null deviceNameToFind matches by address only, so a device with no name is not
                // taken as a name match.
                if ((this.deviceNameToFind != null && result.Device.Name == this.deviceNameToFind) || result.Device.Address == deviceAddressToFind)
                {
                    SharedCore.Logging.Logger.Info(DEBUG_TAG, "Device found with Name: " + result.Device.Name + " Address: " + result.Device.Address + " RSSI: " + result.Rssi);

                    operationHandler.OnDeviceFound(result.Device);
                } else
                {
                    SharedCore.Logging.Logger.Debug(DEBUG_TAG, "Not correct Address: " + result.Device.Address + " Name:" + result.Device.Name);
                }
            }
        }

        /// <summary>
        /// Batch results are not checked against the target, so matches only ever arrive through
        /// OnScanResult.
        /// </summary>
        public override void OnBatchScanResults(IList<ScanResult> results)
        {
            SharedCore.Logging.Logger.Debug(DEBUG_TAG, "Batch scan result");
        }

        /// <summary>
        /// The operation handler is not notified here; a scan failure only produces a debug log
        /// line.
        /// </summary>
        public override void OnScanFailed(ScanFailure errorCode)
        {
            SharedCore.Logging.Logger.Debug(DEBUG_TAG, "Scan failed: " + errorCode);
        }
    }
}
