using System.Threading;

using Android.Bluetooth;

using SharedCore.Logging;

namespace DalviDex.Bluetooth.Android
{
    /// <summary>
    ///     Handles a reading a characteristic on a device.
    /// </summary>
    internal class ReadCharacteristicOperationHandler : AbstractDeviceBleCentralOperationHandler<byte[]>
    {
        #region Members

        /// <summary>
        ///     The debug tag.
        /// </summary>
        private readonly string DEBUG_TAG;

        /// <summary>
        ///     The <see cref="Characteristic" /> to work with.
        /// </summary>
        private readonly Characteristic characteristic;

        /// <summary>
        ///     This is a wait which will be signalled when reading the characteristic is finished.
        /// </summary>
        private readonly AutoResetEvent ReadCharacteristicFinished = new AutoResetEvent(false);

        #endregion

        #region Constructors

        /// <summary>
        ///     Constructor for <see cref="ReadCharacteristicOperationHandler" />.
        /// </summary>
        /// <param name="characteristic">The <see cref="Characteristic" /> to work with.</param>
        /// <param name="device">The <see cref="BluetoothDevice" />.</param>
        public ReadCharacteristicOperationHandler(
            Characteristic characteristic,
            BluetoothDevice device)
            : base(device)
        {
            // The tag includes the characteristic UUID so concurrent reads can be told apart in
            // logs.
            DEBUG_TAG = $"{BluetoothDevice.Name} - {characteristic.Uuid} - {nameof(ReadCharacteristicOperationHandler)}";

            this.characteristic = characteristic;
        }

        #endregion

        #region Methods

        /// <inheritdoc />
        public override void HandleBluetoothOperation()
        {
            base.HandleBluetoothOperation();
            try
            {
                // The handler subscribes before the read starts so the callback cannot arrive
                // unobserved.
                BluetoothDevice.BleCentralHandlerCallback.ReadCharacteristicFinished += BleCentralHandlerCallback_ReadCharacteristicFinished;

#pragma warning disable CA2259 // Code threw an exception, check stacktrace
                // With no GATT, the null-coalescing turns the condition true, so the read is
                // reported as failed instead of waiting for a callback.
                if (!BluetoothDevice.BluetoothGatt?.ReadCharacteristic(characteristic.BluetoothGattCharacteristic) ?? true)
                {
                    SetException(new BluetoothException("Failed to read characteristic"));
                    SetResult(null);
                    return;
                }
#pragma warning restore CA2259 // Code threw an exception, check stacktrace

                WaitHandle[] waitHandles = { ReadCharacteristicFinished, CancelWait };
                // Index 0 is the read signal; any other index means a cancel, which yields a null
                // result.
                if (WaitHandle.WaitAny(waitHandles) != 0)
                {
                    SetResult(null);
                    return;
                }

                Logger.Debug(DEBUG_TAG, "Read characteristic finished", "HandleBluetoothOperation");
            }
            finally
            {
                // The handler unsubscribes in every path, including the early returns.
                BluetoothDevice.BleCentralHandlerCallback.ReadCharacteristicFinished -= BleCentralHandlerCallback_ReadCharacteristicFinished;
            }
        }

        /// <summary>
        ///     Called when read characteristic is finished.
        /// </summary>
        /// <param name="sender">The sender of the event.</param>
        /// <param name="e">The <see cref="ReadGattCentralCharacteristicEventArgs" />.</param>
        private void BleCentralHandlerCallback_ReadCharacteristicFinished(object sender, ReadGattCentralCharacteristicEventArgs e)
        {
            // Callbacks for other characteristics share this event, so only a matching UUID is
            // handled.
            if (e.CharacteristicGuid.Equals(characteristic.Uuid))
            {
                if (e.Status != GattStatus.Success)
                {
                    SetException(new BleException(e.Status.FromNative()));
                }

                // The value is set even after a failed status, after SetException has been called.
                SetResult(e.CharacteristicValue);

                ReadCharacteristicFinished.Set();
            }
        }
        #endregion
    }
}
