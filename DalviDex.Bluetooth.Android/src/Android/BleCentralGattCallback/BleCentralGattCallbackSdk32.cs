/*
 * Handles notifications, reads and descriptor reads through the callback signatures used up to
 * Android 12, where the data comes from characteristic.GetValue(). A notification is matched
 * against the device's Services by service UUID and characteristic UUID, and every match gets the
 * bytes through OnDataAvailable. A read result is wrapped with its status and characteristic UUID
 * and raised through the base class's ReadCharacteristicFinished. Descriptor reads are only
 * logged.
 */
using System;
using System.Linq;
using Android.Runtime;
#pragma warning disable CS0618 // Type or member is obsolete, for supporting Android version <= 12

namespace DalviDex.Bluetooth.Android.BleCentralGattCallback
{
    internal sealed class BleCentralGattCallbackSdk32 : AbstractBleCentralGattCallback
    {
        /// <summary>
        /// Combines the device name and the class name, so log lines show both the device and which
        /// callback variant handled the event.
        /// </summary>
        private readonly string DEBUG_TAG; 

        public BleCentralGattCallbackSdk32(BluetoothDevice bluetoothDevice) : base(bluetoothDevice)
        {
            DEBUG_TAG = bluetoothDevice.Name + " - BleCentralGattCallbackSdk32";
        }

        [Obsolete("Obsolete in Android 13, in use for <= Android 12")]
        public override void OnCharacteristicChanged(global::Android.Bluetooth.BluetoothGatt gatt, global::Android.Bluetooth.BluetoothGattCharacteristic characteristic)
        {
            // Uses ?. so a null characteristic is still logged before the null check below rejects
            // it.
            SharedCore.Logging.Logger.Debug(DEBUG_TAG, "OnCharacteristicChanged " + characteristic?.Uuid, nameof(OnCharacteristicChanged));
            base.OnCharacteristicChanged(gatt, characteristic);

            if (characteristic == null)
            {
                SharedCore.Logging.Logger.Warn(DEBUG_TAG, $"Characteristic was null, aborting...", null, nameof(OnCharacteristicChanged));
                return;
            }

            if (characteristic.Service == null)
            {
                SharedCore.Logging.Logger.Warn(DEBUG_TAG, $"Service was null, aborting...", null, nameof(OnCharacteristicChanged));
                return;
            }
            // Android UUIDs are turned into Guid values so they can be compared with the Guid Uuid
            // of the device's service and characteristic objects.
            var serviceGuid = Guid.Parse(characteristic.Service.Uuid?.ToString());
            var characteristicGuid = Guid.Parse(characteristic.Uuid?.ToString());

            // Pairs each service with its characteristics, so a characteristic UUID counts only
            // when it sits under the notifying service. If two services hold the same
            // characteristic UUID, only the one under serviceGuid is picked.
            var characteristics = bluetoothDevice.Services
                .Where(service => service.Uuid.Equals(serviceGuid)).SelectMany(service => service.Characteristics, (service, charateristic) => (service, charateristic))
                .Where(c => c.charateristic.Uuid.Equals(characteristicGuid))
                .Select(c => c.charateristic as AbstractCharacteristic);

            // Every match receives the same bytes; if nothing matches, the notification is
            // silently dropped.
            foreach (var matchingCharacteristic in characteristics)
            {
                // A null value becomes an empty array, so OnDataAvailable always gets a non-null
                // array.
                matchingCharacteristic.OnDataAvailable(characteristic.GetValue() ?? new byte[] { });
            }
        }

        [Obsolete("Obsolete in Android 13, in use for <= Android 12")]
        public override void OnCharacteristicRead(global::Android.Bluetooth.BluetoothGatt gatt, global::Android.Bluetooth.BluetoothGattCharacteristic characteristic, [GeneratedEnum] global::Android.Bluetooth.GattStatus status)
        {
            SharedCore.Logging.Logger.Debug(DEBUG_TAG, $"OnCharacteristicRead Status: {status}, on Characteristic: {characteristic?.Uuid}", nameof(OnCharacteristicRead));
            base.OnCharacteristicRead(gatt, characteristic, status);
            // Unlike a notification, a read with a null characteristic returns without raising
            // ReadCharacteristicFinished, so its handlers get no event for that read.
            if (characteristic == null)
            {
                SharedCore.Logging.Logger.Debug(DEBUG_TAG, $"OnCharacteristicRead Characteristic is NULL", nameof(OnCharacteristicRead));
                return;
            }

            // The event carries the value, with null replaced by an empty array, the status and
            // the characteristic UUID, so handlers can tell which read finished.
            OnReadCharacteristicFinished(this, new(characteristic.GetValue() ?? new byte[] { }, status, Guid.Parse(characteristic.Uuid?.ToString())));
        }

        [Obsolete("Obsolete in Android 13, in use for <= Android 12")]
        public override void OnDescriptorRead(global::Android.Bluetooth.BluetoothGatt gatt, global::Android.Bluetooth.BluetoothGattDescriptor descriptor, [GeneratedEnum] global::Android.Bluetooth.GattStatus status)
        {
            SharedCore.Logging.Logger.Debug(DEBUG_TAG, $"OnDescriptorRead Status: {status}", nameof(OnDescriptorRead));
            // Descriptor reads raise no event; they are only logged and passed to the base
            // implementation.
            base.OnDescriptorRead(gatt, descriptor, status);
        }
    }
}
#pragma warning restore CS0618 // Type or member is obsolete
