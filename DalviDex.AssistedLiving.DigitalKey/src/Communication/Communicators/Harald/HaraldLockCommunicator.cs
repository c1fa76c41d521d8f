/*
 * Drives the Harald lock through HaraldLockProtocol.Inquire, building each command frame byte by
 * byte. Most operations read or write the lock's memory through ReadFromMemory and WriteToMemory,
 * which share a 5-byte header of a zero byte, the length and the address. Key files follow a fixed
 * order. ReadKeyFileHeader resolves the header through a pointer table and stores the write
 * address. ShouldUpdateKeyFileInLock decides from the header whether an upload is needed.
 * SendKeyfile uploads to the stored address in 1000-byte chunks, and CommitKeyfile finishes the
 * upload. The key file version read from the header is cached in a field shared by
 * GetKeyFileVersion and ShouldUpdateKeyFileInLock.
 */
using System;
using System.Text;
using System.Threading.Tasks;
using SharedCore.Logging;
using SharedCore.Settings;
using SharedCore.Helpers;
using SharedCore.Time;
using DalviDex.Bluetooth.Transport;
using DalviDex.AssistedLiving.DigitalKey.Exceptions;
using DalviDex.AssistedLiving.DigitalKey.Communication.Protocols.Harald;

namespace DalviDex.AssistedLiving.DigitalKey.Communication.Communicators.Harald
{
    /// <summary>
    /// Communicator for using in the Harald lock
    /// </summary>
    internal class HaraldLockCommunicator : AbstractCommunicator<HaraldLockProtocol>
    {
        //// Members
        private readonly string DEBUG_TAG;

        /// <summary>
        /// Key file write address taken from the pointer table by ReadKeyFileHeader. It stays 0
        /// until that method runs, and SendKeyfile writes from here.
        /// </summary>
        private int writeAddress = 0;
        /// <summary>
        /// Cached key file version; 0 means not yet known.
        /// </summary>
        private int lockKeyFileVersion = 0;

        #region Constructor

        public HaraldLockCommunicator(AbstractTransport transport, ISettingsManager settings)
            : base(new HaraldLockProtocol(transport, settings))
        {
            DEBUG_TAG = $"{Id} - {nameof(HaraldLockCommunicator)}";
        }

        #endregion

        #region Support-methods

        /// <summary>
        /// A version of 0 is never cached, so a lock reporting 0 is read again on every call. The
        /// short at offset 8 is sign-extended into the int.
        /// </summary>
        public async Task<int> GetKeyFileVersion()
        {
            if (lockKeyFileVersion != 0)
            {
                return lockKeyFileVersion;
            }
            byte[] keyFileHeader = await ReadKeyFileHeader();

            lockKeyFileVersion = keyFileHeader.ByteArrayToShort(8);

            return lockKeyFileVersion;
        }



        #endregion

        #region Commands

        public async Task SetBootMode()
        {
            try
            {
                await Protocol.Inquire(HaraldLockProtocolCommand.PDU_BOOTLOADER, 10);
            }
            catch (DigitalKeyException ex)
            {
                // Switching to the bootloader drops the Bluetooth link, so a lost connection
                // counts as success; any other DigitalKeyException is rethrown.
                if (ex.GetEnumErrorCode() == DigitalKeyErrorCode.BluetoothConnectionLost)
                {
                    Logger.Debug(DEBUG_TAG, $"Ignoring error/exception due to connection loss as this was expected");
                    return;
                }
                else
                {
                    throw;
                }
            }
        }

        /// <summary>
        /// Sends a 16-byte frame: 6 device-id bytes parsed from the hex string, then the user name
        /// cut to 10 characters and padded with '@'. For example, user "anna" fills bytes 6..9 and
        /// puts '@' in bytes 10..15.
        /// </summary>
        public async Task<bool> Login(string user, string btaddr)
        {
            const int USERLEN = 10;
            const int DEVID_LEN = 6;
            int len = user.Length > USERLEN ? USERLEN : user.Length;
            byte[] dev_id;

            try
            {
                // A device id that fails to parse, or does not decode to exactly 6 bytes, becomes
                // six zero bytes instead of failing the login.
                dev_id = ByteHelper.HexStringToByteArray(btaddr);
                if (dev_id.Length != DEVID_LEN)
                {
                    dev_id = new byte[DEVID_LEN];
                }
            }
            catch (Exception)
            {
                dev_id = new byte[DEVID_LEN];
            }

            char[] userName = user.ToCharArray();
            byte[] frame = new byte[16];

            for (int i = 0; i < DEVID_LEN; ++i)
            {
                frame[i] = dev_id[i];
            }

            for (int i = 0; i < len; i++)
            {
                // Each char keeps only its low 8 bits.
                frame[DEVID_LEN + i] = (byte)userName[i];
            }

            for (int i = len; i < USERLEN; i++)
            {
                frame[DEVID_LEN + i] = (byte)'@';
            }

            try
            {
                await Protocol.Inquire(HaraldLockProtocolCommand.PDU_LOGIN, frame, 3);
            }
            catch
            {
                if (Protocol.GetState() == HaraldLockProtocolState.INQUIRY_FAILED)
                {
                    return false;
                }
                else
                {
                    throw;
                }
            }
            return true;
        }

        public async Task Lock()
        {
            // The delayed lock-control command takes one byte: 1 locks and 0 unlocks.
            byte[] data = new byte[] { 0x01 };
            await Protocol.Inquire(HaraldLockProtocolCommand.PDU_CONTROL_LOCK_DELAYED, data);
        }

        public async Task Unlock()
        {
            byte[] data = new byte[] { 0x00 };
            await Protocol.Inquire(HaraldLockProtocolCommand.PDU_CONTROL_LOCK_DELAYED, data);
        }

        public async Task<byte[]> GetSoftwareVersion()
        {
            byte[] responseData = await Protocol.Inquire(HaraldLockProtocolCommand.PDU_SW_VERSION, 3);

            var ver = DecodeVersion(responseData);
            return ver;
        }

        /// <summary>
        /// Returns major, minor and a zero checksum. A one-byte reply means 1.0, and any text that
        /// fails to parse becomes 2.0. Without a "v", IndexOf gives -1, so "3.1" still parses from
        /// index 0 as 3 and 1.
        /// </summary>
        private byte[] DecodeVersion(byte[] ver)
        {
            byte[] returnData = new byte[3];     // Major, Minor, Checksum
            returnData[2] = 0; //checksum is always 0

            string verStr = Encoding.UTF8.GetString(ver, 0, ver.Length);

            if (ver.Length == 1)
            {
                // Old version has no version number set. This device is Version 1
                returnData[0] = 1;
                returnData[1] = 0;
            }
            else
            {
                try
                {
                    int startpos = verStr.IndexOf("v");
                    int dotpos = verStr.IndexOf(".");
                    // Length is dotpos - startpos - 1, the major digits between "v" and the dot;
                    // for "v3.12" it gives "3" and "12".
                    string strMaj = verStr.Substring(startpos + 1, dotpos - startpos - 1);
                    string strMin = verStr.Substring(dotpos + 1);
                    returnData[0] = (byte)short.Parse(strMaj);
                    returnData[1] = (byte)short.Parse(strMin);
                }
                catch (Exception)
                {
                    // parsing failed
                    returnData[0] = 2;
                    returnData[1] = 0;
                }
            }
            return returnData;
        }

        public async Task<byte[]> ReadLogg()
        {
            // Reads the 864-byte log table that starts at 0x3800.
            byte[] result = await ReadFromMemory(0x3800, 864);
            Logger.Debug(DEBUG_TAG, $"Logg table :{result.ByteArrayToString(result.Length)}");
            return result;
        }

        public async Task<byte[]> ReadParameters()
        {
            // The parameter block is 64 bytes at 0x80, which ends exactly where the EE data block
            // at 0xC0 begins.
            byte[] result = await ReadFromMemory(0x80, 64);
            Logger.Debug(DEBUG_TAG, $"Parameters :{result.ByteArrayToString(result.Length)}");
            return result;
        }

        /// <summary>
        /// Uses the dedicated get-parameter command with one selector byte instead of a raw memory
        /// read.
        /// </summary>
        public async Task<byte[]> ReadParameters(HaraldParameterType parametersToRead)
        {
            byte[] data = new byte[] { (byte)parametersToRead };
            byte[] responseData = await Protocol.Inquire(HaraldLockProtocolCommand.PDU_GET_PARAMETER, data);

            return responseData;
        }

        public async Task WriteParameters(byte[] data)
        {
            // Writes the same 64-byte range that ReadParameters reads. data must hold at least 64
            // bytes, or BlockCopy throws.
            await WriteToMemory(0x80, 64, data);
            Logger.Debug(DEBUG_TAG, $"Writinig Parameters :{data.ByteArrayToString(data.Length)}");
        }

        public async Task<byte[]> ReadEEdata()
        {
            byte[] result = await ReadFromMemory(0xC0, 128);
            Logger.Debug(DEBUG_TAG, $"EEData :{result.ByteArrayToString(result.Length)}");
            return result;
        }

        public async Task<byte[]> ReadKeyFileHeader()
        {
            // The 4-byte pointer table at address 342 holds two shorts: where the header can be
            // read, and where a new key file must be written.
            byte[] keyfileTable = await ReadFromMemory(342, 4);
            Logger.Debug(DEBUG_TAG, $"KeyfileTable :{keyfileTable.ByteArrayToString(keyfileTable.Length)}");

            short keyfileAddress = keyfileTable.ByteArrayToShort(0);
            writeAddress = keyfileTable.ByteArrayToShort(2); //only needed when writing
            Logger.Debug(DEBUG_TAG, $"ReadAddress :{keyfileAddress.ToString()}");


            // Reads the 25-byte key file header from the address found in the table.
            byte[] keyfileHeader = await ReadFromMemory(keyfileAddress, 25);
            Logger.Debug(DEBUG_TAG, $"KeyfileHeader :{keyfileHeader.ByteArrayToString(keyfileHeader.Length)}");
            return keyfileHeader;
        }

        /// <summary>
        /// Completes synchronously without I/O. Header fields used: byte 0 is the key list length,
        /// the short at 6 is the header length and the short at 8 is the version, which also
        /// refreshes the cache. The checks run in order: version wrap-around, then passthru, then a
        /// newer phone version, then an empty header. For example, phone 5 against lock 4 returns
        /// true; phone 4 against lock 4 with a non-zero header length and no passthru returns
        /// false.
        /// </summary>
        public Task<bool> ShouldUpdateKeyFileInLock(int versionInPhoneStorage, byte[] keyFileHeader, bool passthruIsUsed)
        {
            short lockKeyfileHeaderLength = keyFileHeader.ByteArrayToShort(6);
            lockKeyFileVersion = keyFileHeader.ByteArrayToShort(8);

            int keyListLength = keyFileHeader[0].ByteToInt();
            if (keyListLength < 6)
            {
                // A version stuck at 255 on a short key list counts as wrap-around and forces an
                // update even though the phone's number may be lower.
                if (lockKeyFileVersion == byte.MaxValue || lockKeyFileVersion == ushort.MaxValue)
                {
                    Logger.Info(DEBUG_TAG, $"Keyfile wrap-around reached in lock");
                    return Task.FromResult(true);
                }
            }
            else if (keyListLength == ushort.MaxValue)
            {
                return Task.FromResult(true);
            }

            Logger.Info(DEBUG_TAG, $"Keyfile versions, Phone: {versionInPhoneStorage}, Lock: {lockKeyFileVersion}");
            if (passthruIsUsed)
            {
                Logger.Info(DEBUG_TAG, "Passthru used, update Keyfile needed.");
                return Task.FromResult(true);
            }

            if (versionInPhoneStorage > lockKeyFileVersion)
            {
                return Task.FromResult(true);
            }

            if (lockKeyfileHeaderLength == 0)
            {
                Logger.Info(DEBUG_TAG, "Empty keyfile in lock");
                return Task.FromResult(true);
            }

            return Task.FromResult(false);
        }

        /// <summary>
        /// Sends six bytes in local time: the year modulo 100, then month, day, hour, minute and
        /// second.
        /// </summary>
        public async Task SetTime()
        {
            byte[] data = new byte[6];
            DateTime time = TimeManager.GetTimeLocal();
            data[0] = (byte)(time.Year % 100);
            data[1] = (byte)time.Month;
            data[2] = (byte)time.Day;
            data[3] = (byte)time.Hour;
            data[4] = (byte)time.Minute;
            data[5] = (byte)time.Second;
            await Protocol.Inquire(HaraldLockProtocolCommand.PDU_SET_TIME, data);
        }

        /// <summary>
        /// Sends a 5+len byte frame: byte 0 is 0, bytes 1-2 hold len and bytes 3-4 hold addr, both
        /// little-endian, then the data. Only the low 16 bits of len and addr are sent; for
        /// example, addr 0x3800 becomes bytes 00 38.
        /// </summary>
        public async Task WriteToMemory(int addr, int len, byte[] data)
        {
            byte[] frame = new byte[5 + len];
            frame[0] = 0;
            frame[1] = (byte)(len & 0xFF);
            frame[2] = (byte)((len & 0xFF00) >> 8);
            frame[3] = (byte)(addr & 0xFF);
            frame[4] = (byte)((addr & 0xFF00) >> 8);
            System.Buffer.BlockCopy(data, 0, frame, 5, len);

            await Protocol.Inquire(HaraldLockProtocolCommand.PDU_WRITE_MEM, frame);
        }

        /// <summary>
        /// Same 5-byte header as WriteToMemory but with no payload; the reply holds the bytes that
        /// were read.
        /// </summary>
        public async Task<byte[]> ReadFromMemory(int addr, int len)
        {
            byte[] frame = new byte[5];
            frame[0] = 0;
            frame[1] = (byte)(len & 0xFF);
            frame[2] = (byte)((len & 0xFF00) >> 8);
            frame[3] = (byte)(addr & 0xFF);
            frame[4] = (byte)((addr & 0xFF00) >> 8);
            return await Protocol.Inquire(HaraldLockProtocolCommand.PDU_READ_MEM, frame);
        }

        /// <summary>
        /// Needs writeAddress from ReadKeyFileHeader first. A 2500-byte file is written as 1000
        /// bytes at writeAddress, 1000 at +1000 and 500 at +2000. An empty file sends nothing.
        /// </summary>
        public async Task SendKeyfile(byte[] fileData)
        {
            int baseAddr = writeAddress;
            const int max_buffer_size = 1000;
            int bytesLeft = fileData.Length;
            int bytesSent = 0;
            while (bytesLeft > 0)
            {
                int bytesToSend;
                if (bytesLeft > max_buffer_size)
                {
                    bytesToSend = max_buffer_size;
                }
                else
                {
                    bytesToSend = bytesLeft;
                }
                byte[] frame = new byte[bytesToSend];
                Buffer.BlockCopy(fileData, bytesSent, frame, 0, bytesToSend);
                await WriteToMemory(baseAddr + bytesSent, bytesToSend, frame);
                bytesSent += bytesToSend;
                bytesLeft -= bytesToSend;
            }
        }

        /// <summary>
        /// Sent after SendKeyfile has written every chunk.
        /// </summary>
        public Task CommitKeyfile()
        {
            return Protocol.Inquire(HaraldLockProtocolCommand.PDU_KEYLIST_COMMIT);
        }

        /// <summary>
        /// The passthru methods only relay bytes: the challenge read here is answered through
        /// WritePassthruResponseToLock.
        /// </summary>
        public Task<byte[]> GetPassthruChallengeFromLock()
        {
            return Protocol.Inquire(HaraldLockProtocolCommand.PDU_PASSTHRU_CHAL);
        }

        public Task WritePassthruResponseToLock(byte[] response)
        {
            return Protocol.Inquire(HaraldLockProtocolCommand.PDU_PASSTHRU_RESP, response);
        }

        public Task<byte[]> GetPassthruSeedsFromLock()
        {
            return Protocol.Inquire(HaraldLockProtocolCommand.PDU_PASSTHRU_OFFLINE_REQ);
        }

        public Task Logout()
        {
            return Protocol.Inquire(HaraldLockProtocolCommand.PDU_LOGOUT);
        }
        #endregion
    }
}
