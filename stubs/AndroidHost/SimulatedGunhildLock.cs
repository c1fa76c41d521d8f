// Stands in for a Gunhild door lock of the backend's seed within Bluetooth range: its BLE lock service, its device information and its firmware update (SMP) service.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using Android.Bluetooth;
using Java.Util;
using Newtonsoft.Json.Linq;
using SharedCore.Helpers;

namespace AndroidHost
{
    /// <summary>
    /// A Gunhild lock in range (host option --lock-in-range): advertises the Gunhild service under its
    /// serial number, takes commands on the command characteristic and answers them there, telling
    /// what its engine did on the event characteristic. Each packet after the first of a link must
    /// answer the challenge the lock sent last. It lets in the phones whose access items it holds, opens,
    /// locks and registers arrival and departure, keeps a log of four bytes a record (the operation and
    /// the user), its counters, battery, settings and USB interface state, and on request opens its
    /// firmware update service (<see cref="SimulatedSmpServer"/>).
    /// </summary>
    public sealed class SimulatedGunhildLock : SimulatedBluetoothDevice
    {
        public const string ServiceUuid = "1fc73f30-3c4c-4867-ab73-8c4f8363e873";
        public const string CommandCharacteristicUuid = "1fc73f31-3c4c-4867-ab73-8c4f8363e873";
        public const string EventCharacteristicUuid = "1fc73f34-3c4c-4867-ab73-8c4f8363e873";
        private const string DeviceInformationUuid = "0000180a-0000-1000-8000-00805f9b34fb";
        private const string ClientConfigurationUuid = "00002902-0000-1000-8000-00805f9b34fb";
        private const int HeaderLength = 10;
        /// <summary>Records in one log answer: a packet must fit the phone's buffer of 256 bytes.</summary>
        private const int MaxLogRecordsPerAnswer = 60;

        private const byte StatusOk = 0, StatusNotSupported = 2, StatusInvalidValue = 4, StatusInvalidCmd = 8, StatusInvalidParam = 19, StatusNoKey = 24;
        private const byte Login = 0x01, Authenticate = 0x10, ControlLock = 0x20, SetSetting = 0x21, GetSettings = 0x22, GetLogData = 0x23,
            Logout = 0x25, EnableDfu = 0x26, SetUsbOption = 0x27, GetLockInformation = 0x2A, GetCounters = 0x2B, ControlLockUnlocked = 0x40;

        private readonly Dictionary<int, Dictionary<int, byte[]>> accessesByPhone;
        private readonly MemoryStream received = new MemoryStream();
        private readonly Random random = new Random();
        private readonly List<int> log = new List<int>();
        /// <summary>Settings by index: release rotation (percent), BLE transmit strength, latch bolt hold time.</summary>
        private readonly SortedDictionary<ushort, short> settings = new SortedDictionary<ushort, short> { { 7, 6 }, { 19, 4 }, { 100, 100 } };
        private readonly int[] operations = new int[4];
        private readonly SimulatedSmpServer smp;
        private Task answers = Task.CompletedTask;
        private byte[] lastChallenge;
        private byte[] challengedAccess;
        private int user;
        private bool authenticated;
        private int connections;
        private int millivolts = 6200;

        public SimulatedGunhildLock(string address, string serialNumber, string hardwareVersion, int[] softwareVersion, int[] bootloaderVersion, Dictionary<int, Dictionary<int, byte[]>> accessesByPhone)
            : base(address, serialNumber)
        {
            this.accessesByPhone = accessesByPhone;
            this.AdvertisedServiceUuids.Add(UUID.FromString(ServiceUuid));
            BluetoothGattService service = new BluetoothGattService(UUID.FromString(ServiceUuid), GattServiceType.Primary);
            foreach (string uuid in new[] { CommandCharacteristicUuid, EventCharacteristicUuid })
            {
                BluetoothGattCharacteristic characteristic = new BluetoothGattCharacteristic(UUID.FromString(uuid), GattProperty.WriteNoResponse | GattProperty.Notify, GattPermission.Write);
                characteristic.AddDescriptor(new BluetoothGattDescriptor(UUID.FromString(ClientConfigurationUuid), GattDescriptorPermission.Read | GattDescriptorPermission.Write));
                service.AddCharacteristic(characteristic);
            }
            this.GattServices.Add(service);
            this.DeviceInformation = new BluetoothGattService(UUID.FromString(DeviceInformationUuid), GattServiceType.Primary);
            this.ReadOnly("2a29", Encoding.UTF8.GetBytes("Gunhild"));
            this.ReadOnly("2a24", Encoding.UTF8.GetBytes(hardwareVersion.Split('_')[0]));
            this.ReadOnly("2a25", Encoding.UTF8.GetBytes(serialNumber));
            this.ReadOnly("2a27", Encoding.UTF8.GetBytes(hardwareVersion));
            this.ReadOnly("2a28", Encoding.UTF8.GetBytes(string.Join(".", bootloaderVersion)));
            // PnP id: vendor id source, vendor id, product id, product version (protocol version 1.0, protocol Gunhild).
            this.ReadOnly("2a50", new byte[] { 1, 0x59, 0x00, 0x07, 0x40, 0x10, 3 });
            this.GattServices.Add(this.DeviceInformation);
            this.smp = new SimulatedSmpServer(this, softwareVersion);
            this.FirmwareVersion = softwareVersion;
        }

        private BluetoothGattService DeviceInformation { get; }

        /// <summary>The running firmware's version, as its device information tells it.</summary>
        public int[] FirmwareVersion
        {
            get => Encoding.UTF8.GetString(this.DeviceInformation.GetCharacteristic(UUID.FromString(Uuid16("2a26")))?.GetValue() ?? new byte[0]).Split('.').Select(int.Parse).ToArray();
            set
            {
                BluetoothGattCharacteristic firmware = this.DeviceInformation.GetCharacteristic(UUID.FromString(Uuid16("2a26")));
                if (firmware == null)
                    this.ReadOnly("2a26", Encoding.UTF8.GetBytes(string.Join(".", value)));
                else
                    firmware.SetValue(Encoding.UTF8.GetBytes(string.Join(".", value)));
            }
        }

        /// <summary>Whether the lock's USB interface is switched on.</summary>
        public bool UsbEnabled { get; private set; }

        public static SimulatedGunhildLock FromSeed(JObject seed, string lockId)
        {
            JToken lockEntry = LockPackets.SeedLock(seed, lockId);
            if ((string)lockEntry["Protocol"] != "3")
                throw new ArgumentException($"Lock {lockId} does not speak the Gunhild protocol");
            return new SimulatedGunhildLock((string)lockEntry["BluetoothAddress"], (string)lockEntry["SerialNumber"], (string)lockEntry["HardwareVersion"],
                LockPackets.SeedVersion(lockEntry["SoftwareVersion"]), LockPackets.SeedVersion(lockEntry["BootloaderVersion"]), LockPackets.SeedAccesses(seed, lockId));
        }

        private static string Uuid16(string shortUuid) => $"0000{shortUuid}-0000-1000-8000-00805f9b34fb";

        private void ReadOnly(string shortUuid, byte[] value)
        {
            BluetoothGattCharacteristic characteristic = new BluetoothGattCharacteristic(UUID.FromString(Uuid16(shortUuid)), GattProperty.Read, GattPermission.Read);
            characteristic.SetValue(value);
            this.DeviceInformation.AddCharacteristic(characteristic);
        }

        /// <summary>A new link starts without a challenge, logged out, with nothing half sent.</summary>
        protected override void OnConnected()
        {
            this.received.SetLength(0);
            this.lastChallenge = null;
            this.authenticated = false;
            this.smp.Reset();
        }

        protected override GattStatus OnWrite(BluetoothGattCharacteristic characteristic, byte[] value)
        {
            if (characteristic.Uuid.ToString() == SimulatedSmpServer.CharacteristicUuid)
                return this.smp.Write(value);
            this.received.Write(value, 0, value.Length);
            byte[] buffer = this.received.ToArray();
            while (buffer.Length >= 4 && buffer.Length >= (buffer[2] | buffer[3] << 8))
            {
                int length = buffer[2] | buffer[3] << 8;
                if (length >= HeaderLength + 2 && ByteHelper.CalculateCRC16(buffer, length - 2) == (buffer[length - 2] | buffer[length - 1] << 8))
                    this.Answer(buffer[0], buffer.Skip(4).Take(6).ToArray(), buffer.Skip(HeaderLength).Take(length - HeaderLength - 2).ToArray());
                buffer = length >= HeaderLength + 2 ? buffer.Skip(length).ToArray() : new byte[0];
            }
            this.received.SetLength(0);
            this.received.Write(buffer, 0, buffer.Length);
            return GattStatus.Success;
        }

        private void Answer(byte command, byte[] challengeResponse, byte[] payload)
        {
            // The phone answers the lock's last challenge in bytes 0, 2 and 5 of its own.
            if (this.lastChallenge != null && (challengeResponse[0] != (this.lastChallenge[5] ^ 0x55) || challengeResponse[2] != (this.lastChallenge[0] ^ 0xA5) || challengeResponse[5] != (this.lastChallenge[2] ^ 0x5A)))
            {
                this.Send(command, StatusInvalidCmd);
                return;
            }
            switch (command)
            {
                case Login:
                    this.connections++;
                    this.authenticated = false;
                    Dictionary<int, byte[]> items = payload.Length >= 13 ? LockPackets.AccessesOf(this.accessesByPhone, ByteHelper.ByteArrayToInt(payload, 4)) : new Dictionary<int, byte[]>();
                    if (items.Count == 0)
                    {
                        this.Send(command, StatusNoKey);
                        return;
                    }
                    this.user = ByteHelper.ByteArrayToInt(payload, 0);
                    KeyValuePair<int, byte[]> challenged = items.ElementAt(this.random.Next(items.Count));
                    this.challengedAccess = challenged.Value;
                    this.Send(command, StatusOk, (byte)challenged.Key);
                    return;
                case Authenticate:
                    this.authenticated = this.challengedAccess != null && payload.SequenceEqual(this.challengedAccess);
                    this.Send(command, this.authenticated ? StatusOk : StatusNoKey);
                    return;
            }
            if (!this.authenticated)
            {
                this.Send(command, StatusNoKey);
                return;
            }
            switch (command)
            {
                case ControlLock:
                    // 0 lock, 1 unlock, 2 arrive, 3 leave; the engine's result follows as an event.
                    if (payload.Length != 2 || payload[0] > 3)
                    {
                        this.Send(command, StatusInvalidParam);
                        return;
                    }
                    this.Send(command, StatusOk);
                    this.operations[payload[0]]++;
                    this.Record(payload[0]);
                    if (payload[0] < 2)
                        this.millivolts = Math.Max(0, this.millivolts - 2);
                    if (payload[0] == 1)
                        this.Send(ControlLockUnlocked | 0x80, StatusOk);
                    this.Send(ControlLock | 0x80, StatusOk, this.Information());
                    return;
                case GetLockInformation:
                    this.Send(command, StatusOk, this.Information());
                    return;
                case GetCounters:
                    this.Send(command, StatusOk, this.operations.Append(this.connections).SelectMany(ByteHelper.IntToByteArray).ToArray());
                    return;
                case GetLogData:
                    if (payload.Length != 10)
                    {
                        this.Send(command, StatusInvalidParam);
                        return;
                    }
                    if (payload[8] == 0)
                    {
                        this.Send(command, StatusOk, ByteHelper.IntToByteArray(this.log.Count));
                        return;
                    }
                    int offset = ByteHelper.ByteArrayToInt(payload, 0), count = Math.Min(ByteHelper.ByteArrayToInt(payload, 4), MaxLogRecordsPerAnswer);
                    if (offset < 0 || count < 0 || offset > this.log.Count)
                    {
                        this.Send(command, StatusInvalidParam);
                        return;
                    }
                    this.Send(command, StatusOk, this.log.Skip(offset).Take(count).SelectMany(ByteHelper.IntToByteArray).ToArray());
                    return;
                case GetSettings:
                    this.Send(command, StatusOk, this.settings.SelectMany(s => ByteHelper.ShortToByteArray((short)s.Key).Concat(ByteHelper.ShortToByteArray(s.Value))).ToArray());
                    return;
                case SetSetting:
                    if (payload.Length != 4 || !this.settings.ContainsKey(ByteHelper.ByteArrayToUShort(payload, 0)))
                    {
                        this.Send(command, StatusInvalidValue);
                        return;
                    }
                    this.settings[ByteHelper.ByteArrayToUShort(payload, 0)] = ByteHelper.ByteArrayToShort(payload, 2);
                    this.Send(command, StatusOk);
                    return;
                case SetUsbOption:
                    if (payload.Length != 2 || payload[0] > 1)
                    {
                        this.Send(command, StatusInvalidParam);
                        return;
                    }
                    this.UsbEnabled = payload[0] == 1;
                    this.Send(command, StatusOk, payload[0]);
                    return;
                case EnableDfu:
                    this.Send(command, StatusOk);
                    this.smp.Open();
                    return;
                case Logout:
                    this.authenticated = false;
                    this.challengedAccess = null;
                    this.Send(command, StatusOk);
                    return;
                default:
                    this.Send(command, StatusNotSupported);
                    return;
            }
        }

        /// <summary>A log record: the operation in the low byte, the user in the three above it.</summary>
        private void Record(int operation)
        {
            this.log.Add(operation | (this.user & 0xFFFFFF) << 8);
        }

        /// <summary>
        /// Lock information, format version 2: voltage and voltage under load (mV), battery and engine
        /// run, lock and door type, distance, time stamp, energy used and temperature (kelvin).
        /// </summary>
        private byte[] Information()
        {
            byte[] information = new byte[27];
            Buffer.BlockCopy(ByteHelper.ShortToByteArray(2), 0, information, 0, 2);
            Buffer.BlockCopy(ByteHelper.ShortToByteArray((short)this.millivolts), 0, information, 2, 2);
            Buffer.BlockCopy(ByteHelper.ShortToByteArray((short)(this.millivolts - 300)), 0, information, 4, 2);
            Buffer.BlockCopy(ByteHelper.ShortToByteArray((short)this.operations.Sum()), 0, information, 6, 2);
            Buffer.BlockCopy(ByteHelper.IntToByteArray(this.operations[0] + this.operations[1]), 0, information, 20, 4);
            Buffer.BlockCopy(ByteHelper.ShortToByteArray(294), 0, information, 24, 2);
            return information;
        }

        /// <summary>A packet from the lock, with a new challenge; packets go out in order.</summary>
        private void Send(int command, byte status, params byte[] payload)
        {
            int length = HeaderLength + payload.Length + 2;
            byte[] challenge = new byte[6];
            this.random.NextBytes(challenge);
            this.lastChallenge = challenge;
            byte[] head = new byte[] { (byte)command, status, (byte)(length & 0xFF), (byte)(length >> 8) }.Concat(challenge).ToArray();
            byte[] packet = LockPackets.Packet(head, payload);
            string characteristic = (command & 0x80) != 0 ? EventCharacteristicUuid : CommandCharacteristicUuid;
            this.answers = this.answers.ContinueWith(_ =>
            {
                Thread.Sleep(20);
                this.Notify(UUID.FromString(ServiceUuid), UUID.FromString(characteristic), packet);
            });
        }

        /// <summary>Sends on the lock's link in order after what it sent before (the SMP service's answers).</summary>
        internal void SendInOrder(Action send)
        {
            this.answers = this.answers.ContinueWith(_ =>
            {
                Thread.Sleep(5);
                send();
            });
        }
    }
}
