/*
 * Wraps an Android GATT characteristic for the shared characteristic API, running reads, writes
 * and notification changes as operation handlers on the device. Each public operation builds a
 * handler, passes it to ProcessBluetoothOperation and treats a false return as a timeout. It then
 * blocks a pool thread on the handler's wait handles for up to five seconds. On a timeout or a
 * handler exception it sets CancelWait before throwing. The extension class maps native property
 * flags to the shared enum and shared write types to native ones.
 */
using System;
using System.Threading.Tasks;
using Android.Bluetooth;
using SharedCore.Helpers;
using SharedCore.Logging;

namespace DalviDex.Bluetooth.Android
{
    internal class Characteristic : AbstractCharacteristic
    {
        internal BluetoothGattCharacteristic BluetoothGattCharacteristic { get; set; }

        private readonly string DEBUG_TAG;

        private readonly BluetoothDevice bluetoothDevice;

        internal Characteristic(BluetoothDevice bluetoothDevice, BluetoothGattCharacteristic bluetoothGattCharacteristic, Service service)
        {
            this.bluetoothDevice = bluetoothDevice;

            BluetoothGattCharacteristic = bluetoothGattCharacteristic;
            // The Java UUID string is in the standard 8-4-4-4-12 form, which the Guid constructor
            // parses directly.
            this.Uuid = new Guid(this.BluetoothGattCharacteristic.Uuid.ToString());
            DEBUG_TAG = $"{bluetoothDevice.Name} - {Uuid} - {nameof(Characteristic)}";

            // We dont get a description on android so make it the UUID
            this.Description = this.Uuid.ToString();

            this.Properties = BluetoothGattCharacteristic.Properties.FromNative();
        }

        public override async Task SetNotificationEnabled(bool enabledNotify, bool enableIndicate)
        {
            // Attempt to wait until *we* have completed our Async operation.
            var operationHandler = new WriteCharacteristicNotificationBleCentralOperationHandler(enabledNotify, enableIndicate, this, bluetoothDevice);
            // A false result is reported as a TimeoutException at once, without waiting on the
            // handler's events.
            var operationResult = await bluetoothDevice.ProcessBluetoothOperation(operationHandler);

            if (!operationResult) {
                throw new TimeoutException();
            }

            // Basically you can pause thread with this blocking method.
            var timedout = await Task.Run<bool>(() =>
            {
                // WaitOne returns false when five seconds pass with no signal, so its negation is
                // the timeout flag. Running it inside Task.Run keeps the blocking wait off the
                // caller's thread.
                return !operationHandler.OperationCompleted.WaitOne(TimeSpan.FromSeconds(5));
            });

            Logger.Debug(DEBUG_TAG, $"Finished attempting to set Enable Notification {enabledNotify}, Enable Indicate {enableIndicate}. Timedout: {timedout}");

            // if another exception happened just throw it
            if (timedout || operationHandler.Exception != null) {
                // CancelWait is set on every failure path before throwing, here and in Read and
                // Write.
                operationHandler.CancelWait.Set();
                // A handler exception takes precedence; the generic timeout is thrown only when
                // the handler recorded none.
                throw operationHandler.Exception ?? new TimeoutException("Timeout while setting Notification Enabled");
            }

            // The handler can complete without error but with a false Result, which is reported as
            // a BluetoothException rather than as a timeout.
            if (!operationHandler.Result) {
                operationHandler.CancelWait.Set();
                throw new BluetoothException("Failed to set notification enabled");
            }
        }

        public override async Task<byte[]> Read()
        {

            // Attempt to wait until *we* have completed our Async operation.
            var operationHandler = new ReadCharacteristicOperationHandler(this, bluetoothDevice);
            var operationResult = await bluetoothDevice.ProcessBluetoothOperation(operationHandler);

            if (!operationResult) {
                throw new TimeoutException();
            }

            // With a single handle, WaitAny returns 0 when it is signalled, or WaitTimeout after
            // five seconds.
            var waitHandles = new[] {
                operationHandler.OperationCompleted,
            };

            // wait for it to complete
            // Basically you can pause thread with this blocking method.
            var waitReason = await Task.Run<int>(() =>
            {
                return System.Threading.WaitHandle.WaitAny(waitHandles, TimeSpan.FromSeconds(5));
            });

            // if the waitReason was that is timedout stop waiting
            var timedout = System.Threading.WaitHandle.WaitTimeout == waitReason;

            Logger.Debug(DEBUG_TAG, $"Finished attempting to read characteristic. Timedout: {timedout}");

            // if another exception happened just throw it
            if (timedout || operationHandler.Exception != null) {
                operationHandler.CancelWait.Set();
                throw operationHandler.Exception ?? new TimeoutException("Timeout waiting to read characteristic");
            }

            // A null Result leaves the cached Value untouched, so a read that completes without
            // data returns the previous value, which is null on a first read.
            if (operationHandler.Result != null) {
                Value = operationHandler.Result;
            }

            return Value;
        }

        public override async Task Write(byte[] data, CharacteristicWriteType characteristicWriteType = CharacteristicWriteType.WithResponse)
        {
            // Attempt to wait until *we* have completed our Async operation.
            var operationHandler = new WriteDataCharacteristicBleCentralOperationHandler(data, characteristicWriteType, this, bluetoothDevice);
            var operationResult = await bluetoothDevice.ProcessBluetoothOperation(operationHandler);

            if (!operationResult) {
                throw new TimeoutException();
            }

            // The argument array is built by the lambda only when the message is actually logged,
            // and the payload is shown masked.
            Logger.Debug(DEBUG_TAG, "Writing data: {0}, Length: {1}", () => new object[] {
                data.ByteArrayToString().MaskWithStars(),
                data.Length,
            });

            // Index 0 means the write completed. Index 1, ResetTimeout, matches no case in the
            // switch below, so the loop simply waits again.
            var waitHandles = new[] {
                operationHandler.OperationCompleted,
                operationHandler.ResetTimeout
            };

            // since we can hae multiple reasons for returning lets make it a loop that retries waiting under certain circumstances
            var hasCompleted = false;
            while (!hasCompleted) {

                // Basically you can pause thread with this blocking method.
                var waitReason = await Task.Run<int>(() =>
                {
                    return System.Threading.WaitHandle.WaitAny(waitHandles, TimeSpan.FromSeconds(5));
                });

                // if another exception happened just throw it
                if (operationHandler.Exception != null) {
                    operationHandler.CancelWait.Set();
                    throw operationHandler.Exception;
                }

                // ResetTimeout returns 1 and falls through, which restarts a full five-second
                // wait. For example, a handler that signals ResetTimeout every 3 s never times out
                // until OperationCompleted fires.
                switch (waitReason) {
                    // this is case of function returning so we are done
                    case 0:
                        hasCompleted = true;
                        break;

                    // if we ever timedout for some reason, we throw a timeout exception
                    case System.Threading.WaitHandle.WaitTimeout:
                        Logger.Debug(DEBUG_TAG, "Write data to characteristic did timeout (5 sec)");

                        operationHandler.CancelWait.Set();
                        throw new TimeoutException("Timeout while writing data");
                }
            }
        }

        protected override void Dispose(bool disposing)
        {
            base.Dispose(disposing);

            // The native characteristic is disposed after the base disposal, so it remains usable
            // while base.Dispose runs.
            this.BluetoothGattCharacteristic.Dispose();
        }
    }

    internal static class CharacteristicExtension
    {
        /// <summary>
        /// Each of the six native flags checked here maps to its shared counterpart, and other
        /// native flags are dropped. For example, Read|Notify maps to Read|Notify, while a native
        /// value with only SignedWrite maps to None.
        /// </summary>
        internal static CharacteristicProperties FromNative(this GattProperty nativeProperty)
        {
            var properties = CharacteristicProperties.None;

            if (nativeProperty.HasFlag(GattProperty.Broadcast)) {
                properties |= CharacteristicProperties.Broadcast;
            }

            if (nativeProperty.HasFlag(GattProperty.Indicate)) {
                properties |= CharacteristicProperties.Indicate;
            }

            if (nativeProperty.HasFlag(GattProperty.Read)) {
                properties |= CharacteristicProperties.Read;
            }

            if (nativeProperty.HasFlag(GattProperty.Notify)) {
                properties |= CharacteristicProperties.Notify;
            }

            if (nativeProperty.HasFlag(GattProperty.Write)) {
                properties |= CharacteristicProperties.Write;
            }

            if (nativeProperty.HasFlag(GattProperty.WriteNoResponse)) {
                properties |= CharacteristicProperties.WriteWithoutResponse;
            }

            return properties;
        }

        /// <summary>
        /// Any write type other than the two handled here throws InvalidOperationException.
        /// </summary>
        internal static GattWriteType ToNative(this CharacteristicWriteType writeType)
        {
            if (writeType == CharacteristicWriteType.WithResponse) {
                return GattWriteType.Default;
            } else if (writeType == CharacteristicWriteType.WithoutResponse) {
                return GattWriteType.NoResponse;
            } else {
                throw new InvalidOperationException("Unsupported CharacteristicWriteType");
            }
        }
    }
}
