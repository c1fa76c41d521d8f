/*
 * Turns Android's GATT callbacks into .NET events for one device. Each override logs under the
 * device name, calls the base implementation, then raises one event carrying the GATT status, plus
 * the new profile state for connection changes. Subclasses add the read and notify overrides that
 * differ between Android versions. They raise ReadCharacteristicFinished through
 * OnReadCharacteristicFinished, because an event can only be invoked inside the class that
 * declares it. ToNativeGattCallback hands out this same object wherever the platform expects a
 * BluetoothGattCallback.
 */
using System;
using SharedCore.Logging;
using Android.Bluetooth;
using System.Runtime.CompilerServices;
using Android.Runtime;

namespace DalviDex.Bluetooth.Android.BleCentralGattCallback
{ 
    internal abstract class AbstractBleCentralGattCallback : BluetoothGattCallback, IBleCentralGattCallback
    {
        /// <summary>
        /// The device whose Name prefixes every log entry; subclasses also search its Services to
        /// route incoming notifications.
        /// </summary>
        protected readonly BluetoothDevice bluetoothDevice; 

        protected AbstractBleCentralGattCallback(BluetoothDevice bluetoothDevice)
        {
            this.bluetoothDevice = bluetoothDevice;
        }

        public event EventHandler<GattCentralEventArgs> ConnectionFinnished;
        public event EventHandler<GattCentralEventArgs> DisonnectionFinnished;
        public event EventHandler<GattCentralCharacteristicEventArgs> WriteCharacteristicFinished;
        public event EventHandler<GattCentralCharacteristicEventArgs> ReadCharacteristicFinished;
        public event EventHandler<RequestMtuFinishedEventArgs> RequestMtuFinished;
        public event EventHandler<GattCentralEventArgs> WriteDescriptorFinished;
        public event EventHandler<GattCentralEventArgs> ServiceDiscoveryFinished;

        /// <summary>
        /// The class is itself the platform callback, so it returns itself; callers holding only
        /// the interface get the native type without casting.
        /// </summary>
        public BluetoothGattCallback ToNativeGattCallback()
        {
            return this;
        }

        public override void OnMtuChanged(BluetoothGatt gatt, int mtu, [GeneratedEnum] GattStatus status)
        {
            // The negotiated MTU is only logged here; the raised event carries just the status,
            // not the new size.
            Logger.Debug(bluetoothDevice.Name, $"OnMtuChanged (mtu = {mtu}, status = {status})", nameof(OnMtuChanged));
            base.OnMtuChanged(gatt, mtu, status);
            RequestMtuFinished?.Invoke(this, new(status));
        }

        public override void OnConnectionStateChange(BluetoothGatt gatt, [GeneratedEnum] GattStatus status, [GeneratedEnum] ProfileState newState)
        {
            Logger.Debug(bluetoothDevice.Name, $"OnConnectionStateChange {gatt?.Device.Address} Status: {status}, State: {newState}", nameof(OnConnectionStateChange));
            base.OnConnectionStateChange(gatt, status, newState);
            // Only Connected and Disconnected raise events; any other state is logged and dropped.
            switch (newState)
            {
                case ProfileState.Connected:
                    // Both connection events carry the status along with the state, so a handler
                    // can tell a failed connect or disconnect apart from a clean one.
                    ConnectionFinnished?.Invoke(this, new(newState, status));
                    break;
                case ProfileState.Disconnected:
                    DisonnectionFinnished?.Invoke(this, new(newState, status));
                    break;
            }
        }



        public override void OnCharacteristicWrite(BluetoothGatt gatt, BluetoothGattCharacteristic characteristic, [GeneratedEnum] GattStatus status)
        {
            Logger.Debug(bluetoothDevice.Name, $"OnCharacteristicWrite Status: {status}", nameof(OnCharacteristicWrite));
            base.OnCharacteristicWrite(gatt, characteristic, status);
            WriteCharacteristicFinished?.Invoke(this, new(status));
        }

        public override void OnServicesDiscovered(BluetoothGatt gatt, [GeneratedEnum] GattStatus status)
        {
            Logger.Debug(bluetoothDevice.Name, $"OnServicesDiscovered Status: {status}", nameof(OnServicesDiscovered));
            base.OnServicesDiscovered(gatt, status);
            ServiceDiscoveryFinished?.Invoke(this, new(status));
        }


        public override void OnDescriptorWrite(BluetoothGatt gatt, BluetoothGattDescriptor descriptor, [GeneratedEnum] GattStatus status)
        {
            Logger.Debug(bluetoothDevice.Name, $"OnDescriptorWrite Status: {status}", nameof(OnDescriptorWrite));
            base.OnDescriptorWrite(gatt, descriptor, status);
            WriteDescriptorFinished?.Invoke(this, new(status));
        }

        /// <summary>
        /// Subclasses raise ReadCharacteristicFinished through this method. The sender argument is
        /// ignored and this instance is passed instead, so handlers always see the callback object
        /// as the sender.
        /// </summary>
        protected void OnReadCharacteristicFinished(object sender, ReadGattCentralCharacteristicEventArgs e)
        {
            ReadCharacteristicFinished?.Invoke(this, e);
        }
    }
}
