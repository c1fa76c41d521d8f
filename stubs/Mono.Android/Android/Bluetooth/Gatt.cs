// Stand-in for Android (Mono.Android): GATT client and server, services, characteristics and descriptors.
using System;
using System.Collections.Generic;
using System.Linq;
using Android.OS;
using Android.Runtime;
using Java.Util;

namespace Android.Bluetooth
{
    public class BluetoothGattService : Java.Lang.Object, IParcelable
    {
        private readonly List<BluetoothGattCharacteristic> characteristics = new List<BluetoothGattCharacteristic>();

        public BluetoothGattService(UUID uuid, GattServiceType serviceType)
        {
            this.Uuid = uuid;
            this.Type = serviceType;
        }

        public UUID Uuid { get; }

        public GattServiceType Type { get; }

        /// <summary>
        /// This returns a fresh list, so adding to or removing from it leaves the service
        /// unchanged. Android returns the service's own list.
        /// </summary>
        public IList<BluetoothGattCharacteristic> Characteristics => this.characteristics.ToList();

        public bool AddCharacteristic(BluetoothGattCharacteristic characteristic)
        {
            characteristic.Service = this;
            this.characteristics.Add(characteristic);
            return true;
        }

        public BluetoothGattCharacteristic GetCharacteristic(UUID uuid)
        {
            return this.characteristics.FirstOrDefault(c => Equals(c.Uuid, uuid));
        }

        /// <summary>A copy with copies of the characteristics and descriptors, as a client sees the service after discovery.</summary>
        internal BluetoothGattService CopyForClient()
        {
            BluetoothGattService copy = new BluetoothGattService(this.Uuid, this.Type);
            foreach (BluetoothGattCharacteristic characteristic in this.characteristics)
            {
                BluetoothGattCharacteristic c = new BluetoothGattCharacteristic(characteristic.Uuid, characteristic.Properties, characteristic.Permissions);
                c.SetValue(characteristic.GetValue());
                foreach (BluetoothGattDescriptor descriptor in characteristic.Descriptors)
                {
                    BluetoothGattDescriptor d = new BluetoothGattDescriptor(descriptor.Uuid, descriptor.Permissions);
                    d.SetValue(descriptor.GetValue());
                    c.AddDescriptor(d);
                }
                copy.AddCharacteristic(c);
            }
            return copy;
        }
    }

    public class BluetoothGattCharacteristic : Java.Lang.Object, IParcelable
    {
        private readonly List<BluetoothGattDescriptor> descriptors = new List<BluetoothGattDescriptor>();
        private byte[] value;

        public BluetoothGattCharacteristic(UUID uuid, GattProperty properties, GattPermission permissions)
        {
            this.Uuid = uuid;
            this.Properties = properties;
            this.Permissions = permissions;
            this.WriteType = properties.HasFlag(GattProperty.WriteNoResponse) ? GattWriteType.NoResponse : GattWriteType.Default;
        }

        public UUID Uuid { get; }

        public GattProperty Properties { get; }

        public GattPermission Permissions { get; }

        public GattWriteType WriteType { get; set; }

        public BluetoothGattService Service { get; internal set; }

        /// <summary>
        /// This returns a fresh list, as Characteristics does, so changes to it never reach the
        /// characteristic. Android returns its own list.
        /// </summary>
        public IList<BluetoothGattDescriptor> Descriptors => this.descriptors.ToList();

        public bool AddDescriptor(BluetoothGattDescriptor descriptor)
        {
            descriptor.Characteristic = this;
            this.descriptors.Add(descriptor);
            return true;
        }

        public BluetoothGattDescriptor GetDescriptor(UUID uuid)
        {
            return this.descriptors.FirstOrDefault(d => Equals(d.Uuid, uuid));
        }

        [Obsolete("deprecated")]
        public byte[] GetValue()
        {
            // The value is copied on both read and write here. Android stores and returns the
            // caller's array itself. Changing an array after passing it to SetValue, or after
            // getting it from GetValue, leaves the stored value unchanged here.
            return this.value == null ? null : (byte[])this.value.Clone();
        }

        [Obsolete("deprecated")]
        public bool SetValue(byte[] value)
        {
            this.value = value == null ? null : (byte[])value.Clone();
            return true;
        }
    }

    public class BluetoothGattDescriptor : Java.Lang.Object, IParcelable
    {
        private byte[] value;

        public BluetoothGattDescriptor(UUID uuid, GattDescriptorPermission permissions)
        {
            this.Uuid = uuid;
            this.Permissions = permissions;
        }

        public static IList<byte> EnableNotificationValue => new byte[] { 0x01, 0x00 };

        public static IList<byte> EnableIndicationValue => new byte[] { 0x02, 0x00 };

        public static IList<byte> DisableNotificationValue => new byte[] { 0x00, 0x00 };

        public UUID Uuid { get; }

        public GattDescriptorPermission Permissions { get; }

        public BluetoothGattCharacteristic Characteristic { get; internal set; }

        [Obsolete("deprecated")]
        public byte[] GetValue()
        {
            // The value is copied both ways, as on the characteristic. Android shares the array
            // instead.
            return this.value == null ? null : (byte[])this.value.Clone();
        }

        [Obsolete("deprecated")]
        public bool SetValue(byte[] value)
        {
            this.value = value == null ? null : (byte[])value.Clone();
            return true;
        }
    }

    /// <summary>
    /// Callbacks of a GATT client, called on the binder thread. As on Android 13, the methods that
    /// carry the value call the older ones by default.
    /// </summary>
    public abstract class BluetoothGattCallback : Java.Lang.Object
    {
        public virtual void OnConnectionStateChange(BluetoothGatt gatt, [GeneratedEnum] GattStatus status, [GeneratedEnum] ProfileState newState)
        {
        }

        public virtual void OnServicesDiscovered(BluetoothGatt gatt, [GeneratedEnum] GattStatus status)
        {
        }

        [Obsolete("deprecated")]
        public virtual void OnCharacteristicRead(BluetoothGatt gatt, BluetoothGattCharacteristic characteristic, [GeneratedEnum] GattStatus status)
        {
        }

        public virtual void OnCharacteristicRead(BluetoothGatt gatt, BluetoothGattCharacteristic characteristic, byte[] value, [GeneratedEnum] GattStatus status)
        {
            this.OnCharacteristicRead(gatt, characteristic, status);
        }

        public virtual void OnCharacteristicWrite(BluetoothGatt gatt, BluetoothGattCharacteristic characteristic, [GeneratedEnum] GattStatus status)
        {
        }

        [Obsolete("deprecated")]
        public virtual void OnCharacteristicChanged(BluetoothGatt gatt, BluetoothGattCharacteristic characteristic)
        {
        }

        public virtual void OnCharacteristicChanged(BluetoothGatt gatt, BluetoothGattCharacteristic characteristic, byte[] value)
        {
            this.OnCharacteristicChanged(gatt, characteristic);
        }

        [Obsolete("deprecated")]
        public virtual void OnDescriptorRead(BluetoothGatt gatt, BluetoothGattDescriptor descriptor, [GeneratedEnum] GattStatus status)
        {
        }

        public virtual void OnDescriptorRead(BluetoothGatt gatt, BluetoothGattDescriptor descriptor, [GeneratedEnum] GattStatus status, byte[] value)
        {
            this.OnDescriptorRead(gatt, descriptor, status);
        }

        public virtual void OnDescriptorWrite(BluetoothGatt gatt, BluetoothGattDescriptor descriptor, [GeneratedEnum] GattStatus status)
        {
        }

        public virtual void OnMtuChanged(BluetoothGatt gatt, int mtu, [GeneratedEnum] GattStatus status)
        {
        }

        public virtual void OnPhyRead(BluetoothGatt gatt, [GeneratedEnum] Android.Bluetooth.LE.ScanSettingsPhy txPhy, [GeneratedEnum] Android.Bluetooth.LE.ScanSettingsPhy rxPhy, [GeneratedEnum] GattStatus status)
        {
        }

        public virtual void OnPhyUpdate(BluetoothGatt gatt, [GeneratedEnum] Android.Bluetooth.LE.ScanSettingsPhy txPhy, [GeneratedEnum] Android.Bluetooth.LE.ScanSettingsPhy rxPhy, [GeneratedEnum] GattStatus status)
        {
        }

        public virtual void OnReadRemoteRssi(BluetoothGatt gatt, int rssi, [GeneratedEnum] GattStatus status)
        {
        }

        public virtual void OnReliableWriteCompleted(BluetoothGatt gatt, [GeneratedEnum] GattStatus status)
        {
        }

        public virtual void OnServiceChanged(BluetoothGatt gatt)
        {
        }
    }

    /// <summary>
    /// A GATT client connection. Every request is answered through the callback on the binder
    /// thread, by the registered <see cref="SimulatedBluetoothDevice"/> it is connected to.
    /// </summary>
    public sealed class BluetoothGatt : Java.Lang.Object
    {
        /// <summary>BluetoothStatusCodes.SUCCESS and ERROR_DEVICE_NOT_CONNECTED of the newer write calls.</summary>
        private const int StatusSuccess = 0;
        private const int StatusDeviceNotConnected = 4;

        private readonly object gate = new object();
        private readonly HashSet<UUID> notifying = new HashSet<UUID>();
        private readonly Handler binder = new Handler(Looper.BinderLooper);
        private BluetoothGattCallback callback;
        private SimulatedBluetoothDevice remote;
        private List<BluetoothGattService> services = new List<BluetoothGattService>();
        private int connectAttempt;

        internal BluetoothGatt(BluetoothDevice device, BluetoothGattCallback callback)
        {
            this.Device = device;
            this.callback = callback;
        }

        public BluetoothDevice Device { get; }

        public IList<BluetoothGattService> Services
        {
            get
            {
                lock (this.gate)
                    return this.services.ToList();
            }
        }

        internal bool IsConnected
        {
            get
            {
                lock (this.gate)
                    return this.remote != null;
            }
        }

        internal void StartConnect()
        {
            int attempt;
            lock (this.gate)
                attempt = ++this.connectAttempt;
            SimulatedBluetoothDevice device = BluetoothAdapter.FindRegistered(this.Device.Address);
            if (device != null && device.AcceptsGattConnections)
            {
                this.binder.Post(() =>
                {
                    lock (this.gate)
                    {
                        if (attempt != this.connectAttempt || this.callback == null)
                            return;
                        this.remote = device;
                    }
                    device.ClientConnected(this);
                    this.Callback(c => c.OnConnectionStateChange(this, GattStatus.Success, ProfileState.Connected));
                });
            }
            else
            {
                this.binder.PostDelayed(() =>
                {
                    lock (this.gate)
                    {
                        if (attempt != this.connectAttempt)
                            return;
                    }
                    this.Callback(c => c.OnConnectionStateChange(this, (GattStatus)133, ProfileState.Disconnected));
                }, 30000);
            }
        }

        public void Disconnect()
        {
            SimulatedBluetoothDevice device;
            lock (this.gate)
            {
                this.connectAttempt++;
                device = this.remote;
                this.remote = null;
                this.notifying.Clear();
            }
            device?.ClientDisconnected(this);
            this.binder.Post(() => this.Callback(c => c.OnConnectionStateChange(this, GattStatus.Success, ProfileState.Disconnected)));
        }

        /// <summary>Closes the client: no callback comes after this.</summary>
        public void Close()
        {
            SimulatedBluetoothDevice device;
            lock (this.gate)
            {
                this.connectAttempt++;
                device = this.remote;
                this.remote = null;
                this.callback = null;
            }
            device?.ClientDisconnected(this);
        }

        /// <summary>The remote device dropped the link.</summary>
        internal void RemoteDisconnected(GattStatus status)
        {
            lock (this.gate)
            {
                if (this.remote == null)
                    return;
                this.remote = null;
                this.notifying.Clear();
            }
            this.binder.Post(() => this.Callback(c => c.OnConnectionStateChange(this, status, ProfileState.Disconnected)));
        }

        public bool DiscoverServices()
        {
            SimulatedBluetoothDevice device = this.Remote();
            if (device == null)
                return false;
            this.binder.Post(() =>
            {
                List<BluetoothGattService> found = device.GattServices.Select(s => s.CopyForClient()).ToList();
                lock (this.gate)
                    this.services = found;
                this.Callback(c => c.OnServicesDiscovered(this, GattStatus.Success));
            });
            return true;
        }

        public bool RequestMtu(int mtu)
        {
            SimulatedBluetoothDevice device = this.Remote();
            if (device == null)
                return false;
            int agreed = Math.Max(23, Math.Min(mtu, device.MaxMtu));
            this.binder.Post(() => this.Callback(c => c.OnMtuChanged(this, agreed, GattStatus.Success)));
            return true;
        }

        /// <summary>
        /// There is no busy check. Android returns false while an earlier request is still
        /// outstanding, but here any number of reads and writes are queued and each gets its own
        /// callback.
        /// </summary>
        public bool ReadCharacteristic(BluetoothGattCharacteristic characteristic)
        {
            SimulatedBluetoothDevice device = this.Remote();
            if (device == null || characteristic == null)
                return false;
            this.binder.Post(() =>
            {
                GattStatus status = device.Read(characteristic.Service?.Uuid, characteristic.Uuid, out byte[] value);
                if (status == GattStatus.Success)
                    characteristic.SetValue(value);
                this.Callback(c => c.OnCharacteristicRead(this, characteristic, value ?? new byte[0], status));
            });
            return true;
        }

        [Obsolete("deprecated")]
        public bool WriteCharacteristic(BluetoothGattCharacteristic characteristic)
        {
            return characteristic != null && this.WriteCharacteristic(characteristic, characteristic.GetValue() ?? new byte[0], (int)characteristic.WriteType) == StatusSuccess;
        }

        /// <summary>
        /// writeType is ignored, so every write takes the same path and gets OnCharacteristicWrite.
        /// </summary>
        public int WriteCharacteristic(BluetoothGattCharacteristic characteristic, byte[] value, int writeType)
        {
            SimulatedBluetoothDevice device = this.Remote();
            if (device == null || characteristic == null)
                return StatusDeviceNotConnected;
            byte[] written = (byte[])value.Clone();
            this.binder.Post(() =>
            {
                GattStatus status = device.Write(this, characteristic.Service?.Uuid, characteristic.Uuid, written);
                this.Callback(c => c.OnCharacteristicWrite(this, characteristic, status));
            });
            return StatusSuccess;
        }

        /// <summary>
        /// Notifications are keyed by characteristic UUID alone, so characteristics with the same
        /// UUID in two services are switched together. Android registers each characteristic's own
        /// handle.
        /// </summary>
        public bool SetCharacteristicNotification(BluetoothGattCharacteristic characteristic, bool enable)
        {
            if (characteristic == null)
                return false;
            lock (this.gate)
            {
                if (enable)
                    this.notifying.Add(characteristic.Uuid);
                else
                    this.notifying.Remove(characteristic.Uuid);
            }
            return true;
        }

        [Obsolete("deprecated")]
        public bool WriteDescriptor(BluetoothGattDescriptor descriptor)
        {
            return descriptor != null && this.WriteDescriptor(descriptor, descriptor.GetValue() ?? new byte[0]) == StatusSuccess;
        }

        /// <summary>
        /// The value only lands in the client's copy of the descriptor. The remote device never
        /// sees it, and Success always comes back. Writing the enable value to the client
        /// configuration descriptor therefore does not turn notifications on; only
        /// SetCharacteristicNotification decides what Notify delivers.
        /// </summary>
        public int WriteDescriptor(BluetoothGattDescriptor descriptor, byte[] value)
        {
            SimulatedBluetoothDevice device = this.Remote();
            if (device == null || descriptor == null)
                return StatusDeviceNotConnected;
            byte[] written = (byte[])value.Clone();
            this.binder.Post(() =>
            {
                descriptor.SetValue(written);
                this.Callback(c => c.OnDescriptorWrite(this, descriptor, GattStatus.Success));
            });
            return StatusSuccess;
        }

        /// <summary>The remote device notifies a characteristic: delivered when notifications are on for it.</summary>
        internal void Notify(UUID serviceUuid, UUID characteristicUuid, byte[] value)
        {
            BluetoothGattCharacteristic characteristic;
            lock (this.gate)
            {
                if (!this.notifying.Contains(characteristicUuid))
                    return;
                characteristic = this.services.Where(s => serviceUuid == null || Equals(s.Uuid, serviceUuid))
                    .Select(s => s.GetCharacteristic(characteristicUuid)).FirstOrDefault(c => c != null);
            }
            if (characteristic == null)
                return;
            byte[] copy = (byte[])value.Clone();
            this.binder.Post(() =>
            {
                characteristic.SetValue(copy);
                this.Callback(c => c.OnCharacteristicChanged(this, characteristic, copy));
            });
        }

        private SimulatedBluetoothDevice Remote()
        {
            lock (this.gate)
                return this.remote;
        }

        private void Callback(Action<BluetoothGattCallback> call)
        {
            BluetoothGattCallback target;
            lock (this.gate)
                target = this.callback;
            if (target != null)
                call(target);
        }
    }

    /// <summary>
    /// Callbacks of the local GATT server, on the binder thread. The binding gives the status of a
    /// connection change the type ProfileState.
    /// </summary>
    public abstract class BluetoothGattServerCallback : Java.Lang.Object
    {
        public virtual void OnConnectionStateChange(BluetoothDevice device, [GeneratedEnum] ProfileState status, [GeneratedEnum] ProfileState newState)
        {
        }

        public virtual void OnServiceAdded([GeneratedEnum] GattStatus status, BluetoothGattService service)
        {
        }

        public virtual void OnCharacteristicReadRequest(BluetoothDevice device, int requestId, int offset, BluetoothGattCharacteristic characteristic)
        {
        }

        public virtual void OnCharacteristicWriteRequest(BluetoothDevice device, int requestId, BluetoothGattCharacteristic characteristic, bool preparedWrite, bool responseNeeded, int offset, byte[] value)
        {
        }

        public virtual void OnDescriptorReadRequest(BluetoothDevice device, int requestId, int offset, BluetoothGattDescriptor descriptor)
        {
        }

        public virtual void OnDescriptorWriteRequest(BluetoothDevice device, int requestId, BluetoothGattDescriptor descriptor, bool preparedWrite, bool responseNeeded, int offset, byte[] value)
        {
        }

        public virtual void OnExecuteWrite(BluetoothDevice device, int requestId, bool execute)
        {
        }

        public virtual void OnNotificationSent(BluetoothDevice device, [GeneratedEnum] GattStatus status)
        {
        }

        public virtual void OnMtuChanged(BluetoothDevice device, int mtu)
        {
        }
    }

    /// <summary>
    /// The local GATT server. Only registered <see cref="SimulatedBluetoothDevice"/>s connect to it
    /// (<see cref="SimulatedBluetoothDevice.ConnectToGattServer"/>); notifications go to them.
    /// </summary>
    public sealed class BluetoothGattServer : Java.Lang.Object
    {
        private static readonly object OpenGate = new object();
        private static readonly List<BluetoothGattServer> open = new List<BluetoothGattServer>();

        private readonly object gate = new object();
        private readonly List<BluetoothGattService> services = new List<BluetoothGattService>();
        private readonly List<SimulatedBluetoothDevice> centrals = new List<SimulatedBluetoothDevice>();
        private readonly Handler binder = new Handler(Looper.BinderLooper);
        private BluetoothGattServerCallback callback;
        private int nextRequestId;

        private BluetoothGattServer(BluetoothGattServerCallback callback)
        {
            this.callback = callback;
        }

        internal static BluetoothGattServer Open(BluetoothGattServerCallback callback)
        {
            BluetoothGattServer server = new BluetoothGattServer(callback);
            lock (OpenGate)
                open.Add(server);
            return server;
        }

        internal static IReadOnlyList<BluetoothGattServer> OpenServers
        {
            get
            {
                lock (OpenGate)
                    return open.ToList();
            }
        }

        public bool AddService(BluetoothGattService service)
        {
            lock (this.gate)
                this.services.Add(service);
            this.binder.Post(() => this.Callback(c => c.OnServiceAdded(GattStatus.Success, service)));
            return true;
        }

        public bool RemoveService(BluetoothGattService service)
        {
            lock (this.gate)
                return this.services.Remove(service);
        }

        public void Close()
        {
            lock (OpenGate)
                open.Remove(this);
            lock (this.gate)
            {
                this.callback = null;
                this.centrals.Clear();
            }
        }

        /// <summary>Answers a read or write request; the stand-in's centrals need no answer, so it only checks the device is connected.</summary>
        public bool SendResponse(BluetoothDevice device, int requestId, [GeneratedEnum] GattStatus status, int offset, byte[] value)
        {
            return this.FindCentral(device) != null;
        }

        public bool NotifyCharacteristicChanged(BluetoothDevice device, BluetoothGattCharacteristic characteristic, bool confirm)
        {
            SimulatedBluetoothDevice central = this.FindCentral(device);
            if (central == null || characteristic == null)
                return false;
            // confirm is ignored. Android sends an indication when it is true and a notification
            // otherwise, but here both arrive the same way, and OnNotificationSent always reports
            // Success.
            byte[] value = characteristic.GetValue() ?? new byte[0];
            this.binder.Post(() =>
            {
                central.OnGattServerNotification(characteristic.Service?.Uuid, characteristic.Uuid, value);
                this.Callback(c => c.OnNotificationSent(device, GattStatus.Success));
            });
            return true;
        }

        public void CancelConnection(BluetoothDevice device)
        {
            SimulatedBluetoothDevice central = this.FindCentral(device);
            if (central != null)
                this.CentralDisconnected(central);
        }

        internal void CentralConnected(SimulatedBluetoothDevice central)
        {
            lock (this.gate)
            {
                if (this.callback == null || this.centrals.Contains(central))
                    return;
                this.centrals.Add(central);
            }
            this.binder.Post(() => this.Callback(c => c.OnConnectionStateChange(new BluetoothDevice(central.Address), (ProfileState)GattStatus.Success, ProfileState.Connected)));
        }

        internal void CentralDisconnected(SimulatedBluetoothDevice central)
        {
            lock (this.gate)
            {
                if (!this.centrals.Remove(central))
                    return;
            }
            this.binder.Post(() => this.Callback(c => c.OnConnectionStateChange(new BluetoothDevice(central.Address), (ProfileState)GattStatus.Success, ProfileState.Disconnected)));
        }

        internal bool CentralWrites(SimulatedBluetoothDevice central, UUID serviceUuid, UUID characteristicUuid, UUID descriptorUuid, byte[] value)
        {
            BluetoothGattCharacteristic characteristic;
            int requestId;
            lock (this.gate)
            {
                if (!this.centrals.Contains(central))
                    return false;
                characteristic = this.services.Where(s => serviceUuid == null || Equals(s.Uuid, serviceUuid))
                    .Select(s => s.GetCharacteristic(characteristicUuid)).FirstOrDefault(c => c != null);
                requestId = ++this.nextRequestId;
            }
            if (characteristic == null)
                return false;
            BluetoothDevice device = new BluetoothDevice(central.Address);
            byte[] copy = (byte[])value.Clone();
            if (descriptorUuid == null)
            {
                // Every write request reaches the callback with preparedWrite false,
                // responseNeeded true and offset 0. This holds even where Android would report a
                // write without response with responseNeeded false.
                this.binder.Post(() => this.Callback(c => c.OnCharacteristicWriteRequest(device, requestId, characteristic, false, true, 0, copy)));
                return true;
            }
            BluetoothGattDescriptor descriptor = characteristic.GetDescriptor(descriptorUuid);
            if (descriptor == null)
                return false;
            this.binder.Post(() => this.Callback(c => c.OnDescriptorWriteRequest(device, requestId, descriptor, false, true, 0, copy)));
            return true;
        }

        private SimulatedBluetoothDevice FindCentral(BluetoothDevice device)
        {
            if (device == null)
                return null;
            lock (this.gate)
                return this.centrals.FirstOrDefault(c => c.Address == device.Address);
        }

        private void Callback(Action<BluetoothGattServerCallback> call)
        {
            BluetoothGattServerCallback target;
            lock (this.gate)
                target = this.callback;
            if (target != null)
                call(target);
        }
    }
}
