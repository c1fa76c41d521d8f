// Stands in for a Harald door lock of the backend's seed within Bluetooth range: a classic Bluetooth device answering the Harald lock protocol on its serial port (RFCOMM), and its bootloader.
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using System.Text;
using System.Threading;
using Android.Bluetooth;
using Java.Util;
using Newtonsoft.Json.Linq;
using SharedCore.Helpers;

namespace AndroidHost
{
    /// <summary>
    /// A Harald lock in range (host option --lock-in-range): found by classic discovery (no
    /// particular device class), it takes one link at a time on the serial port profile. Every PDU
    /// after the first of a link must answer the lock's last challenge (a code of both devices'
    /// addresses and the challenge). It lets in the phones its key list names; any other phone may
    /// answer a passthru challenge, online (the backend's HMAC with the lock's secret) or offline (the
    /// seed's offline passthru for the phone). It keeps an EEPROM (parameters, EE data with counters,
    /// battery and version, the key-list table and two key-list areas, a log), a clock, and on request
    /// restarts into its bootloader, which takes a PIC's flash pages and installs the image.
    /// </summary>
    public sealed class SimulatedHaraldLock : SimulatedBluetoothDevice
    {
        public const string SerialPortUuid = "00001101-0000-1000-8000-00805f9b34fb";
        private const byte Ack = 0x80, Nack = 0x7F;
        private const byte SwVersion = 0x11, Login = 0x19, SetTime = 0x1D, GetParameter = 0x2F, WriteMem = 0x36, ReadMem = 0x37, Heartbeat = 0x42,
            KeylistCommit = 0x43, Logout = 0x44, Bootloader = 0x45, ControlLockDelayed = 0x46, PassthruOfflineReq = 0x47, PassthruChallenge = 0x48, PassthruResponse = 0x49;
        private const int Parameters = 0x80, EeData = 0xC0, KeyListTable = 342, KeyListA = 0x400, KeyListB = 0x800, Log = 0x3800, LogLength = 864;
        /// <summary>EE data: battery before and after, version major and minor, unlockings, lockings, logins.</summary>
        private const int BatteryBefore = 1, BatteryAfter = 2, VersionMajor = 3, VersionMinor = 4, Unlockings = 6, Lockings = 8, Logins = 10;

        private readonly byte[] memory = new byte[0x4000];
        private readonly string passthruSecret;
        private readonly Dictionary<string, string> devicesByAddress;
        private readonly Dictionary<string, byte[]> offlinePassthruByDevice;
        private readonly Random random = new Random();
        private readonly object gate = new object();
        private Link link;
        private byte[] lastChallenge;
        private byte[] phone;
        private byte[] passthruChallenge;
        private bool loggedIn, bootMode;
        private int logRecords;
        private readonly List<byte[]> firmwareRecords = new List<byte[]>();

        public SimulatedHaraldLock(string address, string serialNumber, int[] softwareVersion, string passthruSecret, Dictionary<string, string> devicesByAddress, Dictionary<string, byte[]> offlinePassthruByDevice)
            : base(address, serialNumber)
        {
            this.passthruSecret = passthruSecret;
            this.devicesByAddress = devicesByAddress;
            this.offlinePassthruByDevice = offlinePassthruByDevice;
            this.Advertises = false;
            this.ClassicDeviceClass = MajorDeviceClass.Uncategorized;
            this.memory[Parameters] = 1;
            this.memory[EeData + BatteryBefore] = 200;
            this.memory[EeData + BatteryAfter] = 195;
            this.memory[EeData + VersionMajor] = (byte)softwareVersion[0];
            this.memory[EeData + VersionMinor] = (byte)softwareVersion[1];
            // The key-list table: the active list's address, then where a new list is written. A new lock's list is empty.
            this.Store(KeyListTable, ByteHelper.ShortToByteArray(KeyListA).Concat(ByteHelper.ShortToByteArray(KeyListB)).ToArray());
            this.RfcommHandler = uuid => uuid.ToString() == SerialPortUuid ? this.Connect() : null;
        }

        public static SimulatedHaraldLock FromSeed(JObject seed, string lockId)
        {
            JToken lockEntry = LockPackets.SeedLock(seed, lockId);
            if ((string)lockEntry["Protocol"] != "0")
                throw new ArgumentException($"Lock {lockId} does not speak the Harald protocol");
            Dictionary<string, string> devices = seed["Devices"].Where(d => !string.IsNullOrEmpty((string)d["BluetoothAddress"]))
                .ToDictionary(d => ((string)d["BluetoothAddress"]).Replace(":", string.Empty).ToUpperInvariant(), d => (string)d["Id"]);
            Dictionary<string, byte[]> offline = seed["KeyFiles"].Where(k => (string)k["LockId"] == lockId && k["Passthru"]?.Type == JTokenType.Object)
                .ToDictionary(k => (string)k["DeviceId"], k => Convert.FromBase64String((string)k["Passthru"]["Content"]));
            return new SimulatedHaraldLock((string)lockEntry["BluetoothAddress"], (string)lockEntry["SerialNumber"], LockPackets.SeedVersion(lockEntry["SoftwareVersion"]),
                (string)lockEntry["Backend"]["PassthruSecret"], devices, offline);
        }

        /// <summary>A new link on the serial port: the lock starts without a challenge, logged out.</summary>
        private Stream Connect()
        {
            lock (this.gate)
            {
                this.link?.Close();
                this.link = new Link(this);
                this.lastChallenge = null;
                this.phone = null;
                this.loggedIn = false;
                return this.link;
            }
        }

        private void Store(int address, byte[] data) => Buffer.BlockCopy(data, 0, this.memory, address, data.Length);

        private byte[] Load(int address, int length) => this.memory.Skip(address).Take(length).ToArray();

        /// <summary>What the phone sent on the link, whole PDUs answered.</summary>
        private void Received(MemoryStream received)
        {
            lock (this.gate)
            {
                byte[] buffer = received.ToArray();
                if (this.bootMode)
                {
                    buffer = this.BootloaderReceived(buffer);
                }
                else
                {
                    while (buffer.Length >= 8 && buffer.Length >= (buffer[1] | buffer[2] << 8))
                    {
                        int length = buffer[1] | buffer[2] << 8;
                        if (length >= 8 && (byte)buffer.Take(7).Sum(b => b) == buffer[7])
                            this.Answer(buffer[0], buffer.Skip(3).Take(4).ToArray(), buffer.Skip(8).Take(length - 8).ToArray());
                        buffer = length >= 8 ? buffer.Skip(length).ToArray() : new byte[0];
                    }
                }
                received.SetLength(0);
                received.Write(buffer, 0, buffer.Length);
            }
        }

        /// <summary>The code both ends compute from the phone's and the lock's addresses and the challenge's last two bytes.</summary>
        private byte[] ChallengeCode(byte[] challenge)
        {
            byte[] lockAddress = ByteHelper.HexStringToByteArray(this.Address.Replace(":", string.Empty));
            byte[] seedBase = this.phone.Skip(2).Take(4).Concat(lockAddress.Skip(2).Take(4)).Concat(new[] { challenge[2], challenge[3] }).ToArray();
            int code = 0;
            for (int j = 0; j < seedBase.Length; j++)
                code = seedBase[j] + code + seedBase[j] * seedBase[j] * (j + 9) * (j + 7);
            return BitConverter.GetBytes(code);
        }

        private void Answer(byte command, byte[] challengeResponse, byte[] payload)
        {
            if (command == Login)
            {
                this.phone = payload.Take(6).ToArray();
                this.loggedIn = this.KeyList().Any(member => member.SequenceEqual(this.phone));
                this.passthruChallenge = null;
                if (this.loggedIn)
                    this.Count(Logins);
                this.Send(this.loggedIn ? Ack : Nack, command);
                return;
            }
            if (command == Bootloader)
            {
                // The lock restarts in its bootloader at any phone's request: the link drops.
                this.Send(Ack, command);
                this.bootMode = true;
                this.firmwareRecords.Clear();
                this.link?.CloseAfterSent();
                return;
            }
            if (this.phone == null || this.lastChallenge == null || !challengeResponse.SequenceEqual(this.ChallengeCode(this.lastChallenge)))
            {
                this.Send(Nack, command);
                return;
            }
            switch (command)
            {
                case PassthruChallenge:
                    this.passthruChallenge = new byte[8];
                    this.random.NextBytes(this.passthruChallenge);
                    this.Send(Ack, command, this.passthruChallenge);
                    return;
                case PassthruResponse:
                    this.loggedIn = this.passthruChallenge != null && this.PassthruAccepted(payload);
                    this.passthruChallenge = null;
                    if (this.loggedIn)
                        this.Count(Logins);
                    this.Send(this.loggedIn ? Ack : Nack, command);
                    return;
            }
            if (!this.loggedIn)
            {
                this.Send(Nack, command);
                return;
            }
            switch (command)
            {
                case SetTime:
                    this.Send(payload.Length == 6 && payload[1] is >= 1 and <= 12 ? Ack : Nack, command);
                    return;
                case SwVersion:
                    this.Send(Ack, command, Encoding.ASCII.GetBytes($"v{this.memory[EeData + VersionMajor]}.{this.memory[EeData + VersionMinor]}"));
                    return;
                case ReadMem:
                case WriteMem:
                    int length = payload.Length >= 5 ? payload[1] | payload[2] << 8 : -1, address = payload.Length >= 5 ? payload[3] | payload[4] << 8 : -1;
                    if (length < 0 || address + length > this.memory.Length || (command == WriteMem && payload.Length != 5 + length))
                    {
                        this.Send(Nack, command);
                        return;
                    }
                    if (command == WriteMem)
                    {
                        this.Store(address, payload.Skip(5).ToArray());
                        this.Send(Ack, command);
                    }
                    else
                        this.Send(Ack, command, this.Load(address, length));
                    return;
                case KeylistCommit:
                    // The list written becomes the active one; the next is written where the old one was.
                    byte[] table = this.Load(KeyListTable, 4);
                    this.Store(KeyListTable, table.Skip(2).Concat(table.Take(2)).ToArray());
                    this.Send(Ack, command);
                    return;
                case ControlLockDelayed:
                    if (payload.Length != 1 || payload[0] > 1)
                    {
                        this.Send(Nack, command);
                        return;
                    }
                    this.Count(payload[0] == 0 ? Unlockings : Lockings);
                    this.memory[EeData + BatteryBefore] = this.memory[EeData + BatteryAfter];
                    this.memory[EeData + BatteryAfter] = (byte)Math.Max(0, this.memory[EeData + BatteryAfter] - 1);
                    this.Record(payload[0]);
                    this.Send(Ack, command);
                    return;
                case PassthruOfflineReq:
                    // The seeds the lock derives offline passthrus from: the hash of its secret.
                    this.Send(Ack, command, SHA256.HashData(Encoding.UTF8.GetBytes(this.passthruSecret)).Take(16).ToArray());
                    return;
                case GetParameter:
                    this.Send(payload.Length == 1 ? Ack : Nack, command, this.Load(Parameters, 64));
                    return;
                case Heartbeat:
                case Logout:
                    this.loggedIn = command != Logout;
                    this.Send(Ack, command);
                    return;
                default:
                    this.Send(Nack, command);
                    return;
            }
        }

        /// <summary>The members of the active key list: six-byte device ids after its ten-byte header.</summary>
        private IEnumerable<byte[]> KeyList()
        {
            int address = ByteHelper.ByteArrayToShort(this.memory, KeyListTable);
            int members = this.memory[address + 6];
            return Enumerable.Range(0, members).Select(i => this.Load(address + 10 + 6 * i, 6));
        }

        private bool PassthruAccepted(byte[] response)
        {
            if (!this.devicesByAddress.TryGetValue(BitConverter.ToString(this.phone).Replace("-", string.Empty), out string device))
                return false;
            string online = Convert.ToBase64String(HMACSHA256.HashData(Encoding.UTF8.GetBytes(this.passthruSecret), Encoding.UTF8.GetBytes(Convert.ToBase64String(this.passthruChallenge) + ":" + device)));
            return Convert.ToBase64String(response) == online
                || (this.offlinePassthruByDevice.TryGetValue(device, out byte[] offline) && response.SequenceEqual(offline));
        }

        private void Count(int counter)
        {
            int address = EeData + counter;
            this.Store(address, ByteHelper.ShortToByteArray((short)(ByteHelper.ByteArrayToShort(this.memory, address) + 1)));
        }

        /// <summary>A log record of four bytes (the operation, then the phone's last three address bytes), in a ring.</summary>
        private void Record(int operation)
        {
            this.Store(Log + this.logRecords % (LogLength / 4) * 4, new[] { (byte)operation }.Concat(this.phone.Skip(3)).ToArray());
            this.logRecords++;
        }

        /// <summary>A PDU from the lock: status, length, a new challenge, checksum, the command answered and its data.</summary>
        private void Send(byte status, byte command, params byte[] data)
        {
            int length = 9 + data.Length;
            byte[] challenge = new byte[4];
            this.random.NextBytes(challenge);
            this.lastChallenge = challenge;
            byte[] pdu = new byte[] { status, (byte)(length & 0xFF), (byte)(length >> 8) }.Concat(challenge).ToArray();
            pdu = pdu.Append((byte)pdu.Sum(b => b)).Append(command).Concat(data).ToArray();
            this.link?.Deliver(pdu);
        }

        /// <summary>
        /// The bootloader (a PIC's): 0xAA asks its size (two bytes, high first), 0xC1 starts it ('K'),
        /// and each record of a flash page (0, address high and low, 64, the page, a checksum that
        /// makes the record's sum 0) is written and answered 'K', or 'E' when the sum does not hold.
        /// When the pages stop coming, or the link drops, the lock starts the image it took, whose
        /// version is in bytes 8 and 9 of its first page.
        /// </summary>
        private byte[] BootloaderReceived(byte[] buffer)
        {
            while (buffer.Length > 0)
            {
                if (buffer[0] == 0xAA || buffer[0] == 0xC1)
                {
                    this.link?.Deliver(buffer[0] == 0xAA ? new byte[] { 0x02, 0x48 } : new[] { (byte)'K' });
                    buffer = buffer.Skip(1).ToArray();
                    continue;
                }
                if (buffer.Length < 4 || buffer.Length < buffer[3] + 5)
                    break;
                byte[] record = buffer.Take(buffer[3] + 5).ToArray();
                buffer = buffer.Skip(record.Length).ToArray();
                bool valid = record[0] == 0 && record.Sum(b => b) % 256 == 0;
                if (valid)
                    this.firmwareRecords.Add(record);
                this.link?.Deliver(valid ? (byte)'K' : (byte)'E');
                // Two seconds without a further page end the transfer: the image starts and the link drops.
                int taken = this.firmwareRecords.Count;
                System.Threading.Tasks.Task.Delay(2000).ContinueWith(_ =>
                {
                    lock (this.gate)
                    {
                        if (this.bootMode && this.firmwareRecords.Count == taken)
                        {
                            this.StartImage();
                            this.link?.CloseAfterSent();
                        }
                    }
                });
            }
            return buffer;
        }

        /// <summary>The phone closed the link: in the bootloader, the image it took (if any) runs.</summary>
        private void Closed(Link closed)
        {
            lock (this.gate)
            {
                if (closed == this.link && this.bootMode)
                    this.StartImage();
            }
        }

        private void StartImage()
        {
            byte[] first = this.firmwareRecords.FirstOrDefault(r => r[1] == 0 && r[2] == 0 && r[3] >= 10);
            if (first != null)
            {
                this.memory[EeData + VersionMajor] = first[4 + 8];
                this.memory[EeData + VersionMinor] = first[4 + 9];
            }
            if (this.firmwareRecords.Count > 0)
                this.bootMode = false;
            this.firmwareRecords.Clear();
        }

        /// <summary>The serial-port link as the phone's socket sees it: what it writes reaches the lock, what the lock sends it reads.</summary>
        private sealed class Link : SerialLink
        {
            private readonly SimulatedHaraldLock owner;
            private readonly MemoryStream received = new MemoryStream();

            public Link(SimulatedHaraldLock owner)
            {
                this.owner = owner;
            }

            public override void Write(byte[] buffer, int offset, int count)
            {
                this.received.Write(buffer, offset, count);
                this.owner.Received(this.received);
            }

            protected override void OnClosed() => this.owner.Closed(this);
        }
    }
}
