/*
 * Handles the same notification and read routing for the Android 13 callback signatures, where the
 * platform passes the value as its own byte array instead of through the characteristic.
 * Notifications go to every characteristic in the device's Services whose service UUID and
 * characteristic UUID both match. Read results are raised through the base class's
 * ReadCharacteristicFinished.
 */
using System;
using System.Linq;
using Android.Runtime;

namespace DalviDex.Bluetooth.Android.BleCentralGattCallback
{
    internal sealed class BleCentralGattCallbackSdk33 : AbstractBleCentralGattCallback
    {
        /// <summary>
        /// Holds the device name plus the class name, so log lines show which device and which
        /// callback variant they come from.
        /// </summary>
        private readonly string DEBUG_TAG;

        public BleCentralGattCallbackSdk33(BluetoothDevice bluetoothDevice) : base(bluetoothDevice)
        {
            DEBUG_TAG = bluetoothDevice.Name + " - BleCentralGattCallbackSdk33";
        }
        public override void OnCharacteristicChanged(global::Android.Bluetooth.BluetoothGatt gatt, global::Android.Bluetooth.BluetoothGattCharacteristic characteristic, byte[] value)
        {

            SharedCore.Logging.Logger.Debug(DEBUG_TAG, $"OnCharacteristicChanged {characteristic.Uuid}", nameof(OnCharacteristicChanged));

            base.OnCharacteristicChanged(gatt, characteristic, value);

            // A characteristic without a service cannot be matched by service UUID, so the
            // notification is logged as a warning and dropped.
            if (characteristic.Service == null)
            {
                SharedCore.Logging.Logger.Warn(DEBUG_TAG, $"Service was null, aborting...", null, nameof(OnCharacteristicChanged));
                return;
            }
            var serviceGuid = Guid.Parse(characteristic.Service.Uuid?.ToString());
            var characteristicGuid = Guid.Parse(characteristic.Uuid?.ToString());

            // Selects the characteristics under the notifying service that carry the notifying
            // characteristic's UUID; if there are none, nothing happens.
            var characteristics = bluetoothDevice.Services
                .Where(service => service.Uuid.Equals(serviceGuid)).SelectMany(service => service.Characteristics, (service, charateristic) => (service, charateristic))
                .Where(c => c.charateristic.Uuid.Equals(characteristicGuid))
                .Select(c => c.charateristic as AbstractCharacteristic);

            foreach (var matchingCharacteristic in characteristics)
            {
                // A null value is replaced with an empty array before every matching
                // characteristic receives it.
                matchingCharacteristic.OnDataAvailable(value ?? new byte[] { });
            }
        }
         
        public override void OnCharacteristicRead(global::Android.Bluetooth.BluetoothGatt gatt, global::Android.Bluetooth.BluetoothGattCharacteristic characteristic, byte[] value, [GeneratedEnum] global::Android.Bluetooth.GattStatus status)
        {
            SharedCore.Logging.Logger.Debug(DEBUG_TAG, $"OnCharacteristicRead Status: {status}, on Characteristic: {characteristic.Uuid}", nameof(OnCharacteristicRead));


            base.OnCharacteristicRead(gatt, characteristic, value, status);

            // The value is passed on as given, without the empty-array substitution used for
            // notifications, so a null value stays null in the event args.
            OnReadCharacteristicFinished(this, new(value, status, Guid.Parse(characteristic.Uuid?.ToString())));
        }

        public override void OnDescriptorRead(global::Android.Bluetooth.BluetoothGatt gatt, global::Android.Bluetooth.BluetoothGattDescriptor descriptor, [GeneratedEnum] global::Android.Bluetooth.GattStatus status, byte[] value)
        {
            SharedCore.Logging.Logger.Debug(DEBUG_TAG, $"OnDescriptorRead Status: {status}", nameof(OnDescriptorRead));
            // Descriptor reads raise no event; they are logged and handed to the base
            // implementation.
            base.OnDescriptorRead(gatt, descriptor, status, value);
        }
    }
}
