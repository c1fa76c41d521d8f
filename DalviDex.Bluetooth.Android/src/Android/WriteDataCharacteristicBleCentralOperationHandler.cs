/*
 * Writes a byte array to one characteristic in chunks that fit the connection's MTU and reports
 * success as a boolean result. After checking the connection and the characteristic's write
 * properties, it queues each chunk with the API 33 or older write call and blocks until the
 * matching write callback or the cancel handle fires before sending the next chunk. The callback
 * handler is subscribed only while the loop runs; a failed callback status becomes the operation's
 * exception and ends the loop. A cancel during a wait aborts the whole write with a false result.
 */
using System;
using System.Threading;
using Android.Bluetooth;
using Android.OS;
using Logging = SharedCore.Logging;
namespace DalviDex.Bluetooth.Android
{
    internal class WriteDataCharacteristicBleCentralOperationHandler : AbstractDeviceBleCentralOperationHandler<bool>
    {
        /// <summary>
        /// Limit on failed write attempts across the whole transfer, since retries is never reset
        /// between chunks.
        /// </summary>
        private const int CHARACTERISTIC_WRITE_RETRIES = 3;
        private readonly string DEBUG_TAG;

        private readonly byte[] data;
        private readonly CharacteristicWriteType characteristicWriteType;
        private readonly Characteristic characteristic;

        /// <summary>
        /// Auto-reset event signalled by the write callback for this characteristic; StartWrite
        /// waits on it after each queued chunk.
        /// </summary>
        private readonly AutoResetEvent WriteCharacteristicFinished = new AutoResetEvent(false);
        /// <summary>
        /// Set when a wait was cancelled; StartWrite has then already set the false result, so
        /// HandleBluetoothOperation returns without setting another.
        /// </summary>
        private bool writeAborted;
        /// <summary>
        /// Signalled once per acknowledged chunk.
        /// </summary>
        internal AutoResetEvent ResetTimeout = new AutoResetEvent(false);

        internal WriteDataCharacteristicBleCentralOperationHandler(byte[] data, CharacteristicWriteType characteristicWriteType, Characteristic characteristic, BluetoothDevice bluetoothDevice) : base(bluetoothDevice)
        {
            this.DEBUG_TAG = $"{this.BluetoothDevice.Name} - {characteristic.Uuid} - {nameof(WriteDataCharacteristicBleCentralOperationHandler)}";
            this.data = data;
            this.characteristicWriteType = characteristicWriteType;
            this.characteristic = characteristic;
        }

        public override void HandleBluetoothOperation()
        {
            base.HandleBluetoothOperation();

            if (!this.VerifyPreconditions())
            {
                return;
            }

            this.StartWrite();
            if (this.writeAborted)
            {
                return;
            }

            Logging.Logger.Debug(this.DEBUG_TAG, "Completed write sequenze to characteristic");
            // Reached after all data was acknowledged or after the loop stopped on an exception;
            // an empty array writes nothing and gives true.
            if (this.Exception == null)
            {
                this.SetResult(true);
                return;
            }

            this.SetResult(false);
        }

        /// <summary>
        /// Each failed check sets the false result itself; only the missing-GATT case leaves no
        /// exception.
        /// </summary>
        private bool VerifyPreconditions()
        {
            if (this.BluetoothDevice.BluetoothGatt == null)
            {
                Logging.Logger.Warn(this.DEBUG_TAG, "No Gatt availale, unable to write data");
                this.SetResult(false);
                return false;
            }

            if (this.characteristicWriteType == CharacteristicWriteType.WithResponse && !this.characteristic.Properties.HasFlag(CharacteristicProperties.Write))
            {
                this.SetException(new BluetoothException("Characteristic does not support write with response"));
                this.SetResult(false);
                return false;
            }

            if (this.characteristicWriteType == CharacteristicWriteType.WithoutResponse && !this.characteristic.Properties.HasFlag(CharacteristicProperties.WriteWithoutResponse))
            {
                this.SetException(new BluetoothException("Characteristic does not support write without response"));
                this.SetResult(false);
                return false;
            }

            if (this.BluetoothDevice.ConnectionState != ConnectionState.Connected)
            {
                this.SetException(new BluetoothException("Not Connected"));
                this.SetResult(false);
                return false;
            }

            return true;
        }

        private void StartWrite()
        {
            this.BluetoothDevice.BleCentralHandlerCallback.WriteCharacteristicFinished += this.BleCentralHandlerCallback_WriteCharacteristicFinished;
            // preChunkLenth is the offset of the next chunk and advances once a write is queued;
            // writedLength counts bytes whose callback arrived and drives the loop condition.
            int preChunkLenth = 0;
            int writedLength = 0;
            int retries = 0;

            Logging.Logger.Debug(this.DEBUG_TAG, "Starting write sequenze to characteristic");

            while (writedLength < this.data.Length && this.Exception == null)
            {
                // The ATT write header takes 3 bytes of the MTU, so each chunk carries at most Mtu
                // - 3 bytes. With a 50-byte array and an MTU of 23, chunks of 20, 20 and 10 bytes
                // are sent.
                int chunkLength = this.data.Length - preChunkLenth;
                if (chunkLength > this.BluetoothDevice.Mtu - 3)
                {
                    chunkLength = this.BluetoothDevice.Mtu - 3;
                }

                byte[] chunk = new byte[chunkLength];

                Array.Copy(this.data, preChunkLenth, chunk, 0, chunkLength);
                // Reset before queuing so a signal from an earlier chunk cannot satisfy this
                // chunk's wait.
                _ = this.WriteCharacteristicFinished.Reset();

                bool okay = false;
                if (global::Android.OS.Build.VERSION.SdkInt >= global::Android.OS.BuildVersionCodes.Tiramisu)
                {
                    okay = this.TryWriteDataSdk33(chunk);
                }
                else
                {
                    okay = this.TryWriteDataSdk32(chunk);
                }


                if (okay)
                {
                    preChunkLenth += chunkLength;
                }
                else if (!this.CancelWait.WaitOne(0) && retries < CHARACTERISTIC_WRITE_RETRIES)
                {
                    retries++;
                    _ = Logging.Logger.Debug(this.DEBUG_TAG, $"Failed to write to characteristic. Start retry: {retries}");
                    continue;
                }
                else
                {
                    this.SetException(new BluetoothException("Failed to write to characteristic"));
                    break;
                }

                // This point is reached only after a write was queued. The wait
                // then returns only through a callback or CancelWait.
                WaitHandle[] waitHandles = new WaitHandle[] { this.WriteCharacteristicFinished, this.CancelWait };

                int handleId = WaitHandle.WaitAny(waitHandles);

                // Index 0 is the write event; any other index means CancelWait fired, so the
                // handler unsubscribes and finishes with false at once.
                if (handleId != 0)
                {
                    Logging.Logger.Warn(this.DEBUG_TAG, "Write characteristic finished (timeout)!");
                    this.BluetoothDevice.BleCentralHandlerCallback.WriteCharacteristicFinished -= this.BleCentralHandlerCallback_WriteCharacteristicFinished;
                    this.writeAborted = true;
                    this.SetResult(false);
                    return;
                }
                else
                {
                    writedLength += chunkLength;
                    _ = Logging.Logger.Debug(this.DEBUG_TAG, $"Write characteristic finished (signalled) BytesWritten: {writedLength}/{this.data.Length}");
                    _ = this.ResetTimeout.Set();
                }
            }

            this.BluetoothDevice.BleCentralHandlerCallback.WriteCharacteristicFinished -= this.BleCentralHandlerCallback_WriteCharacteristicFinished;
        }
        private bool TryWriteDataSdk33(byte[] chunk)
        {
            if (this.BluetoothDevice.BluetoothGatt != null)
            {
                // On API 33 the data is passed directly and the call returns a status code, where
                // 0 means the write was queued.
                int result = this.BluetoothDevice.BluetoothGatt.WriteCharacteristic(this.characteristic.BluetoothGattCharacteristic, chunk, (int)this.characteristicWriteType.ToNative());

                if (result != 0)
                {
                    _ = Logging.Logger.Warn(this.DEBUG_TAG, $"Write characteristic data failed with error code {result}");
                }

                return result == 0;
            }
            else
            {
                _ = Logging.Logger.Warn(this.DEBUG_TAG, "BluetoothDevice BluetoothGatt was null, unable to write");
                return false;
            }
        }

        [Obsolete("Obsolete in Android 13, in use for <= Android 12")]
        private bool TryWriteDataSdk32(byte[] chunk)
        {
            // On older platforms the chunk is stored on the characteristic object first; a failed
            // SetValue is only logged and the write is still attempted.
            if (!this.characteristic.BluetoothGattCharacteristic.SetValue(chunk))
            {
                _ = Logging.Logger.Warn(this.DEBUG_TAG, "Set characteristic value failed");
            }

            if (this.BluetoothDevice.BluetoothGatt != null)
            {
                if (this.BluetoothDevice.BluetoothGatt.WriteCharacteristic(this.characteristic.BluetoothGattCharacteristic))
                {
                    return true;
                }
                else
                {
                    _ = Logging.Logger.Warn(this.DEBUG_TAG, "Write characteristic data failed");
                }
            }
            else
            {
                _ = Logging.Logger.Warn(this.DEBUG_TAG, "BluetoothDevice BluetoothGatt was null, unable to write");
            }

            return false;
        }

        private void BleCentralHandlerCallback_WriteCharacteristicFinished(object sender, GattCentralCharacteristicEventArgs e)
        {
            // The device's write event fires for every characteristic, so completions for other
            // UUIDs are ignored here.
            if (e.CharacteristicGuid.Equals(this.characteristic.Uuid))
            {
                // A failed status records an exception but still sets the event; the loop then
                // stops on its Exception check.
                if (e.Status != GattStatus.Success)
                {
                    this.SetException(new BleException(e.Status.FromNative(), e.Status.ToString()));
                }

                _ = this.WriteCharacteristicFinished.Set();
            }
        }
    }
}
