// Stands in for a door lock of the backend's seed within Bluetooth range: a Tyra lock on its BLE service, answering the Tyra lock protocol, and what all simulated locks share.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Android.Bluetooth;
using Java.Util;
using Newtonsoft.Json.Linq;
using SharedCore.Helpers;

namespace AndroidHost
{
    /// <summary>
    /// The framing both ends of a lock link use: a head (command, length, challenge), the payload and
    /// the CRC-16 of both, low byte first.
    /// </summary>
    public static class LockPackets
    {
        /// <summary>The phone id under which the access items of a key without a device id are kept: they let in any phone.</summary>
        public const int AnyPhone = 0;

        /// <summary>The seed's entry for lock <paramref name="lockId"/>.</summary>
        public static JToken SeedLock(JObject seed, string lockId)
        {
            return seed["Locks"].FirstOrDefault(l => (string)l["Id"] == lockId)
                ?? throw new ArgumentException($"The backend's seed has no lock {lockId}");
        }

        /// <summary>The access items the seed's lock keys give a lock, by phone (a key without a device id under <see cref="AnyPhone"/>), by index.</summary>
        public static Dictionary<int, Dictionary<int, byte[]>> SeedAccesses(JObject seed, string lockId)
        {
            Dictionary<int, Dictionary<int, byte[]>> accesses = new Dictionary<int, Dictionary<int, byte[]>>();
            foreach (JToken key in seed["LockKeys"].Where(k => (string)k["LockId"] == lockId))
            {
                int phone = int.TryParse((string)key["DeviceId"], out int deviceId) ? deviceId : AnyPhone;
                Dictionary<int, byte[]> items = accesses.TryGetValue(phone, out Dictionary<int, byte[]> known) ? known : accesses[phone] = new Dictionary<int, byte[]>();
                foreach (JToken access in key["Accesses"])
                    items[(int)access["Index"]] = Convert.FromBase64String((string)access["Content"]);
            }
            return accesses;
        }

        /// <summary>The access items a phone that logs in may be challenged with: its own and those of keys for any phone.</summary>
        public static Dictionary<int, byte[]> AccessesOf(Dictionary<int, Dictionary<int, byte[]>> accessesByPhone, int phone)
        {
            return new[] { phone, AnyPhone }.Where(accessesByPhone.ContainsKey)
                .SelectMany(p => accessesByPhone[p]).GroupBy(i => i.Key).ToDictionary(i => i.Key, i => i.First().Value);
        }

        /// <summary>A version of the seed (Major, Minor, Revision).</summary>
        public static int[] SeedVersion(JToken version)
        {
            return new[] { (int)version["Major"], (int)version["Minor"], (int)version["Revision"] };
        }

        /// <summary>The simulated lock for a seeded lock, by its protocol.</summary>
        public static SimulatedBluetoothDevice FromSeed(JObject seed, string lockId)
        {
            switch ((string)SeedLock(seed, lockId)["Protocol"])
            {
                case "1":
                    return SimulatedTyraLock.FromSeed(seed, lockId);
                case "3":
                    return SimulatedGunhildLock.FromSeed(seed, lockId);
                case "0":
                    return SimulatedHaraldLock.FromSeed(seed, lockId);
                default:
                    throw new ArgumentException($"Lock {lockId} speaks a protocol no simulated lock speaks");
            }
        }

        public static byte[] Packet(byte[] head, params byte[] payload)
        {
            byte[] packet = new byte[head.Length + payload.Length + 2];
            Buffer.BlockCopy(head, 0, packet, 0, head.Length);
            Buffer.BlockCopy(payload, 0, packet, head.Length, payload.Length);
            int crc = ByteHelper.CalculateCRC16(packet, packet.Length - 2);
            packet[packet.Length - 2] = (byte)(crc & 0xFF);
            packet[packet.Length - 1] = (byte)(crc >> 8);
            return packet;
        }
    }

    /// <summary>
    /// A Tyra lock in range (host option --lock-in-range): advertises the Tyra service under its serial
    /// number, takes commands on the command characteristic and answers them by indication. It lets in
    /// the phones whose access items it holds (the seed's lock keys for it; a key without a device id
    /// lets in any phone), opens and locks, keeps its battery, counters, installed blocklist, parameter
    /// block and reference drives, resets to its factory state, and in boot mode takes a firmware image
    /// as Intel HEX records, one line at a time.
    /// </summary>
    public sealed class SimulatedTyraLock : SimulatedBluetoothDevice
    {
        public const string ServiceUuid = "0877aba4-806f-4067-98d5-07419d2cf010";
        public const string CommandCharacteristicUuid = "e4b264d7-4e56-424f-8b5c-d4089ea216ef";
        private const string ClientConfigurationUuid = "00002902-0000-1000-8000-00805f9b34fb";

        private const byte StatusOk = 0, StatusInvalidParameter = 1, StatusNotSupported = 2, StatusAccessNotFound = 14, StatusLoginError = 18;
        private const byte Login = 0x01, BlocklistTimestamp = 0x02, Authenticate = 0x10, ControlLock = 0x20,
            SetParameters = 0x21, GetParameters = 0x22, Bootload = 0x24, Logout = 0x25, Registration = 0x29, GetLockData = 0x2A,
            GetCounters = 0x2B, GetProperties = 0x2C, BootloadBle = 0x33, DoReference = 0x40, FactoryReset = 0x44, GetBootloaderVersion = 0x45;
        private const int ParameterBlockLength = 28, ParameterBatteryPowered = 14;

        private readonly Dictionary<int, Dictionary<int, byte[]>> accessesByPhone;
        private int[] softwareVersion;
        private readonly int[] bootloaderVersion;
        private readonly bool batteryPowered;
        private readonly uint blocklistVersion;
        private byte[] parameters;
        private readonly MemoryStream received = new MemoryStream();
        private readonly Random random = new Random();
        private Task answers = Task.CompletedTask;
        private byte[] challengedAccess;
        private bool authenticated;
        private int battery = 220;
        private short unlockings, lockings, connections;
        private bool bootMode;
        private readonly List<byte[]> firmwareRecords = new List<byte[]>();

        public SimulatedTyraLock(string address, string serialNumber, Dictionary<int, Dictionary<int, byte[]>> accessesByPhone, int[] softwareVersion, int[] bootloaderVersion, uint blocklistVersion, bool batteryPowered)
            : base(address, serialNumber)
        {
            this.accessesByPhone = accessesByPhone;
            this.softwareVersion = softwareVersion;
            this.bootloaderVersion = bootloaderVersion;
            this.blocklistVersion = blocklistVersion;
            this.batteryPowered = batteryPowered;
            this.parameters = this.FactoryParameters();
            this.AdvertisedServiceUuids.Add(UUID.FromString(ServiceUuid));
            BluetoothGattService service = new BluetoothGattService(UUID.FromString(ServiceUuid), GattServiceType.Primary);
            BluetoothGattCharacteristic command = new BluetoothGattCharacteristic(UUID.FromString(CommandCharacteristicUuid), GattProperty.WriteNoResponse | GattProperty.Indicate, GattPermission.Write);
            command.AddDescriptor(new BluetoothGattDescriptor(UUID.FromString(ClientConfigurationUuid), GattDescriptorPermission.Read | GattDescriptorPermission.Write));
            service.AddCharacteristic(command);
            this.GattServices.Add(service);
        }

        /// <summary>The lock <paramref name="lockId"/> of the backend's seed, with the access items its lock keys give.</summary>
        public static SimulatedTyraLock FromSeed(JObject seed, string lockId)
        {
            JToken lockEntry = LockPackets.SeedLock(seed, lockId);
            if ((string)lockEntry["Protocol"] != "1")
                throw new ArgumentException($"Lock {lockId} does not speak the Tyra protocol");
            JToken blocklist = seed["Blacklists"]?.FirstOrDefault(b => (string)b["LockId"] == lockId);
            return new SimulatedTyraLock((string)lockEntry["BluetoothAddress"], (string)lockEntry["SerialNumber"], LockPackets.SeedAccesses(seed, lockId),
                LockPackets.SeedVersion(lockEntry["SoftwareVersion"]), LockPackets.SeedVersion(lockEntry["BootloaderVersion"]), blocklist == null ? 0u : (uint)blocklist["Version"], (bool)lockEntry["BatteryPowered"]);
        }

        /// <summary>What a new link left half sent is dropped.</summary>
        protected override void OnConnected()
        {
            this.received.SetLength(0);
        }

        /// <summary>Commands arrive in pieces of at most one write each; a whole packet is answered.</summary>
        protected override GattStatus OnWrite(BluetoothGattCharacteristic characteristic, byte[] value)
        {
            this.received.Write(value, 0, value.Length);
            if (this.bootMode)
            {
                this.Bootloader();
                return GattStatus.Success;
            }
            byte[] buffer = this.received.ToArray();
            while (buffer.Length >= 3 && buffer.Length >= (buffer[1] | buffer[2] << 8))
            {
                int length = buffer[1] | buffer[2] << 8;
                if (length >= 8 && ByteHelper.CalculateCRC16(buffer, length - 2) == (buffer[length - 2] | buffer[length - 1] << 8))
                    this.Answer(buffer[0], buffer.Skip(6).Take(length - 8).ToArray());
                buffer = length >= 8 ? buffer.Skip(length).ToArray() : new byte[0];
            }
            this.received.SetLength(0);
            this.received.Write(buffer, 0, buffer.Length);
            return GattStatus.Success;
        }

        private void Answer(byte command, byte[] payload)
        {
            switch (command)
            {
                case Login:
                    this.connections++;
                    this.authenticated = false;
                    int phone = payload.Length >= 13 ? ByteHelper.ByteArrayToInt(payload, 4) : -1;
                    Dictionary<int, byte[]> items = LockPackets.AccessesOf(this.accessesByPhone, phone);
                    if (items.Count == 0)
                    {
                        this.Send(command, StatusLoginError);
                        return;
                    }
                    // The lock challenges with one of the phone's access items, chosen at random.
                    KeyValuePair<int, byte[]> challenged = items.ElementAt(this.random.Next(items.Count));
                    this.challengedAccess = challenged.Value;
                    this.Send(command, StatusOk, (byte)challenged.Key);
                    return;
                case Authenticate:
                    this.authenticated = this.challengedAccess != null && payload.SequenceEqual(this.challengedAccess);
                    this.Send(command, this.authenticated ? StatusOk : StatusAccessNotFound);
                    return;
                case BlocklistTimestamp:
                    this.Send(command, StatusOk, BitConverter.GetBytes(this.blocklistVersion));
                    return;
            }
            if (!this.authenticated)
            {
                this.Send(command, StatusLoginError);
                return;
            }
            switch (command)
            {
                case ControlLock:
                    // The command is taken, then the engine runs and the lock tells how it went (1: done).
                    this.Send(command, StatusOk);
                    if (payload.Length > 0 && payload[0] == 1)
                        this.unlockings++;
                    else
                        this.lockings++;
                    this.battery = Math.Max(0, this.battery - 1);
                    this.Send((byte)(command | 0x80), StatusOk, 1);
                    return;
                case Registration:
                    this.Send(command, StatusOk);
                    return;
                case GetParameters:
                    this.Send(command, StatusOk, this.parameters);
                    return;
                case SetParameters:
                    if (payload.Length != ParameterBlockLength)
                    {
                        this.Send(command, StatusInvalidParameter);
                        return;
                    }
                    this.parameters = payload;
                    this.Send(command, StatusOk);
                    return;
                case DoReference:
                    // The engine drives to both ends at the movement scale given, then back.
                    if (payload.Length != 1 || payload[0] == 0)
                    {
                        this.Send(command, StatusInvalidParameter);
                        return;
                    }
                    this.lockings++;
                    this.unlockings++;
                    this.battery = Math.Max(0, this.battery - 2);
                    this.Send(command, StatusOk);
                    return;
                case FactoryReset:
                    this.parameters = this.FactoryParameters();
                    this.unlockings = this.lockings = this.connections = 0;
                    this.authenticated = false;
                    this.challengedAccess = null;
                    this.Send(command, StatusOk);
                    return;
                case GetBootloaderVersion:
                    this.Send(command, StatusOk, (byte)this.bootloaderVersion[0], (byte)this.bootloaderVersion[1], (byte)this.bootloaderVersion[2]);
                    return;
                case Bootload:
                case BootloadBle:
                    // The lock restarts in its bootloader, which takes the firmware records.
                    this.Send(command, StatusOk);
                    this.authenticated = false;
                    this.bootMode = true;
                    this.firmwareRecords.Clear();
                    return;
                case GetProperties:
                    byte[] properties = new byte[16];
                    properties[0] = 1;
                    properties[3] = (byte)this.softwareVersion[2];
                    properties[4] = (byte)this.softwareVersion[1];
                    properties[5] = (byte)this.softwareVersion[0];
                    properties[13] = (byte)this.bootloaderVersion[0];
                    properties[14] = (byte)this.bootloaderVersion[1];
                    properties[15] = (byte)this.bootloaderVersion[2];
                    this.Send(command, StatusOk, properties);
                    return;
                case GetLockData:
                    byte[] data = new byte[16];
                    data[0] = 1;
                    data[1] = (byte)Math.Min(255, this.battery + 1);
                    data[2] = (byte)this.battery;
                    this.Send(command, StatusOk, data);
                    return;
                case GetCounters:
                    byte[] counters = new byte[13];
                    counters[1] = (byte)this.unlockings;
                    counters[2] = (byte)(this.unlockings >> 8);
                    counters[3] = (byte)this.lockings;
                    counters[4] = (byte)(this.lockings >> 8);
                    counters[9] = (byte)this.connections;
                    counters[10] = (byte)(this.connections >> 8);
                    this.Send(command, StatusOk, counters);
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

        /// <summary>A new lock's parameter block: format version 1, and whether it runs on battery.</summary>
        private byte[] FactoryParameters()
        {
            byte[] block = new byte[ParameterBlockLength];
            block[0] = 1;
            block[ParameterBatteryPowered] = (byte)(this.batteryPowered ? 1 : 0);
            return block;
        }

        /// <summary>
        /// The bootloader: each Intel HEX record (a text line) is answered 'K' when its checksum holds,
        /// else 'E'; the end-of-file record installs the image, whose first bytes give its version, and
        /// the lock starts its application again.
        /// </summary>
        private void Bootloader()
        {
            byte[] buffer = this.received.ToArray();
            int end;
            while ((end = Array.IndexOf(buffer, (byte)'\n')) >= 0)
            {
                string record = System.Text.Encoding.ASCII.GetString(buffer, 0, end).Trim();
                buffer = buffer.Skip(end + 1).ToArray();
                byte[] bytes = record.StartsWith(":") && record.Length % 2 == 1 && record.Length >= 11 && record.Skip(1).All(Uri.IsHexDigit)
                    ? Enumerable.Range(0, record.Length / 2).Select(i => Convert.ToByte(record.Substring(1 + 2 * i, 2), 16)).ToArray() : null;
                bool valid = bytes != null && bytes.Length == bytes[0] + 5 && bytes.Sum(b => b) % 256 == 0;
                if (valid)
                    this.firmwareRecords.Add(bytes);
                this.SendRaw(valid ? (byte)'K' : (byte)'E');
                if (valid && bytes[3] == 1)
                {
                    // The image starts with its version (major, minor, revision) at address 0.
                    byte[] head = this.firmwareRecords.FirstOrDefault(r => r[3] == 0 && r[1] == 0 && r[2] == 0 && r[0] >= 3);
                    if (head != null)
                        this.softwareVersion = new int[] { head[4], head[5], head[6] };
                    this.bootMode = false;
                }
            }
            this.received.SetLength(0);
            this.received.Write(buffer, 0, buffer.Length);
        }

        /// <summary>
        /// A packet from the lock: a new challenge in its head, the status, then the data. Packets go
        /// out in order, each some milliseconds after the one before, as the lock takes time to act.
        /// </summary>
        private void Send(byte command, byte status, params byte[] data)
        {
            int length = 6 + 1 + data.Length + 2;
            byte[] head = { command, (byte)(length & 0xFF), (byte)(length >> 8), (byte)this.random.Next(256), (byte)this.random.Next(256), (byte)this.random.Next(256) };
            this.SendRaw(LockPackets.Packet(head, new[] { status }.Concat(data).ToArray()));
        }

        /// <summary>Bytes from the lock, in order after what it sent before.</summary>
        private void SendRaw(params byte[] packet)
        {
            this.answers = this.answers.ContinueWith(_ =>
            {
                Thread.Sleep(20);
                this.Notify(UUID.FromString(ServiceUuid), UUID.FromString(CommandCharacteristicUuid), packet);
            });
        }
    }
}
