/*
 * Frames commands for a lock over a Bluetooth transport, sends them and waits for the matching
 * reply. An Inquire overload builds an 8-byte header (command, little-endian total length, a
 * 4-byte challenge response and an additive checksum), appends any payload and writes it, then
 * waits on InquireResponseReceived. ReceivedTransportData is called with incoming transport data;
 * it reassembles chunks in ResponseBuffer, checks the packet and signals that event. Both sides
 * share State, LastSentCommand, ResponsePayload, ResponseException and LastReceivedChallenge. Each
 * reply's 4 challenge bytes feed the next request's challenge response, which is computed from
 * SeedBase, built by the constructor from two Bluetooth addresses.
 */
using System;
using System.IO;
using System.Threading;
using System.Threading.Tasks;
using SharedCore.Exceptions;
using SharedCore.Helpers;
using SharedCore.Logging;
using SharedCore.Settings;
using SharedCore.Settings.Model;
using DalviDex.AssistedLiving.DigitalKey.Exceptions;
using DalviDex.AssistedLiving.Settings;
using DalviDex.Bluetooth.Transport;

namespace DalviDex.AssistedLiving.DigitalKey.Communication.Protocols.Harald
{
    /// <summary>
    /// Implements the Harald lock protocol
    /// </summary>
    internal class HaraldLockProtocol : AbstractTransportProtocol<AbstractTransport>
    {
        /// <summary>
        /// Used by the Inquire overloads that take no timeout argument.
        /// </summary>
        private const int DEFAULT_TIMEOUT_SECONDS = 30;
        /// <summary>
        /// Capacity of ResponseBuffer; once an incoming chunk would bring the buffered total to
        /// this size or more, everything buffered is discarded.
        /// </summary>
        private const int MAX_RESPONSE_BUFFER_SIZE = 1096;

        /// <summary>
        /// Inquire resets this before writing and waits on it; ReceivedTransportData sets it only
        /// after processing a reply whose command matches LastSentCommand.
        /// </summary>
        private readonly AutoResetEvent InquireResponseReceived = new AutoResetEvent(false);
        /// <summary>
        /// Bytes 3 to 6 of the last reply that passed the checksum. It stays empty until such a
        /// reply arrives, and the next Inquire uses it to compute its challenge response.
        /// </summary>
        private byte[] LastReceivedChallenge;
        private HaraldLockProtocolState State;

        /// <summary>
        /// Command the pending inquiry waits for. It holds 0x00 while no inquiry is pending, so
        /// replies arriving then fail the command match.
        /// </summary>
        private HaraldLockProtocolCommand LastSentCommand;
        private HaraldLockProtocolCommand LastStatusCode;
        private byte[] ResponsePayload;
        private Exception ResponseException;
        /// <summary>
        /// Chunks are appended here until a full packet is present; ResponseBufferLength counts the
        /// valid bytes and goes back to 0 after each packet or error.
        /// </summary>
        private readonly byte[] ResponseBuffer;
        private int ResponseBufferLength;
        /// <summary>
        /// Ten bytes from CreateSeedBase. Each challenge-based Inquire overwrites bytes 8 and 9, so
        /// the array carries state from one call to the next.
        /// </summary>
        private readonly byte[] SeedBase;
        private readonly ISettingsManager settingsManager;

        
        /// <summary>
        /// The Id setter replaces this so that log lines carry the instance id.
        /// </summary>
        private string DEBUG_TAG = "HaraldLockProtocol";
        public override int Id
        {
            internal set
            {
                base.Id = value;
                DEBUG_TAG = $"{Id} - {"HaraldLockProtocol"}";
            }
        }

        /// <summary>
        /// Constructs a HaraldLockProtocol instance
        /// </summary>
        /// <param name="transport">The lock transport channel</param>
        internal HaraldLockProtocol(AbstractTransport transport, ISettingsManager settings) : base(transport)
        {
            settingsManager = settings;
            LastReceivedChallenge = new byte[0];
            State = HaraldLockProtocolState.IDLE;
            LastSentCommand = 0x00;
            ResponseException = null;
            ResponsePayload = new byte[0];

            ResponseBuffer = new byte[MAX_RESPONSE_BUFFER_SIZE];
            ResponseBufferLength = 0;

            // This runs after the base constructor has taken the transport, because CreateSeedBase
            // reads the transport's remote address.
            SeedBase = CreateSeedBase();
        }


        /// <summary>
        /// Starts as IDLE, then keeps the outcome of the last inquiry (successful, failed or
        /// timeout) until the next Inquire sets it to pending.
        /// </summary>
        internal HaraldLockProtocolState GetState()
        {
            return State;
        }

        /// <summary>
        /// Gets the last received packet status code
        /// </summary>
        /// <value>
        /// The last status code. 
        /// </value>
        internal HaraldLockProtocolCommand GetLastStatusCode()
        {
            // Byte 0 of the last reply that passed the checksum, even one whose command did not
            // match.
            return LastStatusCode;
        }

        /// <summary>
        /// Performs an inquiry to the lock (get status etc.)
        /// </summary>
        /// <param name="command">The command to inquire</param>
        /// <returns>A Task on the operation - the task returns the response payload</returns>
        public Task<byte[]> Inquire(HaraldLockProtocolCommand command)
        {
            return Inquire(command, DEFAULT_TIMEOUT_SECONDS);
        }


        /// <summary>
        /// Performs an inquiry to the lock (get status etc.)
        /// </summary>
        /// <param name="command">The command to inquire</param>
        /// <param name="timeoutSeconds">The amount of seconds to wait for an answer</param>
        /// <returns>A Task on the operation - the task returns the response payload</returns>
        public Task<byte[]> Inquire(HaraldLockProtocolCommand command, int timeoutSeconds)
        {
            return Inquire(command, new byte[0], timeoutSeconds);
        }

        /// <summary>
        /// Performs an inquiry to the lock (get status etc.)
        /// </summary>
        /// <param name="command">The command to inquire</param>
        /// <param name="payload">Optional additional data to send to the lock</param>
        /// <returns>A Task on the operation - the task returns the response payload</returns>
        public Task<byte[]> Inquire(HaraldLockProtocolCommand command, byte[] payload)
        {
            return Inquire(command, payload, DEFAULT_TIMEOUT_SECONDS);
        }

        /// <summary>
        /// Performs an inquiry to the lock (get status etc.)
        /// </summary>
        /// <param name="command">The command to inquire</param>
        /// <param name="payload">Additional data to send</param>
        /// <param name="timeoutSeconds">The amount of seconds to wait for an answer</param>
        /// <returns>A Task on the operation - the task returns the response payload</returns>
        /// <exception cref="ArgumentException">If the protocol is pending on an inquiry.
        /// Multiple stacked calls to this function is not supported!
        /// </exception>
        public Task<byte[]> Inquire(HaraldLockProtocolCommand command, byte[] payload, int timeoutSeconds)
        {
            var challengeResponse = new byte[4] { 0, 0, 0, 0 };

            // A 4-byte challenge exists only after a reply has passed the checksum; before that,
            // random bytes are sent.
            if (LastReceivedChallenge.Length == 4)
            {
                Logger.Debug(DEBUG_TAG, "Responding with previously received challenge!");
                // Recreate seed based, and change 2 bytes with info from last received challenge.
                SeedBase[8] = LastReceivedChallenge[2]; //SeedID
                // Challenge bytes 2 and 3 go into seed bytes 8 and 9, while seed bytes 0 to 7 stay
                // fixed for the address pair, so only these two bytes vary the coded result.
                SeedBase[9] = LastReceivedChallenge[3];
                // Copy response
                LastReceivedChallenge.CopyTo(challengeResponse, 0);
                // The 4 bytes from IpCoder overwrite all of the copied challenge bytes below, so
                // the response sent is the coded seed.
                var encryptedResponse = IpCoder(SeedBase);

                challengeResponse[0] = encryptedResponse[0];
                challengeResponse[1] = encryptedResponse[1];
                challengeResponse[2] = encryptedResponse[2];
                challengeResponse[3] = encryptedResponse[3];
            }
            else
            {
                Logger.Debug(DEBUG_TAG, "Responding with random content");
                // Generate random response
                SecureRandom.GetBytes(challengeResponse);
            }

            return Inquire(command, payload, challengeResponse, timeoutSeconds);
        }

        public Task<byte[]> Inquire(HaraldLockProtocolCommand command, byte[] payload, byte[] challengeResponse)
        {
            return Inquire(command, payload, challengeResponse, DEFAULT_TIMEOUT_SECONDS);
        }

        public async Task<byte[]> Inquire(HaraldLockProtocolCommand command, byte[] payload, byte[] challengeResponse, int timeoutSeconds)
        {
            Logger.Debug(DEBUG_TAG, "Send commande: {0}, payload: {1}, challengeResponse: {2}", 
                () => new object[] { command, ByteHelper.ByteArrayToString(payload).MaskWithStars(), ByteHelper.ByteArrayToString(challengeResponse).MaskWithStars() });

            // Only a pending state blocks a new call; after success, failure or timeout the next
            // inquiry may start.
            if(State == HaraldLockProtocolState.INQUIRY_PENDING)
            {
                throw new ArgumentException("Already pending on an inquiry");
            }

            // Create push header.
            var pdu = new byte[8];
            pdu[0] = (byte)command;

            // The length counts header plus payload. For example, a 300-byte payload gives 308,
            // written low byte first as 52 (308 % 256) and then 1 (308 / 256).
            int length = 8;
            if(payload.Length > 0)
            {
                length += payload.Length;
            }

            pdu[1] = (byte)(length % 256);
            pdu[2] = (byte)(length / 256);

            // CRC calculation (stripped down to 8 bit)
            Array.Copy(challengeResponse, 0, pdu, 3, challengeResponse.Length);
            // The challenge response is expected to be 4 bytes, filling offsets 3 to 6 so that the
            // checksum over bytes 0 to 6 covers it.
            int crcTemp = 0;
            for (int i = 0; i < 7; i++)
            {
                crcTemp += pdu[i];
            }
            // The byte cast keeps the sum modulo 256; for example, bytes summing to 300 give a
            // checksum of 44, the value ReceivedTransportData recomputes.
            pdu[7] = (byte)crcTemp;


            // Build the final pdu byte array.
            var ms = new MemoryStream(length);
            ms.Write(pdu, 0, pdu.Length);
            if (payload.Length > 0)
                ms.Write(payload, 0, payload.Length);

            // Reset the response buffer
            ResponseBufferLength = 0;

            // The buffer, the awaited command, the error, the event and the state are all prepared
            // before the write, so a reply arriving during or right after the write is matched and
            // its signal is not lost.
            Logger.Debug(DEBUG_TAG, "SET LAST CMD TO *!!");
            LastSentCommand = command;
            ResponseException = null;
            InquireResponseReceived.Reset();
            State = HaraldLockProtocolState.INQUIRY_PENDING;

            //Write data
            if (!await Transport.Write(ms.ToArray()))
            {
                // A failed write means no reply is awaited, so the command is cleared and the
                // error is thrown directly rather than through ResponseException.
                State = HaraldLockProtocolState.INQUIRY_FAILED;
                LastSentCommand = 0x00;
                throw new DigitalKeyException(DigitalKeyErrorCode.BluetoothWriteFailed, (int)command);
            }

            // Wait for timeout
            if (await Task.Run(() => !InquireResponseReceived.WaitOne(TimeSpan.FromSeconds(timeoutSeconds))))
            {
                // WaitOne runs on a pool thread so the caller is not blocked; it returns false
                // when timeoutSeconds pass without a matching reply.
                Logger.Debug(DEBUG_TAG, "Inquiry of command " + command.ToString() + " timed out!");
                LastSentCommand = 0x00;

                // The connection state decides which error is reported: if the link is still up
                // the lock did not answer in time, otherwise the link was lost.
                if (Transport.Connected)
                {
                    ResponseException = new DigitalKeyException(DigitalKeyErrorCode.BluetoothCommandTimeout, (int)command, 
                        $"Inquiry of command {command} timed out!");
                }
                else
                {
                    ResponseException = new DigitalKeyException(DigitalKeyErrorCode.BluetoothConnectionLost, (int)command);
                }

                State = HaraldLockProtocolState.INQUIRY_TIMEOUT;
            }

            Logger.Debug(DEBUG_TAG, "Wait is over -- command is either finished or timedout");

            // The state is successful only when ReceivedTransportData saw a PDU_ACK status for
            // this command; ResponsePayload then holds the bytes after the command byte.
            if (State == HaraldLockProtocolState.INQUIRY_SUCCSESSFUL)
            {
                return ResponsePayload;
            }

            // A non-ACK reply and a timeout each set ResponseException, so this generic error
            // covers any other way out of the wait.
            if (ResponseException == null)
                ResponseException = new SharedCoreException(SharedCoreErrorCode.Unknown, (int)command, "Inquire failed for unknown reason");

            throw ResponseException;
        }

        /// <summary>
        /// Called with each chunk from the transport, so one packet may span several calls. Layout:
        /// status at byte 0, length at bytes 1 and 2, challenge at bytes 3 to 6, checksum at byte
        /// 7, echoed command at byte 8 and payload from byte 9.
        /// </summary>
        protected override void ReceivedTransportData(byte[] data)
        {
            int dataLength = data.Length;
            Logger.Debug(DEBUG_TAG, "Received " + dataLength.ToString() + " bytes");

            // On overflow, the buffered bytes are discarded along with this chunk, and the next
            // chunk is treated as the start of a new packet.
            if (ResponseBufferLength + dataLength >= MAX_RESPONSE_BUFFER_SIZE)
            {
                Logger.Warn(DEBUG_TAG, "Buffer flooded! This should *NOT* happen!");
                // Dump
                ResponseBufferLength = 0;
                return;
            }

            Buffer.BlockCopy(data, 0, ResponseBuffer, ResponseBufferLength, dataLength);
            ResponseBufferLength += dataLength;
            Logger.Debug(DEBUG_TAG, "Data so far received: " + ByteHelper.ByteArrayToString(ResponseBuffer, ResponseBufferLength).MaskWithStars());

            // The length field is in the header, so nothing can be parsed before 8 bytes are
            // buffered.
            if (ResponseBufferLength < 8)
            {
                Logger.Debug(DEBUG_TAG, "Not a full header");
                return;
            }

            // Extract length from packet
            int length = ResponseBuffer[1] + (ResponseBuffer[2] << 8);
            Logger.Debug(DEBUG_TAG, "Packet length extracted: " + length.ToString() + " bytes, including header length");

            // The length is little-endian and includes the header; for example, bytes 0x0A, 0x00
            // give 10, which is 9 bytes before the payload plus one payload byte. Extra bytes past
            // it are dropped when the buffer is reset after processing.
            if (ResponseBufferLength < length)
            {
                Logger.Debug(DEBUG_TAG, "Not a full packet (only " + ResponseBufferLength.ToString() + " bytes)");
                return;
            }

            Logger.Debug(DEBUG_TAG, "Full packet received; " + ByteHelper.ByteArrayToString(ResponseBuffer, ResponseBufferLength).MaskWithStars());

            // Verify CRC
            if (ResponseBufferLength < 8)
            {
                Logger.Warn(DEBUG_TAG, "Packet is invalid - too small");
                return;
            }

            int crc = ResponseBuffer[7];

            int test = (ResponseBuffer[0] + ResponseBuffer[1] + ResponseBuffer[2] + ResponseBuffer[3]
                        + ResponseBuffer[4] + ResponseBuffer[5] + ResponseBuffer[6]);

            // This is the sender's additive checksum: the sum of bytes 0 to 6 modulo 256.
            test %= 256;

            Logger.Debug(DEBUG_TAG, "Reference CRC: " + test.ToString() + ", received CRC: " + crc.ToString());

            // A bad checksum drops the whole buffer without signalling, so the waiting Inquire
            // keeps waiting until a valid reply or the timeout.
            if (crc != test)
            {
                Logger.Warn(DEBUG_TAG, "Invalid checksum - dumping/resetting response-buffer");
                // Reset buffer
                ResponseBufferLength = 0;
                return;
            }

            var command = (HaraldLockProtocolCommand)ResponseBuffer[8];
            Logger.Debug(DEBUG_TAG, "Response; Command; " + command.ToString());

            Logger.Debug(DEBUG_TAG, "Full packet IS available in responseBuffer");

            // Byte 0 carries the status and is read as the command enum type; only PDU_ACK counts
            // as success below.
            LastStatusCode = (HaraldLockProtocolCommand)ResponseBuffer[0];
            Logger.Debug(DEBUG_TAG, "Packet status code: " + LastStatusCode.ToString());

            // The challenge and payload are stored before the command check, so even a reply to
            // another command supplies the challenge for the next Inquire.
            LastReceivedChallenge = new byte[4];
            Buffer.BlockCopy(ResponseBuffer, 3, LastReceivedChallenge, 0, 4);

            // Nine bytes come before the payload (the header plus the command byte); for example,
            // length 12 gives 3 payload bytes and length 9 gives none.
            int payloadLength = length - 9;
            Logger.Debug(DEBUG_TAG, "Payload length: " + payloadLength.ToString());

            ResponsePayload = new byte[0];
            if (payloadLength > 0)
            {
                ResponsePayload = new byte[payloadLength];
                Buffer.BlockCopy(ResponseBuffer, 9, ResponsePayload, 0, payloadLength);
            }

            // A reply to another command clears the buffer but leaves State, LastSentCommand and
            // the event as they are, so the pending inquiry keeps waiting.
            if (command != LastSentCommand)
            {
                Logger.Warn(DEBUG_TAG, "Opps -- does not match sent last command -- ignore response!");
                ResponseBufferLength = 0;
                return;
            }

            Logger.Debug(DEBUG_TAG, "Matches last sent request -- great!");
            // Any status other than PDU_ACK fails the inquiry with a read-failed error, which
            // Inquire then throws.
            if (LastStatusCode == HaraldLockProtocolCommand.PDU_ACK)
            {
                State = HaraldLockProtocolState.INQUIRY_SUCCSESSFUL;
            }
            else
            {
                State = HaraldLockProtocolState.INQUIRY_FAILED;
                Logger.Warn("TyraLockProtocol", $"Inquiry failed for Command {command} Packet status code: {LastStatusCode}");
                ResponseException = new DigitalKeyException(DigitalKeyErrorCode.BluetoothReadFailed, (int)command);
            }

            Logger.Debug(DEBUG_TAG, "SET LAST CMD TO 0!!");
            // The command is cleared before signalling, so later copies of this reply are dropped
            // as mismatches.
            LastSentCommand = 0x00;
            ResponseBufferLength = 0;
            // The event is set last, so Inquire wakes with State, ResponsePayload and
            // ResponseException already written.
            InquireResponseReceived.Set();
        }

        /// <summary>
        /// Reduces the input to 4 bytes: each byte b at index j adds b + b*b*(j+9)*(j+7) to a
        /// running 32-bit total. For example, the single byte 2 gives 2 + 2*2*9*7 = 254.
        /// BitConverter returns the total's bytes in the platform's byte order.
        /// </summary>
        private byte[] IpCoder(byte[] inputstr)
        {
            Int32 i32Random = 0;
            for (int j = 0; j < inputstr.Length; j++)
            {
                i32Random = inputstr[j] + i32Random + (inputstr[j] * inputstr[j] * (j + 9) * (j + 7));
            };

            //Denne skal retunere 4 bytes
            byte[] encryptedBytes = BitConverter.GetBytes(i32Random);

            return encryptedBytes;
        }

        /// <summary>
        /// Bytes 0 to 3 come from bytes 2 to 5 of the DeviceBluetoothAddress core setting, and
        /// bytes 4 to 7 from bytes 2 to 5 of the transport's remote address. Both addresses are
        /// parsed from hex and must yield at least 6 bytes. Bytes 8 and 9 start at zero and are
        /// filled per challenge in Inquire.
        /// </summary>
        private byte[] CreateSeedBase()
        {
            var petraAdr = Transport.GetRemoteAddress();
            var tyraAdr = settingsManager.GetCoreSetting<string>(AssistedLivingSettingTypes.DeviceBluetoothAddress);

            if (tyraAdr != null && petraAdr != null)
            {
                var seedBase = new byte[10];
                var tyraNoHex = ByteHelper.HexStringToByteArray(tyraAdr);
                var petraNoHex = ByteHelper.HexStringToByteArray(petraAdr);
                seedBase[0] = tyraNoHex[2];
                seedBase[1] = tyraNoHex[3];
                seedBase[2] = tyraNoHex[4];
                seedBase[3] = tyraNoHex[5];
                seedBase[4] = petraNoHex[2];
                seedBase[5] = petraNoHex[3];
                seedBase[6] = petraNoHex[4];
                seedBase[7] = petraNoHex[5];
                seedBase[8] = 0;
                seedBase[9] = 0;
                return seedBase;
            }

            // Because this is called from the constructor, a missing address means the protocol
            // cannot be created.
            throw new ArgumentException("SeedBase is not created");
        }
    }
}
