/*
 * Event argument types for GATT central callbacks, layered so each adds data to the one before: a
 * status, then a characteristic UUID, then a read value. Also holds a cast from the native GATT
 * status to BleGattStatus.
 */
using System;
using Android.Bluetooth;

namespace DalviDex.Bluetooth.Android
{
    internal class GattCentralEventArgs : EventArgs
    {
        public GattCentralEventArgs(GattStatus status)
        {
            Status = status;
        }

        internal GattStatus Status { get; }
    }

    internal class GattCentralCharacteristicEventArgs : GattCentralEventArgs
    {
        public GattCentralCharacteristicEventArgs(GattStatus status, Guid characteristicGuid) : base(status)
        {
            CharacteristicGuid = characteristicGuid;
        }

        internal Guid CharacteristicGuid { get; }
    }

    internal class ReadGattCentralCharacteristicEventArgs : GattCentralCharacteristicEventArgs
    {
        public ReadGattCentralCharacteristicEventArgs(byte[] value, GattStatus status, Guid characteristicGuid) : base(status, characteristicGuid)
        {
            CharacteristicValue = value; 
        }

        internal byte[] CharacteristicValue { get; }
    }

    internal static class GattStatusExtension
    {
        /// <summary>
        /// A plain cast keeps the numeric value, so this relies on BleGattStatus using the same
        /// numbers as GattStatus; a value with no named member passes through unchanged.
        /// </summary>
        internal static BleGattStatus FromNative(this GattStatus status)
        {
            return (BleGattStatus)status;
        }
    }
}
