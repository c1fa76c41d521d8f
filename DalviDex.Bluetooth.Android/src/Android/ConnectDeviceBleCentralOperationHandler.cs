/*
 * Runs on the operation queue to open an LE GATT connection and blocks until the shared callback
 * reports a connect or a disconnect, or the caller sets CancelWait. It subscribes to the callback
 * events before ConnectGatt so that an early event is not lost, and unsubscribes once the wait
 * ends. Any outcome other than a connect event disconnects, closes and disposes the GATT, so the
 * result is null. A non-success GATT status is stored with SetException but still releases the
 * wait.
 */
using Android.Bluetooth;
using Java.Util;
using System.Threading;
using DalviDex.Bluetooth.Interfaces;

namespace DalviDex.Bluetooth.Android
{
    class ConnectDeviceBleCentralOperationHandler : AbstractDeviceBleCentralOperationHandler<BluetoothGatt>
    {
        private readonly string DEBUG_TAG;

        private readonly global::Android.Bluetooth.BluetoothDevice nativeBluetoothDevice;

        /// <summary>
        /// Its position in the WaitAny array matters: index 0 (this event) means connected, while 1
        /// (disconnect) and 2 (cancel) mean failure.
        /// </summary>
        private readonly AutoResetEvent ConnectionFinished = new AutoResetEvent(false);
        private readonly AutoResetEvent DisconnectionFinished = new AutoResetEvent(false);

        internal ConnectDeviceBleCentralOperationHandler(global::Android.Bluetooth.BluetoothDevice device, BluetoothDevice bluetoothDevice) : base(bluetoothDevice)
        {
            DEBUG_TAG = $"{BluetoothDevice.Name} - {nameof(ConnectDeviceBleCentralOperationHandler)}";
            this.nativeBluetoothDevice = device;
        }

        public override void HandleBluetoothOperation()
        {
            base.HandleBluetoothOperation();

            this.BluetoothDevice.BleCentralHandlerCallback.ConnectionFinnished += BleCentralHandlerCallback_ConnectionFinnished;
            this.BluetoothDevice.BleCentralHandlerCallback.DisonnectionFinnished += BleCentralHandlerCallback_DisonnectionFinnished;

            // autoConnect false asks for a direct connection attempt instead of waiting in the
            // background for the device to appear.
            BluetoothGatt bluetoothGatt = nativeBluetoothDevice.ConnectGatt(global::Android.App.Application.Context, false, this.GattCallback, BluetoothTransports.Le);
            SharedCore.Logging.Logger.Debug(DEBUG_TAG, $"Connection attempt started. Got Gatt: {bluetoothGatt != null}");
            if (bluetoothGatt == null)
            {
                // With no GATT there is nothing to wait for, so the disconnect signal is set and
                // WaitAny returns 1 at once.
                DisconnectionFinished.Set();
            }

            SharedCore.Logging.Logger.Debug(DEBUG_TAG, "Await connect (or disconnect)");
            WaitHandle[] waitHandles = new WaitHandle[] { ConnectionFinished, this.DisconnectionFinished, this.CancelWait };

            var connectionWaitResult = WaitHandle.WaitAny(waitHandles);

            this.BluetoothDevice.BleCentralHandlerCallback.ConnectionFinnished -= BleCentralHandlerCallback_ConnectionFinnished;
            this.BluetoothDevice.BleCentralHandlerCallback.DisonnectionFinnished -= BleCentralHandlerCallback_DisonnectionFinnished;

            // Any index other than 0 counts as failure, including a cancel from ConnectNative's
            // timeout.
            if (connectionWaitResult != 0)
            {
                if (bluetoothGatt != null)
                {
                    SharedCore.Logging.Logger.Debug(DEBUG_TAG, "Connection failed, closing gatt");

                    bluetoothGatt.Disconnect();
                    bluetoothGatt.Close();
                    Thread.Sleep(200);
                    bluetoothGatt.Dispose();
                    bluetoothGatt = null;
                }
            }
            else
            {
                SharedCore.Logging.Logger.Debug(DEBUG_TAG, "Success, connection established");
            }

            SetResult(bluetoothGatt);
        }

        private void BleCentralHandlerCallback_ConnectionFinnished(object sender, GattCentralEventArgs e)
        {
            // The wait is still released as a connection, so the GATT is kept as the result.
            // ConnectNative checks Exception first and throws anyway.
            if (e.Status != GattStatus.Success)
            {
                SetException(new BleException(e.Status.FromNative(), e.Status.ToString()));
            }
            ConnectionFinished.Set();
        }

        /// <summary>
        /// A disconnect with non-success status records the error; the wait returns 1, so the GATT
        /// is torn down.
        /// </summary>
        private void BleCentralHandlerCallback_DisonnectionFinnished(object sender, GattCentralEventArgs e)
        {
            if (e.Status != GattStatus.Success)
            {
                SetException(new BleException(e.Status.FromNative(), e.Status.ToString()));
            }
            DisconnectionFinished.Set();
        }
    }
}
