using System.Threading;

using Android.Bluetooth;

using SharedCore.Logging;

using DalviDex.Bluetooth.Interfaces;

namespace DalviDex.Bluetooth.Android
{
    /// <summary>
    ///     This handles the disconnection of a device using the Bluetooth LE Central manager.
    /// </summary>
    internal class DisconnectDeviceBleCentralOperationHandler : AbstractDeviceBleCentralOperationHandler<ConnectionState>
    {
        #region Members

        /// <summary>
        ///     The debug tag.
        /// </summary>
        private readonly string DEBUG_TAG;

        /// <summary>
        ///     This waits until disconnection has finished.
        /// </summary>
        private readonly AutoResetEvent disconnectionFinished = new AutoResetEvent(false);

        /// <summary>
        ///     The failed status of the disconnection callback, reported once the GATT client is released.
        /// </summary>
        private BleException disconnectionError;

        #endregion

        #region Constructors

        /// <summary>
        ///     Constructor for <see cref="DisconnectDeviceBleCentralOperationHandler" />.
        /// </summary>
        /// <param name="bluetoothDevice">The <see cref="BluetoothDevice" /> to work with.</param>
        internal DisconnectDeviceBleCentralOperationHandler(BluetoothDevice bluetoothDevice)
            : base(bluetoothDevice)
        {
            // The device name prefixes the tag to separate logs per device.
            DEBUG_TAG = BluetoothDevice.Name + " - DisconnectDeviceBleCentralOperationHandler";
        }

        #endregion

        #region Methods

        /// <inheritdoc />
        public override void HandleBluetoothOperation()
        {
            base.HandleBluetoothOperation();

            if (BluetoothDevice.BluetoothGatt != null)
            {
                // The handler subscribes before Disconnect so a quick callback cannot be missed.
                BluetoothDevice.BleCentralHandlerCallback.DisonnectionFinnished += BleCentralHandlerCallback_DisonnectionFinnished;

                Logger.Info(DEBUG_TAG, "Disconnecting from device", "HandleBluetoothOperation");

                // Reset clears any stale signal so the wait below only ends on this disconnect or
                // a cancel.
                disconnectionFinished.Reset();
#pragma warning disable CA2259 // Code threw an exception, check stacktrace
                BluetoothDevice.BluetoothGatt.Disconnect();
#pragma warning restore CA2259 // Code threw an exception, check stacktrace
                // The wait happens only in states where a disconnection callback is still
                // expected; otherwise it would block until cancelled.
                if (BluetoothDevice.ConnectionState == ConnectionState.Disconnecting || BluetoothDevice.ConnectionState == ConnectionState.Connected)
                {
                    Logger.Info(DEBUG_TAG, "Waiting for disconnection...", "HandleBluetoothOperation");

                    WaitHandle[] waitHandles = { disconnectionFinished, CancelWait };

                    // The wait ends on disconnection or on CancelWait, and has no timeout of its
                    // own.
                    WaitHandle.WaitAny(waitHandles);
                }
                else
                {
                    Logger.Info(DEBUG_TAG, "Already disconnected from device, No wait required", "HandleBluetoothOperation");
                }

                // Close releases the GATT client; the short sleep before Dispose gives the stack
                // time to finish releasing it.
                BluetoothDevice.BluetoothGatt.Close();
                Thread.Sleep(200);
                BluetoothDevice.BluetoothGatt.Dispose();

                foreach (IService service in BluetoothDevice.Services)
                {
                    service.Dispose();
                }

                BluetoothDevice.BleCentralHandlerCallback.DisonnectionFinnished -= BleCentralHandlerCallback_DisonnectionFinnished;

                Logger.Info(DEBUG_TAG, "Disconnection completed, setting result", "HandleBluetoothOperation");
            }
            else
            {
                Logger.Info(DEBUG_TAG, "No Gatt availale proberbly already disconnected, setting result", "HandleBluetoothOperation");
            }

            // SetException releases the caller, so a failed status is passed to it only after the
            // GATT client is released; Destroyed is reported in every path.
            if (disconnectionError != null)
            {
                SetException(disconnectionError);
            }

            SetResult(ConnectionState.Destroyed);
        }

        /// <summary>
        ///     Called when the disconnection is finsihed.
        /// </summary>
        /// <param name="sender">The source of the event.</param>
        /// <param name="e">The <see cref="GattCentralEventArgs" /> with the data.</param>
        private void BleCentralHandlerCallback_DisonnectionFinnished(object sender, GattCentralEventArgs e)
        {
            // A failed status is kept to be reported as an exception, and the wait is still
            // released so the operation does not hang.
            if (e.Status != GattStatus.Success)
            {
                disconnectionError = new BleException(e.Status.FromNative());
            }

            disconnectionFinished.Set();
        }

        #endregion
    }
}
