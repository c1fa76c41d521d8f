/*
 * Wraps a native GATT service: takes its UUID as a Guid and builds one Characteristic per native
 * characteristic, each linked to the device and to this service as its parent; disposing with
 * disposing true also disposes the native service.
 */
using System;
namespace DalviDex.Bluetooth.Android
{
    internal class Service : AbstractService
    {
        internal Service(BluetoothDevice bluetoothDevice, global::Android.Bluetooth.BluetoothGattService bluetoothService)
        {
            this.NativeGattService = bluetoothService;
            // A null native UUID reaches the Guid constructor as null, which throws.
            this.Uuid = new Guid(bluetoothService.Uuid?.ToString());

            if (bluetoothService.Characteristics != null)
            {
                foreach (global::Android.Bluetooth.BluetoothGattCharacteristic foundGattCharacteristic in bluetoothService.Characteristics)
                {
                    this.characteristics.Add(new Characteristic(bluetoothDevice, foundGattCharacteristic, this));
                }
            }
        }

        internal global::Android.Bluetooth.BluetoothGattService NativeGattService { get; private set; }

        protected override void Dispose(bool disposing)
        {
            base.Dispose(disposing);

            if (disposing)
            {
                this.NativeGattService.Dispose();
            }
        }
    }
}
