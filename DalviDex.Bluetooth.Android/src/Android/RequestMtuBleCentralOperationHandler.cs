/*
 * Asks the device's connected GATT for a new MTU and blocks until the shared callback reports the
 * outcome or CancelWait is set. The boolean result only tells whether the stack accepted the
 * request. A successful callback passes the new value to the device through OnMtuChanged, and an
 * error status is stored with SetException.
 */
using Android.Bluetooth;
using Android.OS;
using Android.Runtime;
using System.Threading;
using DalviDex.Bluetooth.Interfaces;

namespace DalviDex.Bluetooth.Android
{
    class RequestMtuBleCentralOperationHandler : AbstractDeviceBleCentralOperationHandler<bool>
    {
        private readonly string DEBUG_TAG;

        private readonly int requestMtu;
        private readonly AutoResetEvent requestMtuFinished = new AutoResetEvent(false);

        internal RequestMtuBleCentralOperationHandler(int requestMtu, global::DalviDex.Bluetooth.Android.BluetoothDevice bluetoothDevice) : base(bluetoothDevice)
        {
            DEBUG_TAG = $"{BluetoothDevice.Name} - {nameof(RequestMtuBleCentralOperationHandler)}";
            this.requestMtu = requestMtu;
        }


        public override void HandleBluetoothOperation()
        {
            base.HandleBluetoothOperation();

            // Without a connection the handler finishes at once with false and never subscribes to
            // the callback.
            if (BluetoothDevice.BluetoothGatt == null)
            {
                SharedCore.Logging.Logger.Warn(DEBUG_TAG, "No Gatt availale, unable to request mtu");
                SetResult(false);
                return;
            }

            // Subscribed before RequestMtu so that a quick response cannot fire before the handler
            // is listening.
            BluetoothDevice.BleCentralHandlerCallback.RequestMtuFinished += BleCentralHandlerCallback_RequestMtuFinished;

            SharedCore.Logging.Logger.Debug(DEBUG_TAG, $"Request MTU change to {this.requestMtu}");
            requestMtuFinished.Reset();

            WaitHandle[] waitHandles = new WaitHandle[] { requestMtuFinished, this.CancelWait };

            bool result = BluetoothDevice.BluetoothGatt.RequestMtu(this.requestMtu);
            // It waits only when the stack accepted the request; a refused request returns false
            // right away.
            if (result)
            {
                SharedCore.Logging.Logger.Debug(DEBUG_TAG, $"Await MTU change response");
                // There is no timeout here; the device side's 5 s wait and CancelWait are what end
                // it.
                WaitHandle.WaitAny(waitHandles);
            }

            BluetoothDevice.BleCentralHandlerCallback.RequestMtuFinished -= BleCentralHandlerCallback_RequestMtuFinished;

            SetResult(result);
        }

        private void BleCentralHandlerCallback_RequestMtuFinished(object sender, RequestMtuFinishedEventArgs e)
        {
            // The device's Mtu changes only when the status is success and a value is present.
            if (e.Status == GattStatus.Success)
            {
                if (e.Mtu.HasValue)
                {
                    BluetoothDevice.OnMtuChanged((int)e.Mtu);
                }
            }
            if (e.Status != GattStatus.Success)
            {
                SetException(new BleException(e.Status.FromNative(), e.Status.ToString()));
            }

            requestMtuFinished.Set();
        }
    }
}
