// Stand-in for Android (Mono.Android): RFCOMM sockets and the registered devices that answer the stand-in adapter.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Java.Util;

namespace Android.Bluetooth
{
    /// <summary>
    /// An RFCOMM client socket. It connects only to a registered device whose
    /// <see cref="SimulatedBluetoothDevice.RfcommHandler"/> accepts the service UUID; the stream the
    /// handler gives is both the input and the output stream.
    /// </summary>
    public sealed class BluetoothSocket : Java.Lang.Object
    {
        private readonly UUID uuid;
        private Stream stream;

        internal BluetoothSocket(BluetoothDevice device, UUID uuid)
        {
            this.RemoteDevice = device;
            this.uuid = uuid;
        }

        internal BluetoothSocket(BluetoothDevice device, UUID uuid, Stream connected) : this(device, uuid)
        {
            this.stream = connected;
        }

        public BluetoothDevice RemoteDevice { get; }

        public bool IsConnected => this.stream != null;

        public Stream InputStream => this.stream;

        public Stream OutputStream => this.stream;

        public void Connect()
        {
            SimulatedBluetoothDevice device = BluetoothAdapter.FindRegistered(this.RemoteDevice.Address);
            Stream accepted = device?.RfcommHandler?.Invoke(this.uuid);
            if (accepted == null)
                throw new Java.IO.IOException("read failed, socket might closed or timeout, read ret: -1");
            this.stream = accepted;
        }

        public Task ConnectAsync()
        {
            return Task.Run(this.Connect);
        }

        public void Close()
        {
            Stream open = this.stream;
            this.stream = null;
            open?.Dispose();
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing)
                this.Close();
            base.Dispose(disposing);
        }
    }

    /// <summary>A listening RFCOMM socket; registered devices connect with <see cref="SimulatedBluetoothDevice.ConnectRfcomm"/>.</summary>
    public sealed class BluetoothServerSocket : Java.Lang.Object
    {
        private readonly BluetoothAdapter adapter;
        private readonly Queue<BluetoothSocket> incoming = new Queue<BluetoothSocket>();
        private bool closed;

        internal BluetoothServerSocket(BluetoothAdapter adapter, UUID uuid)
        {
            this.adapter = adapter;
            this.ServiceUuid = uuid;
        }

        internal UUID ServiceUuid { get; }

        public BluetoothSocket Accept()
        {
            return this.Accept(-1);
        }

        /// <summary>Waits for a connection; throws IOException on timeout or when closed.</summary>
        public BluetoothSocket Accept(int timeout)
        {
            DateTime deadline = timeout < 0 ? DateTime.MaxValue : DateTime.UtcNow.AddMilliseconds(timeout);
            lock (this.incoming)
            {
                while (true)
                {
                    if (this.closed)
                        throw new Java.IO.IOException("bt socket closed, read return: -1");
                    if (this.incoming.Count > 0)
                        return this.incoming.Dequeue();
                    TimeSpan left = deadline - DateTime.UtcNow;
                    if (left <= TimeSpan.Zero)
                        throw new Java.IO.IOException("Try again");
                    Monitor.Wait(this.incoming, timeout < 0 ? Timeout.InfiniteTimeSpan : left);
                }
            }
        }

        public Task<BluetoothSocket> AcceptAsync()
        {
            return Task.Run(() => this.Accept());
        }

        public Task<BluetoothSocket> AcceptAsync(int timeout)
        {
            return Task.Run(() => this.Accept(timeout));
        }

        public void Close()
        {
            this.adapter.StopListening(this);
            lock (this.incoming)
            {
                this.closed = true;
                Monitor.PulseAll(this.incoming);
            }
        }

        internal void Incoming(BluetoothSocket socket)
        {
            lock (this.incoming)
            {
                this.incoming.Enqueue(socket);
                Monitor.PulseAll(this.incoming);
            }
        }
    }

    /// <summary>
    /// Stand-in (not an Android API): a remote Bluetooth device that the host or a test registers
    /// with <see cref="BluetoothAdapter.RegisterDevice"/>. Its settings say how it is found (LE
    /// advertising, classic class) and what it answers: its GATT table, reads and writes (override
    /// <see cref="OnRead"/> and <see cref="OnWrite"/> to act like a device), notifications it sends
    /// with <see cref="Notify"/>, and RFCOMM connections through <see cref="RfcommHandler"/>.
    /// </summary>
    public class SimulatedBluetoothDevice
    {
        private readonly object gate = new object();
        private readonly List<BluetoothGatt> clients = new List<BluetoothGatt>();

        public SimulatedBluetoothDevice(string address, string name)
        {
            if (!BluetoothAdapter.CheckBluetoothAddress(address?.ToUpperInvariant()))
                throw new ArgumentException(address + " is not a valid Bluetooth address", nameof(address));
            this.Address = address.ToUpperInvariant();
            this.Name = name;
        }

        public string Address { get; }

        public string Name { get; }

        public int Rssi { get; set; } = -60;

        /// <summary>Whether LE scans see it.</summary>
        public bool Advertises { get; set; } = true;

        public IList<UUID> AdvertisedServiceUuids { get; } = new List<UUID>();

        public IDictionary<int, byte[]> ManufacturerData { get; } = new Dictionary<int, byte[]>();

        /// <summary>Set for a classic device: classic discovery then reports it with this class.</summary>
        public MajorDeviceClass? ClassicDeviceClass { get; set; }

        /// <summary>Its GATT table. A device without services does not take GATT connections.</summary>
        public IList<BluetoothGattService> GattServices { get; } = new List<BluetoothGattService>();

        public virtual bool AcceptsGattConnections => this.GattServices.Count > 0;

        public int MaxMtu { get; set; } = 517;

        /// <summary>Given the service UUID an RFCOMM client asks for, the stream of the connection, or null to refuse it.</summary>
        public Func<UUID, Stream> RfcommHandler { get; set; }

        /// <summary>The clients connected now.</summary>
        public int ConnectedClientCount
        {
            get
            {
                lock (this.gate)
                    return this.clients.Count;
            }
        }

        /// <summary>A client reads a characteristic: by default its stored value.</summary>
        protected virtual GattStatus OnRead(BluetoothGattCharacteristic characteristic, out byte[] value)
        {
            value = characteristic.GetValue() ?? new byte[0];
            return GattStatus.Success;
        }

        /// <summary>A client writes a characteristic: by default the value is stored.</summary>
        protected virtual GattStatus OnWrite(BluetoothGattCharacteristic characteristic, byte[] value)
        {
            characteristic.SetValue(value);
            return GattStatus.Success;
        }

        /// <summary>The app's GATT server notified this device (when it is connected to it as a central).</summary>
        public virtual void OnGattServerNotification(UUID serviceUuid, UUID characteristicUuid, byte[] value)
        {
        }

        /// <summary>Sends a notification to every connected client that turned notifications on for the characteristic.</summary>
        public void Notify(UUID serviceUuid, UUID characteristicUuid, byte[] value)
        {
            foreach (BluetoothGatt client in this.Clients())
                client.Notify(serviceUuid, characteristicUuid, value);
        }

        /// <summary>The device drops its connections (status 19: the remote side ended them).</summary>
        public void DisconnectClients()
        {
            foreach (BluetoothGatt client in this.Clients())
            {
                this.ClientDisconnected(client);
                client.RemoteDisconnected((GattStatus)19);
            }
        }

        /// <summary>Connects to the app's RFCOMM server listening for the UUID; false when none listens.</summary>
        public bool ConnectRfcomm(UUID serviceUuid, Stream stream)
        {
            BluetoothServerSocket server = BluetoothAdapter.DefaultAdapter.FindListening(serviceUuid);
            if (server == null)
                return false;
            server.Incoming(new BluetoothSocket(new BluetoothDevice(this.Address), serviceUuid, stream));
            return true;
        }

        /// <summary>Connects as a central to every GATT server the app has open.</summary>
        public void ConnectToGattServer()
        {
            foreach (BluetoothGattServer server in BluetoothGattServer.OpenServers)
                server.CentralConnected(this);
        }

        public void DisconnectFromGattServer()
        {
            foreach (BluetoothGattServer server in BluetoothGattServer.OpenServers)
                server.CentralDisconnected(this);
        }

        /// <summary>Writes a characteristic (descriptorUuid null) or one of its descriptors on the app's GATT servers; false when none has it.</summary>
        public bool WriteToGattServer(UUID serviceUuid, UUID characteristicUuid, UUID descriptorUuid, byte[] value)
        {
            bool written = false;
            foreach (BluetoothGattServer server in BluetoothGattServer.OpenServers)
                written |= server.CentralWrites(this, serviceUuid, characteristicUuid, descriptorUuid, value);
            return written;
        }

        internal GattStatus Read(UUID serviceUuid, UUID characteristicUuid, out byte[] value)
        {
            BluetoothGattCharacteristic characteristic = this.Find(serviceUuid, characteristicUuid);
            if (characteristic == null)
            {
                value = null;
                return GattStatus.ReadNotPermitted;
            }
            lock (this.gate)
                return this.OnRead(characteristic, out value);
        }

        internal GattStatus Write(BluetoothGatt client, UUID serviceUuid, UUID characteristicUuid, byte[] value)
        {
            BluetoothGattCharacteristic characteristic = this.Find(serviceUuid, characteristicUuid);
            if (characteristic == null)
                return GattStatus.WriteNotPermitted;
            lock (this.gate)
                return this.OnWrite(characteristic, value);
        }

        internal void ClientConnected(BluetoothGatt client)
        {
            lock (this.gate)
            {
                if (!this.clients.Contains(client))
                    this.clients.Add(client);
                this.OnConnected();
            }
        }

        /// <summary>A client connected: a device that keeps a link's state starts it anew.</summary>
        protected virtual void OnConnected()
        {
        }

        internal void ClientDisconnected(BluetoothGatt client)
        {
            lock (this.gate)
                this.clients.Remove(client);
        }

        private List<BluetoothGatt> Clients()
        {
            lock (this.gate)
                return this.clients.ToList();
        }

        private BluetoothGattCharacteristic Find(UUID serviceUuid, UUID characteristicUuid)
        {
            return this.GattServices.Where(s => serviceUuid == null || Equals(s.Uuid, serviceUuid))
                .Select(s => s.GetCharacteristic(characteristicUuid)).FirstOrDefault(c => c != null);
        }
    }
}
