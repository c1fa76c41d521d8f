// Stands in for the firmware update service (SMP, McuMgr over BLE) of a simulated Gunhild lock and the MCUboot bootloader behind it.
using System;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using System.Threading.Tasks;
using Android.Bluetooth;
using Java.Util;
using PeterO.Cbor;

namespace AndroidHost
{
    /// <summary>
    /// The lock's SMP service, opened on the lock's request. It answers McuMgr requests (an 8-byte
    /// header, then a CBOR map): the image state (read, test, confirm), the image upload into the
    /// second slot and a reset. An uploaded image counts once its SHA-256 matches the hash its TLV
    /// carries; a reset with an image under test swaps it into the first slot, where it runs
    /// unconfirmed until it is confirmed, and the lock tells the image's version as its firmware.
    /// </summary>
    public sealed class SimulatedSmpServer
    {
        public const string ServiceUuid = "8d53dc1d-1db7-4cd3-868b-8a527460aa84";
        public const string CharacteristicUuid = "da2e7828-fbce-4e01-ae9e-261174997c48";
        private const string ClientConfigurationUuid = "00002902-0000-1000-8000-00805f9b34fb";
        private const int OpRead = 0, OpWrite = 2, GroupDefault = 0, GroupImage = 1, IdState = 0, IdUpload = 1, IdReset = 5;
        private const int RcOk = 0, RcUnknown = 1, RcInvalidValue = 3, RcNotSupported = 8;
        private const uint ImageMagic = 0x96f3b83d;

        private readonly SimulatedGunhildLock owner;
        private readonly MemoryStream received = new MemoryStream();
        private Slot primary;
        private Slot secondary;
        private byte[] upload;

        public SimulatedSmpServer(SimulatedGunhildLock owner, int[] version)
        {
            this.owner = owner;
            // The running image: its hash stands for its content, which the lock does not hand out.
            this.primary = new Slot { Version = version, Hash = SHA256.HashData(System.Text.Encoding.UTF8.GetBytes("firmware " + string.Join(".", version))), Confirmed = true };
        }

        private sealed class Slot
        {
            public int[] Version;
            public byte[] Hash;
            public bool Pending, Confirmed;
        }

        /// <summary>Adds the service to the lock's GATT table, as the lock does when asked to.</summary>
        public void Open()
        {
            if (this.owner.GattServices.Any(s => s.Uuid.ToString() == ServiceUuid))
                return;
            BluetoothGattService service = new BluetoothGattService(UUID.FromString(ServiceUuid), GattServiceType.Primary);
            BluetoothGattCharacteristic smp = new BluetoothGattCharacteristic(UUID.FromString(CharacteristicUuid), GattProperty.WriteNoResponse | GattProperty.Notify, GattPermission.Write);
            smp.AddDescriptor(new BluetoothGattDescriptor(UUID.FromString(ClientConfigurationUuid), GattDescriptorPermission.Read | GattDescriptorPermission.Write));
            service.AddCharacteristic(smp);
            this.owner.GattServices.Add(service);
        }

        /// <summary>A new link: what was half sent is dropped (an upload goes on where it stopped).</summary>
        public void Reset()
        {
            this.received.SetLength(0);
        }

        public GattStatus Write(byte[] value)
        {
            this.received.Write(value, 0, value.Length);
            byte[] buffer = this.received.ToArray();
            while (buffer.Length >= 8 && buffer.Length >= 8 + (buffer[2] << 8 | buffer[3]))
            {
                int length = 8 + (buffer[2] << 8 | buffer[3]);
                this.Answer(buffer.Take(8).ToArray(), buffer.Skip(8).Take(length - 8).ToArray());
                buffer = buffer.Skip(length).ToArray();
            }
            this.received.SetLength(0);
            this.received.Write(buffer, 0, buffer.Length);
            return GattStatus.Success;
        }

        private void Answer(byte[] header, byte[] body)
        {
            int op = header[0], group = header[4] << 8 | header[5], id = header[7];
            CBORObject request = body.Length > 0 ? CBORObject.DecodeFromBytes(body) : CBORObject.NewMap();
            CBORObject answer = CBORObject.NewMap();
            bool reset = false;
            if (group == GroupImage && id == IdState && op == OpRead)
                this.AddImages(answer);
            else if (group == GroupImage && id == IdState && op == OpWrite)
            {
                byte[] hash = request["hash"]?.GetByteString();
                bool confirm = request["confirm"]?.AsBoolean() ?? false;
                if (confirm && (hash == null || hash.SequenceEqual(this.primary.Hash)))
                    this.primary.Confirmed = true;
                else if (!confirm && hash != null && this.secondary != null && hash.SequenceEqual(this.secondary.Hash))
                    this.secondary.Pending = true;
                else
                    answer.Add("rc", RcInvalidValue);
                this.AddImages(answer);
            }
            else if (group == GroupImage && id == IdUpload && op == OpWrite)
                this.Upload(request, answer);
            else if (group == GroupDefault && id == IdReset && op == OpWrite)
                reset = true;
            else
                answer.Add("rc", RcNotSupported);
            byte[] payload = answer.EncodeToBytes();
            byte[] response = new byte[] { (byte)(op + 1), 0, (byte)(payload.Length >> 8), (byte)payload.Length, header[4], header[5], header[6], header[7] }.Concat(payload).ToArray();
            this.owner.SendInOrder(() => this.owner.Notify(UUID.FromString(ServiceUuid), UUID.FromString(CharacteristicUuid), response));
            if (reset)
                this.owner.SendInOrder(() => Task.Delay(200).ContinueWith(_ => this.Restart()));
        }

        private void Upload(CBORObject request, CBORObject answer)
        {
            byte[] data = request["data"]?.GetByteString();
            int offset = request["off"]?.AsInt32Value() ?? -1;
            if (offset == 0 && request["len"] != null)
            {
                this.upload = new byte[request["len"].AsInt32Value()];
                this.secondary = null;
            }
            if (data == null || this.upload == null || offset < 0 || offset + data.Length > this.upload.Length)
            {
                answer.Add("rc", RcInvalidValue);
                return;
            }
            Buffer.BlockCopy(data, 0, this.upload, offset, data.Length);
            int next = offset + data.Length;
            if (next == this.upload.Length)
            {
                this.secondary = Image(this.upload);
                this.upload = null;
                if (this.secondary == null)
                {
                    answer.Add("rc", RcUnknown);
                    return;
                }
            }
            answer.Add("rc", RcOk);
            answer.Add("off", next);
        }

        /// <summary>An MCUboot image: header (magic, sizes, version), body, then TLVs with the SHA-256 of header and body; null when it does not hold.</summary>
        private static Slot Image(byte[] image)
        {
            if (image.Length < 32 || BitConverter.ToUInt32(image, 0) != ImageMagic)
                return null;
            int headerSize = BitConverter.ToUInt16(image, 8), protectedSize = BitConverter.ToUInt16(image, 10);
            int bodyEnd = headerSize + BitConverter.ToInt32(image, 12);
            int tlv = bodyEnd + protectedSize;
            if (tlv + 4 > image.Length || BitConverter.ToUInt16(image, tlv) != 0x6907)
                return null;
            byte[] hash = SHA256.HashData(image.AsSpan(0, bodyEnd + protectedSize));
            for (int entry = tlv + 4; entry + 4 <= Math.Min(image.Length, tlv + BitConverter.ToUInt16(image, tlv + 2)); entry += 4 + BitConverter.ToUInt16(image, entry + 2))
            {
                if (image[entry] == 0x10 && BitConverter.ToUInt16(image, entry + 2) == 32)
                    return image.AsSpan(entry + 4, 32).SequenceEqual(hash)
                        ? new Slot { Version = new int[] { image[20], image[21], BitConverter.ToUInt16(image, 22) }, Hash = hash }
                        : null;
            }
            return null;
        }

        private void AddImages(CBORObject answer)
        {
            CBORObject images = CBORObject.NewArray();
            foreach ((Slot slot, int number) in new[] { (this.primary, 0), (this.secondary, 1) }.Where(s => s.Item1 != null))
            {
                CBORObject entry = CBORObject.NewMap();
                entry.Add("slot", number);
                entry.Add("version", string.Join(".", slot.Version));
                entry.Add("hash", slot.Hash);
                entry.Add("bootable", true);
                entry.Add("pending", slot.Pending);
                entry.Add("confirmed", slot.Confirmed);
                entry.Add("active", number == 0);
                entry.Add("permanent", false);
                images.Add(entry);
            }
            answer.Add("images", images);
        }

        /// <summary>
        /// The lock restarts: an image under test is swapped into the first slot and runs unconfirmed;
        /// an unconfirmed running image is swapped back. The SMP service closes and the links drop.
        /// </summary>
        private void Restart()
        {
            if (this.secondary != null && this.secondary.Pending)
            {
                Slot running = this.primary;
                this.primary = this.secondary;
                this.primary.Pending = false;
                this.primary.Confirmed = false;
                this.secondary = running;
            }
            else if (!this.primary.Confirmed && this.secondary != null)
            {
                (this.primary, this.secondary) = (this.secondary, this.primary);
                this.primary.Confirmed = true;
            }
            this.owner.FirmwareVersion = this.primary.Version;
            this.owner.GattServices.Remove(this.owner.GattServices.First(s => s.Uuid.ToString() == ServiceUuid));
            this.owner.DisconnectClients();
        }
    }
}
