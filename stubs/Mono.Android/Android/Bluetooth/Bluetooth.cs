// Stand-in for Android (Mono.Android): Android.Bluetooth adapter, manager, devices and enums.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using Android.Content;
using Android.OS;
using Java.Util;

namespace Android.Bluetooth
{
    public enum GattStatus
    {
        Success = 0,
        ReadNotPermitted = 2,
        WriteNotPermitted = 3,
        InsufficientAuthentication = 5,
        RequestNotSupported = 6,
        InvalidOffset = 7,
        InvalidAttributeLength = 13,
        InsufficientEncryption = 15,
        ConnectionCongested = 143,
        Failure = 257
    }

    public enum ProfileState
    {
        Disconnected = 0,
        Connecting = 1,
        Connected = 2,
        Disconnecting = 3
    }

    [Flags]
    public enum GattProperty
    {
        Broadcast = 1,
        Read = 2,
        WriteNoResponse = 4,
        Write = 8,
        Notify = 16,
        Indicate = 32,
        SignedWrite = 64,
        ExtendedProps = 128
    }

    [Flags]
    public enum GattPermission
    {
        Read = 1,
        ReadEncrypted = 2,
        ReadEncryptedMitm = 4,
        Write = 16,
        WriteEncrypted = 32,
        WriteEncryptedMitm = 64,
        WriteSigned = 128,
        WriteSignedMitm = 256
    }

    [Flags]
    public enum GattDescriptorPermission
    {
        Read = 1,
        ReadEncrypted = 2,
        ReadEncryptedMitm = 4,
        Write = 16,
        WriteEncrypted = 32,
        WriteEncryptedMitm = 64,
        WriteSigned = 128,
        WriteSignedMitm = 256
    }

    public enum GattWriteType
    {
        NoResponse = 1,
        Default = 2,
        Signed = 4
    }

    public enum GattServiceType
    {
        Primary = 0,
        Secondary = 1
    }

    public enum BluetoothTransports
    {
        Auto = 0,
        Bredr = 1,
        Le = 2
    }

    public enum ScanMode
    {
        None = 20,
        Connectable = 21,
        ConnectableDiscoverable = 23
    }

    [Flags]
    public enum MajorDeviceClass
    {
        Misc = 0,
        Computer = 256,
        Phone = 512,
        Networking = 768,
        AudioVideo = 1024,
        Peripheral = 1280,
        Imaging = 1536,
        Wearable = 1792,
        Toy = 2048,
        Health = 2304,
        Uncategorized = 7936
    }

    /// <summary>The class of a classic device.</summary>
    public sealed class BluetoothClass : Java.Lang.Object, IParcelable
    {
        public BluetoothClass(MajorDeviceClass majorDeviceClass)
        {
            this.MajorDeviceClass = majorDeviceClass;
        }

        public MajorDeviceClass MajorDeviceClass { get; }

        public override string ToString()
        {
            // Only the major class is held, so this gives the hex of that alone (Phone, 512, gives
            // "200"). On Android the string is the hex of the whole class value, with the minor
            // class and service bits included.
            return ((int)this.MajorDeviceClass).ToString("x");
        }
    }

    /// <summary>The Bluetooth system service.</summary>
    public sealed class BluetoothManager : Java.Lang.Object
    {
        internal static readonly BluetoothManager Instance = new BluetoothManager();

        private BluetoothManager()
        {
        }

        public BluetoothAdapter Adapter => BluetoothAdapter.DefaultAdapter;

        /// <summary>Opens a GATT server other devices can connect to (only registered <see cref="SimulatedBluetoothDevice"/>s do).</summary>
        public BluetoothGattServer OpenGattServer(Context context, BluetoothGattServerCallback callback)
        {
            // The context argument is ignored here.
            return BluetoothGattServer.Open(callback);
        }
    }

    /// <summary>
    /// The local adapter: always on. It sees no other device but the ones registered with
    /// <see cref="RegisterDevice"/> (none at start): LE scans report them, classic discovery
    /// broadcasts them, and only they answer GATT and RFCOMM connections.
    /// </summary>
    public sealed class BluetoothAdapter : Java.Lang.Object
    {
        public const string ActionDiscoveryStarted = "android.bluetooth.adapter.action.DISCOVERY_STARTED";
        public const string ActionDiscoveryFinished = "android.bluetooth.adapter.action.DISCOVERY_FINISHED";
        public const string ActionRequestDiscoverable = "android.bluetooth.adapter.action.REQUEST_DISCOVERABLE";
        public const string ExtraDiscoverableDuration = "android.bluetooth.adapter.extra.DISCOVERABLE_DURATION";

        private static readonly Regex AddressPattern = new Regex("^([0-9A-F]{2}:){5}[0-9A-F]{2}$");
        private static readonly object Gate = new object();
        private static readonly Dictionary<string, SimulatedBluetoothDevice> registered = new Dictionary<string, SimulatedBluetoothDevice>();
        private static readonly BluetoothAdapter defaultAdapter = new BluetoothAdapter();

        private readonly List<BluetoothServerSocket> listeningSockets = new List<BluetoothServerSocket>();
        private int discoveryGeneration;

        private BluetoothAdapter()
        {
            this.BluetoothLeScanner = new Android.Bluetooth.LE.BluetoothLeScanner();
            this.BluetoothLeAdvertiser = new Android.Bluetooth.LE.BluetoothLeAdvertiser();
        }

        public static BluetoothAdapter DefaultAdapter => defaultAdapter;

        /// <summary>
        /// This is fixed at true here. On Android it reflects whether the adapter is actually
        /// turned on.
        /// </summary>
        public bool IsEnabled => true;

        /// <summary>Connectable; discoverable once the user allows a request to make the phone visible (the host sets it).</summary>
        public ScanMode ScanMode { get; set; } = ScanMode.Connectable;

        public bool IsDiscovering { get; private set; }

        public Android.Bluetooth.LE.BluetoothLeScanner BluetoothLeScanner { get; }

        public Android.Bluetooth.LE.BluetoothLeAdvertiser BluetoothLeAdvertiser { get; }

        /// <summary>Stand-in: makes the device visible to the adapter, replacing one with the same address.</summary>
        public static void RegisterDevice(SimulatedBluetoothDevice device)
        {
            lock (Gate)
                registered[device.Address] = device;
            defaultAdapter.BluetoothLeScanner.OnDeviceRegistered(device);
        }

        /// <summary>Stand-in: the device is gone (out of range).</summary>
        public static void UnregisterDevice(string address)
        {
            lock (Gate)
                registered.Remove(address.ToUpperInvariant());
        }

        /// <summary>Stand-in: no device is visible any more.</summary>
        public static void ClearRegisteredDevices()
        {
            lock (Gate)
                registered.Clear();
        }

        /// <summary>Stand-in: the devices visible now.</summary>
        public static IReadOnlyList<SimulatedBluetoothDevice> RegisteredDevices
        {
            get
            {
                lock (Gate)
                    return registered.Values.ToList();
            }
        }

        internal static SimulatedBluetoothDevice FindRegistered(string address)
        {
            if (address == null)
                return null;
            lock (Gate)
                return registered.TryGetValue(address.ToUpperInvariant(), out SimulatedBluetoothDevice device) ? device : null;
        }

        public static bool CheckBluetoothAddress(string address)
        {
            return address != null && AddressPattern.IsMatch(address);
        }

        public BluetoothDevice GetRemoteDevice(string address)
        {
            if (!CheckBluetoothAddress(address))
                throw new Java.Lang.IllegalArgumentException(address + " is not a valid Bluetooth address");
            return new BluetoothDevice(address);
        }

        /// <summary>
        /// Broadcasts DISCOVERY_STARTED, then ACTION_FOUND for each registered device that has a
        /// classic device class, then DISCOVERY_FINISHED.
        /// </summary>
        public bool StartDiscovery()
        {
            int generation;
            lock (Gate)
            {
                this.IsDiscovering = true;
                generation = ++this.discoveryGeneration;
            }
            Handler binder = new Handler(Looper.BinderLooper);
            binder.Post(() =>
            {
                Context context = Android.App.Application.Context;
                context.SendBroadcast(new Intent(ActionDiscoveryStarted));
                foreach (SimulatedBluetoothDevice device in RegisteredDevices.Where(d => d.ClassicDeviceClass.HasValue))
                {
                    lock (Gate)
                    {
                        if (generation != this.discoveryGeneration || !this.IsDiscovering)
                            return;
                    }
                    Intent found = new Intent(BluetoothDevice.ActionFound);
                    found.PutExtra(BluetoothDevice.ExtraDevice, new BluetoothDevice(device.Address));
                    found.PutExtra(BluetoothDevice.ExtraName, device.Name);
                    found.PutExtra(BluetoothDevice.ExtraRssi, (short)device.Rssi);
                    found.PutExtra(BluetoothDevice.ExtraClass, new BluetoothClass(device.ClassicDeviceClass.Value));
                    context.SendBroadcast(found);
                }
            });
            binder.PostDelayed(() =>
            {
                lock (Gate)
                {
                    if (generation != this.discoveryGeneration || !this.IsDiscovering)
                        return;
                    this.IsDiscovering = false;
                }
                Android.App.Application.Context.SendBroadcast(new Intent(ActionDiscoveryFinished));
            }, 500);
            return true;
        }

        public bool CancelDiscovery()
        {
            bool wasDiscovering;
            lock (Gate)
            {
                wasDiscovering = this.IsDiscovering;
                this.IsDiscovering = false;
                this.discoveryGeneration++;
            }
            if (wasDiscovering)
                new Handler(Looper.BinderLooper).Post(() => Android.App.Application.Context.SendBroadcast(new Intent(ActionDiscoveryFinished)));
            return true;
        }

        public BluetoothServerSocket ListenUsingInsecureRfcommWithServiceRecord(string name, UUID uuid)
        {
            // The service name is ignored here. Android publishes it in the SDP record for the
            // UUID.
            return this.Listen(uuid);
        }

        private BluetoothServerSocket Listen(UUID uuid)
        {
            BluetoothServerSocket socket = new BluetoothServerSocket(this, uuid);
            lock (this.listeningSockets)
                this.listeningSockets.Add(socket);
            return socket;
        }

        internal void StopListening(BluetoothServerSocket socket)
        {
            lock (this.listeningSockets)
                this.listeningSockets.Remove(socket);
        }

        internal BluetoothServerSocket FindListening(UUID uuid)
        {
            lock (this.listeningSockets)
                return this.listeningSockets.LastOrDefault(s => Equals(s.ServiceUuid, uuid));
        }
    }

    /// <summary>A remote device, known by its address; name and class come from its registration.</summary>
    public sealed class BluetoothDevice : Java.Lang.Object, IParcelable
    {
        public const string ActionFound = "android.bluetooth.device.action.FOUND";
        public const string ActionUuid = "android.bluetooth.device.action.UUID";
        public const string ExtraDevice = "android.bluetooth.device.extra.DEVICE";
        public const string ExtraName = "android.bluetooth.device.extra.NAME";
        public const string ExtraRssi = "android.bluetooth.device.extra.RSSI";
        public const string ExtraClass = "android.bluetooth.device.extra.CLASS";
        public const string ExtraUuid = "android.bluetooth.device.extra.UUID";

        internal BluetoothDevice(string address)
        {
            this.Address = address.ToUpperInvariant();
        }

        public string Address { get; }

        public string Name => BluetoothAdapter.FindRegistered(this.Address)?.Name;

        public BluetoothClass BluetoothClass
        {
            get
            {
                MajorDeviceClass? deviceClass = BluetoothAdapter.FindRegistered(this.Address)?.ClassicDeviceClass;
                return deviceClass.HasValue ? new BluetoothClass(deviceClass.Value) : null;
            }
        }

        /// <summary>
        /// Starts connecting. A registered device with GATT services answers with a connected
        /// callback; anything else fails after 30 seconds with status 133, as Android reports it.
        /// </summary>
        public BluetoothGatt ConnectGatt(Context context, bool autoConnect, BluetoothGattCallback callback, BluetoothTransports transport)
        {
            // Context, autoConnect and transport are ignored here. An autoConnect request
            // therefore fails after the same 30 seconds as a direct one, where Android would
            // instead connect whenever the device becomes available.
            BluetoothGatt gatt = new BluetoothGatt(this, callback);
            gatt.StartConnect();
            return gatt;
        }

        public BluetoothSocket CreateInsecureRfcommSocketToServiceRecord(UUID uuid)
        {
            return new BluetoothSocket(this, uuid);
        }

        public override bool Equals(object obj)
        {
            return obj is BluetoothDevice other && other.Address == this.Address;
        }

        public override int GetHashCode()
        {
            return this.Address.GetHashCode();
        }

        public override string ToString()
        {
            return this.Address;
        }
    }
}
