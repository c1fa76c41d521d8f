/*
 * Turns notifications and indications for one characteristic on or off as a queued operation whose
 * boolean result reports success. It checks the characteristic's properties, enables local
 * delivery through SetCharacteristicNotification, then writes the client configuration descriptor
 * with the API 33 or older call and blocks until the descriptor-write callback or the cancel
 * handle fires. The handler listens to WriteDescriptorFinished only around that write, and a
 * failed status from the callback is recorded as the operation's exception.
 */
using System;
using System.Linq;
using System.Threading;
using Android.Bluetooth;
using Logging = SharedCore.Logging;

namespace DalviDex.Bluetooth.Android
{
    internal class WriteCharacteristicNotificationBleCentralOperationHandler : AbstractDeviceBleCentralOperationHandler<bool>
    {
        private readonly string DEBUG_TAG;

        private readonly Characteristic characteristic;
        private readonly bool enableNotify;
        private readonly bool enableIndicate;

        /// <summary>
        /// Auto-reset event signalled by the descriptor-write callback; TryWriteData waits on it.
        /// </summary>
        private readonly AutoResetEvent writeDescriptorFinished = new AutoResetEvent(false);

        internal WriteCharacteristicNotificationBleCentralOperationHandler(bool enableNotify, bool enableIndicate, Characteristic characteristic, BluetoothDevice bluetoothDevice) : base(bluetoothDevice)
        {
            this.DEBUG_TAG = $"{this.BluetoothDevice.Name} - {characteristic.Uuid} - {nameof(WriteCharacteristicNotificationBleCentralOperationHandler)}";

            this.characteristic = characteristic;
            this.enableNotify = enableNotify;
            this.enableIndicate = enableIndicate;
        }

        public override void HandleBluetoothOperation()
        {
            base.HandleBluetoothOperation();

            // Without a GATT connection the result is false but no exception is set.
            if (this.BluetoothDevice.BluetoothGatt == null)
            {
                Logging.Logger.Warn(this.DEBUG_TAG, "No Gatt availale, unable to enable Notify/Indicate");
                this.SetResult(false);
                return;
            }

            // Requesting a mode the characteristic does not advertise fails with an exception
            // before anything is written.
            if (this.enableNotify && !this.characteristic.Properties.HasFlag(CharacteristicProperties.Notify))
            {
                this.SetException(new BluetoothException("Characteristic does not support Notify"));
                this.SetResult(false);
                return;
            }

            if (this.enableIndicate && !this.characteristic.Properties.HasFlag(CharacteristicProperties.Indicate))
            {
                this.SetException(new BluetoothException("Characteristic does not support Indicate"));
                this.SetResult(false);
                return;
            }

            // Subscribed before the write so the completion callback of the write below reaches
            // this handler; removed again at the end of this method.
            this.BluetoothDevice.BleCentralHandlerCallback.WriteDescriptorFinished += this.BleCentralHandlerCallback_WriteDescriptorFinished;

            // ToArray copies the platform values, so the OR below changes only this local array.
            // Starting from the disable value, notify alone gives {0x01, 0x00}, indicate alone
            // gives {0x02, 0x00}, both give {0x03, 0x00}, and neither keeps the disable value.
            byte[] notificationByteValue = BluetoothGattDescriptor.DisableNotificationValue.ToArray();
            if (this.enableNotify)
            {
                notificationByteValue = BluetoothGattDescriptor.EnableNotificationValue.ToArray();
            }

            if (this.enableIndicate)
            {
                notificationByteValue[0] |= BluetoothGattDescriptor.EnableIndicationValue.ToArray()[0];
                notificationByteValue[1] |= BluetoothGattDescriptor.EnableIndicationValue.ToArray()[1];
            }

            // This switches delivery only on the Android side; the remote device is told through
            // the descriptor written below. Delivery is enabled whenever either mode is requested.
            _ = this.BluetoothDevice.BluetoothGatt.SetCharacteristicNotification(this.characteristic.BluetoothGattCharacteristic, this.enableNotify || this.enableIndicate);

            Thread.Sleep(100);

            // When the characteristic has no client configuration descriptor there is nothing to
            // write, and the operation reports success.
            BluetoothGattDescriptor descriptor = this.characteristic.BluetoothGattCharacteristic.GetDescriptor(Java.Util.UUID.FromString(BluetoothUuids.BLE_CLIENT_CONFIG_CHARACTERISTIC));
            if (descriptor == null)
            {
                Logging.Logger.Warn(this.DEBUG_TAG, "No client conf descriptor found -- strange!");
                this.SetResult(true);
            }
            else
            {
                this.SetResult(this.TryWriteData(descriptor, notificationByteValue));
            }

            this.BluetoothDevice.BleCentralHandlerCallback.WriteDescriptorFinished -= this.BleCentralHandlerCallback_WriteDescriptorFinished;
        }

        /// <summary>
        /// Picks the descriptor-write API by platform level (Tiramisu is API 33) and, once the
        /// write is queued, blocks until the callback or CancelWait fires; WaitAny returns 0 only
        /// for the callback event, so any other index yields false.
        /// </summary>
        private bool TryWriteData(BluetoothGattDescriptor descriptor, byte[] notificationByteValue)
        {
            bool okay;
            if (global::Android.OS.Build.VERSION.SdkInt >= global::Android.OS.BuildVersionCodes.Tiramisu)
            {
                okay = this.TryWriteDataSdk33(descriptor, notificationByteValue);
            }
            else
            {
                okay = this.TryWriteDataSdk32(descriptor, notificationByteValue);
            }

            if (!okay)
            {
                return false;
            }

            WaitHandle[] waitHandles = new WaitHandle[] { this.writeDescriptorFinished, this.CancelWait };
            int handleId = WaitHandle.WaitAny(waitHandles);
            if (handleId != 0)
            {
                Logging.Logger.Warn(this.DEBUG_TAG, "Wrote descriptor timedout");
                return false;
            }

            return true;
        }

        [Obsolete("Obsolete in Android 13, in use for <= Android 12")]
        private bool TryWriteDataSdk32(BluetoothGattDescriptor descriptor, byte[] notificationByteValue)
        {
            if (!descriptor.SetValue(notificationByteValue))
            {
                Logging.Logger.Warn(this.DEBUG_TAG, "Failed setting descriptor value");
                return false;
            }

            Logging.Logger.Debug(this.DEBUG_TAG, "NotificationValue set, writing...");
            // Reset before issuing the write so a signal left over from an earlier completion
            // cannot end the wait early.
            this.writeDescriptorFinished.Reset();

            if (this.BluetoothDevice.BluetoothGatt?.WriteDescriptor(descriptor) == false)
            {
                Logging.Logger.Warn(this.DEBUG_TAG, "Failed writing descriptor value");
                return false;
            }

            return true;
        }

        private bool TryWriteDataSdk33(BluetoothGattDescriptor descriptor, byte[] notificationByteValue)
        {
            Logging.Logger.Debug(this.DEBUG_TAG, "NotificationValue set, writing...");
            this.writeDescriptorFinished.Reset();

            if (this.BluetoothDevice.BluetoothGatt == null)
            {
                Logging.Logger.Warn(this.DEBUG_TAG, "BluetoothDevice BluetoothGatt was null, unable to write");
                return false;
            }

            // On API 33 the value is passed directly and the call returns a status code, where 0
            // means the write was queued.
            int result = this.BluetoothDevice.BluetoothGatt.WriteDescriptor(descriptor, notificationByteValue);
            if (result != 0)
            {
                _ = Logging.Logger.Warn(this.DEBUG_TAG, $"Failed writing descriptor value with error code {result}");
            }

            return result == 0;
        }

        private void BleCentralHandlerCallback_WriteDescriptorFinished(object sender, GattCentralEventArgs e)
        {
            // A failed status is recorded as the exception, but the event is still set so the
            // waiting thread wakes either way.
            if (e.Status != GattStatus.Success)
            {
                this.SetException(new BleException(e.Status.FromNative(), e.Status.ToString()));
            }

            _ = this.writeDescriptorFinished.Set();
        }
    }
}
