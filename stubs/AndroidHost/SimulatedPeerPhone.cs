// Stands in for a colleague's phone that needs help (Help a friend): it connects to the helping phone over Bluetooth and asks it for its own address.
using System;
using System.Collections.Concurrent;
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
    /// A phone in range that needs help (host option --peer-phone): once the app's phone is
    /// discoverable and listens for Help a friend, it connects and sends a WHOAMI request (the peer
    /// protocol: request, type, length, status, payload, CRC-16), then reads the answer, which names
    /// its own Bluetooth address as the helping phone sees it, and leaves. What it was told is queued
    /// for the host to show.
    /// </summary>
    public sealed class SimulatedPeerPhone : SimulatedBluetoothDevice
    {
        public const string HelpFriendUuid = "b1876fd9-05de-4d0d-a931-605fe11fe8b8";
        private const byte WhoAmI = 1, Request = 0, Response = 1, Success = 0;

        public SimulatedPeerPhone(string address, string name) : base(address, name)
        {
            this.Advertises = false;
            this.ClassicDeviceClass = MajorDeviceClass.Phone;
        }

        /// <summary>What the phone was told, for the host's output.</summary>
        public static ConcurrentQueue<string> Told { get; } = new ConcurrentQueue<string>();

        public static SimulatedPeerPhone FromSeed(JObject seed, string deviceId)
        {
            JToken device = seed["Devices"].FirstOrDefault(d => (string)d["Id"] == deviceId && !string.IsNullOrEmpty((string)d["BluetoothAddress"]))
                ?? throw new ArgumentException($"The backend's seed has no phone {deviceId} with a Bluetooth address");
            return new SimulatedPeerPhone((string)device["BluetoothAddress"], (string)device["Name"]);
        }

        /// <summary>Waits for the helping phone to become discoverable and listen, then asks it once.</summary>
        public void Start()
        {
            Task.Run(() =>
            {
                while (true)
                {
                    Thread.Sleep(200);
                    if (BluetoothAdapter.DefaultAdapter.ScanMode != ScanMode.ConnectableDiscoverable)
                        continue;
                    PeerLink link = new PeerLink();
                    if (!this.ConnectRfcomm(UUID.FromString(HelpFriendUuid), link))
                        continue;
                    byte[] request = { WhoAmI, Request, 6, 0 };
                    int crc = ByteHelper.CalculateCRC16(request, request.Length);
                    link.Deliver(request.Concat(new[] { (byte)crc, (byte)(crc >> 8) }).ToArray());
                    byte[] answer = link.FromApp(TimeSpan.FromSeconds(10));
                    bool valid = answer != null && answer.Length >= 7 && answer[0] == WhoAmI && answer[1] == Response && answer[4] == Success
                        && ByteHelper.CalculateCRC16(answer, answer.Length - 2) == (answer[answer.Length - 2] | answer[answer.Length - 1] << 8);
                    Told.Enqueue(valid
                        ? $"peer phone {this.Address}: told its address {Encoding.UTF8.GetString(answer, 5, answer.Length - 7)}"
                        : $"peer phone {this.Address}: no answer to WHOAMI");
                    link.Close();
                    return;
                }
            });
        }

        /// <summary>The RFCOMM link as the app's socket sees it: what the app writes the peer reads, and the other way round.</summary>
        private sealed class PeerLink : SerialLink
        {
            private readonly BlockingCollection<byte> fromApp = new BlockingCollection<byte>();

            /// <summary>One packet from the app (its length is in bytes 2 and 3), or null on timeout.</summary>
            public byte[] FromApp(TimeSpan timeout)
            {
                MemoryStream packet = new MemoryStream();
                DateTime deadline = DateTime.UtcNow + timeout;
                while (packet.Length < 4 || packet.Length < (packet.GetBuffer()[2] | packet.GetBuffer()[3] << 8))
                {
                    if (!this.fromApp.TryTake(out byte b, deadline - DateTime.UtcNow < TimeSpan.Zero ? TimeSpan.Zero : deadline - DateTime.UtcNow))
                        return null;
                    packet.WriteByte(b);
                }
                return packet.ToArray();
            }

            public override void Write(byte[] buffer, int offset, int count)
            {
                for (int i = 0; i < count; i++)
                    this.fromApp.Add(buffer[offset + i]);
            }
        }
    }
}
