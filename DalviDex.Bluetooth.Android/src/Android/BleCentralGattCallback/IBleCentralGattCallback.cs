/*
 * The contract the Android BLE central code uses for GATT results: one completion event each for
 * connect, disconnect, characteristic write, characteristic read, MTU request, descriptor write
 * and service discovery. It also gives access to the underlying native callback object.
 */
using System;
using Android.Bluetooth;

namespace DalviDex.Bluetooth.Android.BleCentralGattCallback
{ 
    internal interface IBleCentralGattCallback : IDisposable
    {

        public event EventHandler<GattCentralEventArgs> ConnectionFinnished;
        public event EventHandler<GattCentralEventArgs> DisonnectionFinnished;
        public event EventHandler<GattCentralCharacteristicEventArgs> WriteCharacteristicFinished;
        public event EventHandler<ReadGattCentralCharacteristicEventArgs> ReadCharacteristicFinished;
        public event EventHandler<RequestMtuFinishedEventArgs> RequestMtuFinished;
        public event EventHandler<GattCentralEventArgs> WriteDescriptorFinished;
        public event EventHandler<GattCentralEventArgs> ServiceDiscoveryFinished;
        /// <summary>
        /// Returns the object to register with Android's GATT APIs; in the abstract class this is
        /// the instance itself.
        /// </summary>
        public BluetoothGattCallback ToNativeGattCallback();
    }

}
