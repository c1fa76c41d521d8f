/*
 * Adapts Android's GATT client callbacks into .NET events for one device: each native callback is
 * logged, passed to the base implementation, and then turned into an event carrying the GATT
 * status and, where relevant, the MTU or characteristic UUID. Connection changes also update the
 * device's connection state, and a service change is forwarded to the device. Operation handlers
 * subscribe to these events around a request, so they can block until the matching callback
 * arrives. Subclasses raise ReadCharacteristicFinished through OnReadCharacteristicFinished.
 */
namespace DalviDex.Bluetooth.Android.BleCentralGattCallback
{
    using System;
    using global::Android.Bluetooth;
    using global::Android.Runtime;
    using BluetoothDevice = DalviDex.Bluetooth.Android.BluetoothDevice;
    using Logging = SharedCore.Logging;

    internal abstract class AbstractBleCentralGattCallback : BluetoothGattCallback, IBleCentralGattCallback
    {
        /// <summary>
        /// Log tag built once from the device name, so log lines from several connected devices can
        /// be told apart.
        /// </summary>
        private readonly string DEBUG_TAG;
        protected readonly BluetoothDevice bluetoothDevice;

        public event EventHandler<GattCentralEventArgs> ConnectionFinnished;
        public event EventHandler<GattCentralEventArgs> DisonnectionFinnished;
        public event EventHandler<GattCentralCharacteristicEventArgs> WriteCharacteristicFinished;
        public event EventHandler<ReadGattCentralCharacteristicEventArgs> ReadCharacteristicFinished;
        public event EventHandler<RequestMtuFinishedEventArgs> RequestMtuFinished;
        public event EventHandler<GattCentralEventArgs> WriteDescriptorFinished;
        public event EventHandler<GattCentralEventArgs> ServiceDiscoveryFinished;

        protected AbstractBleCentralGattCallback(BluetoothDevice bluetoothDevice)
        {
            this.bluetoothDevice = bluetoothDevice;
            this.DEBUG_TAG = $"{bluetoothDevice.Name} - {nameof(AbstractBleCentralGattCallback)}";
        }

        /// <summary>
        /// The instance is itself the native callback object, so this returns the instance for code
        /// that needs the Android type.
        /// </summary>
        public BluetoothGattCallback ToNativeGattCallback()
        {
            return this;
        }

        public override void OnConnectionStateChange(BluetoothGatt gatt, GattStatus status, ProfileState newState)
        {
            Logging.Logger.Info(this.DEBUG_TAG, $"OnConnectionStateChange status: {status}, newState: {newState}");

            base.OnConnectionStateChange(gatt, status, newState);
            // A null gatt stops processing before the connection state is touched or any event is
            // raised.
            if (gatt == null)
            {
                Logging.Logger.Warn(this.DEBUG_TAG, "OnConnectionStateChange without gatt! Aborting!");
                return;
            }

            // A failed status is only logged; processing continues, so the state update and event
            // below still run and listeners get the status in the event args.
            if (status != GattStatus.Success)
            {
                Logging.Logger.Error(this.DEBUG_TAG,
                    $"Gatt Error {status} detected during ConnectionStateChanged",
                        new BluetoothException($"Gatt Error {status} detected during ConnectionStateChanged"));
            }

            // Only Connected and Disconnected are acted on; intermediate states such as Connecting
            // are logged and otherwise ignored.
            if (newState == ProfileState.Connected)
            {
                this.bluetoothDevice.UpdateConnectionState(ConnectionState.Connected);
                this.ConnectionFinnished?.Invoke(this, new GattCentralEventArgs(status));
            }
            else if (newState == ProfileState.Disconnected)
            {
                this.bluetoothDevice.UpdateConnectionState(ConnectionState.Disconnected);
                this.DisonnectionFinnished?.Invoke(this, new GattCentralEventArgs(status));
            }
        }

        public override void OnServicesDiscovered(BluetoothGatt gatt, GattStatus status)
        {
            Logging.Logger.Debug(this.DEBUG_TAG, $"OnServicesDiscovered Status: {status}");

            base.OnServicesDiscovered(gatt, status);

            this.ServiceDiscoveryFinished?.Invoke(this, new GattCentralEventArgs(status));
        }

        public override void OnMtuChanged(BluetoothGatt gatt, int mtu, [GeneratedEnum] GattStatus status)
        {
            Logging.Logger.Debug(this.DEBUG_TAG, $"OnMtuChanged Status: {status}");

            base.OnMtuChanged(gatt, mtu, status);

            this.RequestMtuFinished?.Invoke(this, new RequestMtuFinishedEventArgs(status, mtu));
        }

        public override void OnCharacteristicWrite(BluetoothGatt gatt, BluetoothGattCharacteristic characteristic, [GeneratedEnum] GattStatus status)
        {
            Logging.Logger.Debug(this.DEBUG_TAG, $"OnCharacteristicWrite Status: {status}, on Characteristic: {characteristic?.Uuid}");

            base.OnCharacteristicWrite(gatt, characteristic, status);

            // Without a characteristic there is no UUID to report, so no
            // WriteCharacteristicFinished event is raised.
            if (characteristic == null)
            {
                Logging.Logger.Debug(this.DEBUG_TAG, $"OnCharacteristicWrite Characteristic is NULL");
                return;
            }

            // The Java UUID is converted through its string form into a Guid so handlers can
            // compare it with their own characteristic's Uuid.
            this.WriteCharacteristicFinished?.Invoke(this, new GattCentralCharacteristicEventArgs(status, Guid.Parse(characteristic.Uuid?.ToString())));
        }

        public override void OnDescriptorWrite(BluetoothGatt gatt, BluetoothGattDescriptor descriptor, [GeneratedEnum] GattStatus status)
        {
            Logging.Logger.Debug(this.DEBUG_TAG, $"OnDescriptorWrite Status: {status}");

            base.OnDescriptorWrite(gatt, descriptor, status);

            // The event carries only the status, not the descriptor, so every subscriber sees each
            // descriptor write completion on this connection.
            this.WriteDescriptorFinished?.Invoke(this, new GattCentralEventArgs(status));
        }

        /// <summary>
        /// PHY, RSSI and reliable-write callbacks are only logged; no event is raised for them.
        /// </summary>
        public override void OnPhyRead(BluetoothGatt gatt, [GeneratedEnum] global::Android.Bluetooth.LE.ScanSettingsPhy txPhy, [GeneratedEnum] global::Android.Bluetooth.LE.ScanSettingsPhy rxPhy, [GeneratedEnum] GattStatus status)
        {
            Logging.Logger.Debug(this.DEBUG_TAG, $"OnPhyRead Status: {status} ScanSettingsPhy TX: {txPhy} ScanSettingsPhy RX: {rxPhy}");
            base.OnPhyRead(gatt, txPhy, rxPhy, status);
        }

        public override void OnPhyUpdate(BluetoothGatt gatt, [GeneratedEnum] global::Android.Bluetooth.LE.ScanSettingsPhy txPhy, [GeneratedEnum] global::Android.Bluetooth.LE.ScanSettingsPhy rxPhy, [GeneratedEnum] GattStatus status)
        {
            Logging.Logger.Debug(this.DEBUG_TAG, $"OnPhyUpdate Status: {status} ScanSettingsPhy TX: {txPhy} ScanSettingsPhy RX: {rxPhy}");
            base.OnPhyUpdate(gatt, txPhy, rxPhy, status);
        }

        public override void OnReadRemoteRssi(BluetoothGatt gatt, int rssi, [GeneratedEnum] GattStatus status)
        {
            Logging.Logger.Debug(this.DEBUG_TAG, $"OnReadRemoteRssi Status: {status} RSSI: {rssi}");
            base.OnReadRemoteRssi(gatt, rssi, status);
        }

        public override void OnReliableWriteCompleted(BluetoothGatt gatt, [GeneratedEnum] GattStatus status)
        {
            Logging.Logger.Debug(this.DEBUG_TAG, $"OnReliableWriteCompleted Status: {status}");
            base.OnReliableWriteCompleted(gatt, status);
        }

        public override void OnServiceChanged(BluetoothGatt gatt)
        {
            Logging.Logger.Debug(this.DEBUG_TAG, "OnServiceChanged");
            this.bluetoothDevice.OnServiceChanged();
            base.OnServiceChanged(gatt);
        }

        /// <summary>
        /// C# events can only be raised inside their declaring class, so subclasses raise
        /// ReadCharacteristicFinished through this method.
        /// </summary>
        protected void OnReadCharacteristicFinished(object sender, ReadGattCentralCharacteristicEventArgs gattCentralCharacteristicEventArgs)
        {
            this.ReadCharacteristicFinished?.Invoke(sender, gattCentralCharacteristicEventArgs);
        }
    }
}
