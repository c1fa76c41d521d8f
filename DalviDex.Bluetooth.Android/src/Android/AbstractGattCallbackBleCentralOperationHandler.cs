/*
 * Base class for BLE central operation handlers that need the shared GATT callback. It keeps the
 * callback given at construction as a read-only property for subclasses.
 */
using Android.Bluetooth;
using DalviDex.Bluetooth.Android.BleCentralGattCallback;

namespace DalviDex.Bluetooth.Android
{
    internal abstract class AbstractGattCallbackBleCentralOperationHandler<T> : AbstractBluetoothOperationHandler<T>
    {
        protected AbstractGattCallbackBleCentralOperationHandler(AbstractBleCentralGattCallback bleCentralGattCallback) : base()
        {
            this.GattCallback = bleCentralGattCallback;
        }

        internal AbstractBleCentralGattCallback GattCallback { get; }
    }

}
