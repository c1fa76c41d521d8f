/*
 * Implements a framed request/response protocol for a lock over a BLE session transport. Each
 * packet is a 10-byte header (command, status byte, little-endian total length, 6-byte challenge
 * response), then an optional payload and a little-endian CRC16 over everything before it. Request
 * waits for any pending answer to an incoming request, then calls WritePacket. WritePacket is
 * serialized by WriteMutex; it sends the packet and blocks on OutgoingRequestReceivedResponse
 * until ReceivedTransportData parses a matching reply and signals it. Results pass between the two
 * paths through the shared State, ResponsePayload and ResponseException fields. Packets whose
 * command byte has the high bit set are raised as OnReceivedAsync events instead.
 */
using System;
using System.IO;
using System.Threading;
using System.Threading.Tasks;
using SharedCore.Exceptions;
using SharedCore.Helpers;
using SharedCore.Logging;
using DalviDex.AssistedLiving.DigitalKey.Communication.Transports;
using DalviDex.AssistedLiving.DigitalKey.Exceptions;
using DalviDex.Bluetooth;

namespace DalviDex.AssistedLiving.DigitalKey.Communication.Protocols.Gunhild
{
    internal class GunhildLockProtocol : AbstractTransportProtocol<BleCentralSessionTransport>
    {
        /// <summary>
        /// Header layout: byte 0 command, byte 1 status, bytes 2–3 total packet length (low byte
        /// first, header and CRC included), bytes 4–9 challenge response.
        /// </summary>
        internal const int GUNHILD_HEADER_LENGTH = 10;
        internal const int GUNHILD_CRC_LENGTH = 2;

        private String DEBUG_TAG = "GunhildLockProtocol";
        private const int DEFAULT_TIMEOUT_SECONDS = 5;
        private const int MAX_RESPONSE_BUFFER_SIZE = 256;

        /// <summary>
        /// Challenge bytes 4–9 of the last packet received; while it is empty, outgoing packets
        /// carry a random challenge response instead of one derived from it.
        /// </summary>
        private byte[] LastReceivedChallenge = new byte[0];
        /// <summary>
        /// Written by both WritePacket and ReceivedTransportData: PENDING_RESPONSE while a request
        /// waits, then SUCCESS, FAILED or TIMEOUT.
        /// </summary>
        private GunhildLockProtocolState State;
        /// <summary>
        /// Command of the request in flight; a reply is accepted only when its command matches, and
        /// the field is set back to COMMANDS_FROM_CENTRAL once a reply is handled.
        /// </summary>
        private GunhildLockProtocolCommand LastRequestedCommand;
        private byte[] ResponsePayload;
        private Exception ResponseException;
        /// <summary>
        /// Holds a packet being reassembled from transport chunks, with ResponseBufferLength
        /// counting the bytes buffered so far.
        /// </summary>
        private readonly byte[] ResponseBuffer;
        private int ResponseBufferLength;
        /// <summary>
        /// Allows one packet write and its wait for a reply at a time; it is held from before the
        /// packet is built until the result is collected.
        /// </summary>
        private readonly SemaphoreSlim WriteMutex;
        /// <summary>
        /// Set by ReceivedTransportData when the reply to the current request has been processed;
        /// reset before each write so an earlier signal is not taken as this request's answer.
        /// </summary>
        private readonly AutoResetEvent OutgoingRequestReceivedResponse;
        /// <summary>
        /// Starts signaled; Request waits on it before sending, and Respond sets it after its
        /// answer is written.
        /// </summary>
        private readonly ManualResetEvent WaitingForResponseOnIncomingRequest;

        public event EventHandler<GunhildLockProtocolReceivedAsyncEventArgs>? OnReceivedAsync;

        public event EventHandler<GunhildLockProtocolReceivedRequestEventArgs>? OnReceivedRequest;

        /// <summary>
        /// Serializes ReceivedTransportData so chunks are appended to ResponseBuffer one at a time.
        /// </summary>
        private readonly object receiveLock = new object();

        public GunhildLockProtocol(BleCentralSessionTransport transport) : base(transport)
        {
            State = GunhildLockProtocolState.IDLE;
            LastRequestedCommand = GunhildLockProtocolCommand.COMMANDS_FROM_CENTRAL;
            ResponseException = null;
            ResponsePayload = new byte[0];
            ResponseBuffer = new byte[MAX_RESPONSE_BUFFER_SIZE];
            ResponseBufferLength = 0;
            WriteMutex = new SemaphoreSlim(1);
            OutgoingRequestReceivedResponse = new AutoResetEvent(false);
            WaitingForResponseOnIncomingRequest = new ManualResetEvent(true);
        }

        public override int Id
        {
            // Only the setter is overridden, so that log lines are prefixed with the id.
            internal set
            {
                base.Id = value;
                DEBUG_TAG = $"{Id} - GunhildLockProtocol";

            }
        }

        public Task<byte[]> Request(GunhildLockProtocolCommand command)
        {
            return Request(command, DEFAULT_TIMEOUT_SECONDS);
        }

        public Task<byte[]> Request(GunhildLockProtocolCommand command, int timeoutSeconds)
        {
            return Request(command, new byte[0], timeoutSeconds);
        }

        public Task<byte[]> Request(GunhildLockProtocolCommand command, byte[] payload)
        {
            return Request(command, payload, DEFAULT_TIMEOUT_SECONDS);
        }

        public async Task<byte[]> Request(GunhildLockProtocolCommand command, byte[] payload, int timeoutSeconds)
        {
            Logger.Debug(DEBUG_TAG, "Await (and possibly block) for any ongoing response to be sent", "Request");

            // WaitOne blocks, so it runs on a pool thread; the same timeoutSeconds is used again
            // for the write lock and for the reply, so a call can take up to three times that
            // long.
            bool requestSignal = await Task.Run(() => WaitingForResponseOnIncomingRequest.WaitOne(TimeSpan.FromSeconds(timeoutSeconds)));
            if(!requestSignal)
            {
                throw new DigitalKeyException(DigitalKeyErrorCode.BluetoothCommandTimeout,
                    "Timeout waiting for response to incoming request");
            }

            Logger.Debug(DEBUG_TAG, "Wait done - proceed with sending our request", "Request");

            return await WritePacket(GunhildLockProtocolType.REQUEST, command, payload, timeoutSeconds);
        }

        public async Task Respond(GunhildLockProtocolCommand command, GunhildLockProtocolErrorCode errorCode)
        {
            await Respond(command, errorCode, new byte[0]);
        }

        public async Task Respond(GunhildLockProtocolCommand command, GunhildLockProtocolErrorCode errorCode, byte[] payload)
        {
            // A response payload is one error-code byte followed by the optional data; with an
            // empty payload the packet body is that single byte.
            int length = 1;
            if(payload.Length > 0)
            {
                length += payload.Length;
            }

            var memoryStream = new MemoryStream(length);
            memoryStream.WriteByte((byte)errorCode);

            // Append response payload
            if(payload.Length > 0)
            {
                memoryStream.Write(payload, 0, payload.Length);
            }

            // A one-second timeout is passed for acquiring the write lock; a RESPONSE packet
            // returns no result payload.
            await WritePacket(GunhildLockProtocolType.RESPONSE, command, memoryStream.ToArray(), 1);

            Logger.Debug(DEBUG_TAG, "Release (any) blocked requests", "Respond");

            WaitingForResponseOnIncomingRequest.Set();
        }

        protected override void Dispose(bool disposing)
        {
            // Dropping the handlers releases subscribers and stops further events from being
            // raised through them.
            if (disposing)
            {
                // Unmask Events
                OnReceivedRequest = null;
                OnReceivedAsync = null;
            }
            base.Dispose(disposing);
        }

        private async Task<byte[]> WritePacket(GunhildLockProtocolType type, GunhildLockProtocolCommand command, byte[] payload, int timeoutSeconds)
        {
            Logger.Debug(DEBUG_TAG, $"Write packet (type: {type}) with command: {command}, timeout: {timeoutSeconds}s", "WritePacket");
            byte[] challengeResponse;


           // The lock is taken here and released only in the inner WritePacket after the result is
           // known, so the challenge, the write and the wait for the reply all happen under it.
           bool writeLockSignal = await WriteMutex.WaitAsync(TimeSpan.FromSeconds(timeoutSeconds));
            if(!writeLockSignal)
            {
                throw new DigitalKeyException(DigitalKeyErrorCode.BluetoothCommandTimeout, (int)command);
            }

            challengeResponse = new byte[6];

            // With a six-byte challenge from the last received packet, bytes 0, 2 and 5 are
            // derived from it and the rest are random. Example: received bytes 0, 2 and 5 of 0x10,
            // 0x20 and 0x30 give 0x30^0x55 = 0x65, 0x10^0xA5 = 0xB5 and 0x20^0x5A = 0x7A.
            if(LastReceivedChallenge.Length == 6)
            {
                Logger.Developer(DEBUG_TAG, "Using previously received challenge!", "WritePacket");

                challengeResponse[0] = (byte)(LastReceivedChallenge[5] ^ 0x55);
                challengeResponse[1] = (byte)SecureRandom.RandomInt32(0, 255);
                challengeResponse[2] = (byte)(LastReceivedChallenge[0] ^ 0xA5);
                challengeResponse[3] = (byte)SecureRandom.RandomInt32(0, 255);
                challengeResponse[4] = (byte)SecureRandom.RandomInt32(0, 255);
                challengeResponse[5] = (byte)(LastReceivedChallenge[2] ^ 0x5A);
            }
            else
            {
                Logger.Developer(DEBUG_TAG, "Responding with random content", "WritePacket");

                // Respond with random, until we know, what challenge to expect
                SecureRandom.GetBytes(challengeResponse);
            }

            return await WritePacket(type, command, payload, challengeResponse, timeoutSeconds);
        }

        private async Task<byte[]> WritePacket(GunhildLockProtocolType type, GunhildLockProtocolCommand command, byte[] payload, byte[] challengeResponse, int timeoutSeconds)
        {
            var header = new byte[GUNHILD_HEADER_LENGTH];
            header[0] = (byte)command;
            // Outgoing packets carry 0 in the status byte; the error code of a response travels in
            // the first payload byte instead.
            header[1] = 0x00;

            var packetLength = GUNHILD_HEADER_LENGTH + GUNHILD_CRC_LENGTH; // Header length + CRC length
            packetLength += payload.Length; // Payload length

            // The total length includes the 10-byte header and 2-byte CRC, low byte first: a
            // 5-byte payload gives 17 (0x11, 0x00) and a 300-byte payload gives 312 (0x38, 0x01).
            header[2] = (byte)(packetLength % 256);
            header[3] = (byte)(packetLength / 256);
            Array.Copy(challengeResponse, 0, header, 4, challengeResponse.Length);

            var memoryStream = new MemoryStream(packetLength);
            memoryStream.Write(header, 0, header.Length);

            // Append payload
            if (payload.Length > 0)
            {
                memoryStream.Write(payload, 0, payload.Length);
            }

            // Calculate checksum
            var checksum = ByteHelper.CalculateCRC16(memoryStream.ToArray(), (int)memoryStream.Length);

            // The CRC16, computed over the header and payload written so far, is appended low byte
            // first; ReceivedTransportData checks incoming packets the same way.
            memoryStream.WriteByte((byte)(checksum & 0xff));
            memoryStream.WriteByte((byte)((checksum & 0xff00) >> 8));

            // Request bookkeeping is reset and PENDING_RESPONSE set before the write, so a reply
            // that arrives while Transport.Write is still awaited finds the right command and
            // state.
            if (type == GunhildLockProtocolType.REQUEST)
            {
                LastRequestedCommand = command;
                ResponseException = null;
                ResponseBufferLength = 0;
                State = GunhildLockProtocolState.PENDING_RESPONSE;
            }

            // Write packet to transport layer
            var writeSuccess = false;
            Exception? writeException = null;

            try
            {
                // Resetting before the write clears a signal left over from an earlier reply; the
                // reply to this packet cannot arrive until the write has started.
                OutgoingRequestReceivedResponse.Reset();
                writeSuccess = await Transport.Write(memoryStream.ToArray());
            }
            catch (BluetoothException e)
            {
                writeException = e;
            }
            catch (TimeoutException e)
            {
                writeException = e;
            }

            // Only BluetoothException and TimeoutException are caught. Either one, or a false
            // result, counts as a failed write, and Transport.Connected decides between
            // write-failed and connection-lost errors.
            if (!writeSuccess)
            {
                Logger.Warn(DEBUG_TAG, $"Failed writing command {command} to transport, WriteException: {writeException?.Message}", null, "WritePacket");

                if (Transport.Connected)
                {
                    ResponseException = new DigitalKeyException(DigitalKeyErrorCode.BluetoothWriteFailed,
                        (int)command, writeException);
                }
                else
                {
                    ResponseException = new DigitalKeyException(DigitalKeyErrorCode.BluetoothConnectionLost,
                        (int)command, writeException);
                }

                // FAILED skips the wait below, so the error is reported at once.
                State = GunhildLockProtocolState.FAILED;
            }
            else
            {
                Logger.Debug(DEBUG_TAG, "Packet written successfully", "WritePacket");
            }

            // Still PENDING_RESPONSE means no reply has been processed yet; otherwise the reply
            // has already been handled, the write failed, or no request was written.
            if (State == GunhildLockProtocolState.PENDING_RESPONSE)
            {
                // Wait for buffer to signal close
                var isTimeout = await Task.Run(() => !OutgoingRequestReceivedResponse.WaitOne(TimeSpan.FromSeconds(timeoutSeconds)));
                if (isTimeout)
                {
                    Logger.Warn(DEBUG_TAG, $"Inquiry of command {command} timed out!", null, "WritePacket");

                    if (Transport.Connected)
                    {
                        ResponseException = new DigitalKeyException(DigitalKeyErrorCode.BluetoothCommandTimeout, (int)command,
                            $"Inquiry of command {command} timed out!");
                    }
                    else
                    {
                        ResponseException = new DigitalKeyException(DigitalKeyErrorCode.BluetoothConnectionLost,
                            (int)command);
                    }
                    // LastRequestedCommand is left unchanged here, so a late reply for this
                    // command is still processed, and its signal is cleared by the reset before
                    // the next write.
                    State = GunhildLockProtocolState.TIMEOUT;
                }
                Logger.Debug(DEBUG_TAG, "Wait is over -- command is either finished or timedout", "WritePacket");
            }
            else
            {
                Logger.Debug(DEBUG_TAG, "Response wasnt pending, probably already arrived", "WritePacket");
                // Clears a signal already set by a reply that arrived during the write, so it is
                // not carried over to the next request.
                OutgoingRequestReceivedResponse.Reset();
            }

            // Copied into a local so it can be adjusted for RESPONSE packets without changing the
            // shared field.
            var responseException = ResponseException;
            var retval = new byte[0];
            if (type == GunhildLockProtocolType.RESPONSE)
            {
                // A response expects no answer; only a failed write is reported.
                if (writeSuccess)
                {
                    // ResponseException is cleared only when a request is written, so it can still
                    // hold an error from an earlier request; a response that was written
                    // successfully must not report it.
                    responseException = null;
                }
            }
            else if (State == GunhildLockProtocolState.SUCCESS)
            {
                // SUCCESS is set only by ReceivedTransportData when the matching reply had status
                // CMD_ERROR_NO_ERROR; its payload excludes header and CRC.
                retval = ResponsePayload;
            }
            else if (responseException == null)
            {
                // Unlikely
                responseException = new SharedCoreException(SharedCoreErrorCode.Unspecified, (int)command, $"Inquire failed for unknown reason. Current State: {State}");
            }

            // Released before throwing, so a failed request does not block later writes.
            WriteMutex.Release();

            if (responseException != null)
            {
                throw responseException;
            }
            return retval;
        }

        protected override void ReceivedTransportData(byte[] data)
        {
            // Block all requests entering the belly of the beast :-)
            lock (receiveLock)
            {
                var dataLength = data.Length;
                Logger.Debug(DEBUG_TAG, $"Received {dataLength} bytes", "ReceivedTransportData");

                // Because the test is >=, a chunk that would exactly fill the 256 bytes is dropped
                // too, and the bytes already buffered are discarded.
                if (ResponseBufferLength + dataLength >= MAX_RESPONSE_BUFFER_SIZE)
                {
                    Logger.Warn(DEBUG_TAG, "Buffer flooded! This should *NOT* happen!", null, "ReceivedTransportData");
                    ResponseBufferLength = 0;
                    return;
                }

                Buffer.BlockCopy(data, 0, ResponseBuffer, ResponseBufferLength, dataLength);
                ResponseBufferLength += dataLength;
                Logger.Debug(DEBUG_TAG, $"Data so far received: {ByteHelper.ByteArrayToString(ResponseBuffer, ResponseBufferLength).MaskWithStars()}", "ReceivedTransportData");

                // Chunks are accumulated across calls; nothing is parsed until the whole header,
                // and then the whole packet, is buffered.
                if (ResponseBufferLength < GUNHILD_HEADER_LENGTH)
                {
                    Logger.Debug(DEBUG_TAG, "Not a full header", "ReceivedTransportData");
                    return;
                }

                // Bytes 2–3 give the total packet length, low byte first, with header and CRC
                // included; for example 0x11, 0x00 means 17 bytes, so processing waits until 17
                // bytes are buffered.
                var packetLength = ResponseBuffer[2] + (ResponseBuffer[3] << 8);
                Logger.Debug(DEBUG_TAG, $"Packet length extracted: {packetLength} bytes, including header length", "ReceivedTransportData");

                if (ResponseBufferLength < packetLength)
                {
                    Logger.Debug(DEBUG_TAG, $"Not a full packet (only {ResponseBufferLength} bytes)", "ReceivedTransportData");
                    return;
                }

                Logger.Debug(DEBUG_TAG, $"Full packet received; {ByteHelper.ByteArrayToString(ResponseBuffer, ResponseBufferLength).MaskWithStars()}", "ReceivedTransportData");

                // SANITY
                if (packetLength < GUNHILD_HEADER_LENGTH + GUNHILD_CRC_LENGTH)
                {
                    // Header length + CRC length
                    Logger.Warn(DEBUG_TAG, $"Packet is invalid - too small. Length: {packetLength}", null, "ReceivedTransportData");
                    // A declared length below 12 cannot hold header and CRC, so the buffer is
                    // discarded.
                    ResponseBufferLength = 0;
                    return;
                }

                // PROCESS
                var checksum = ResponseBuffer[packetLength - 2] + (ResponseBuffer[packetLength - 1] << 8);
                // The CRC covers every byte before the last two, and the received value is read
                // low byte first to match how WritePacket appends it.
                var expectedChecksum = ByteHelper.CalculateCRC16(ResponseBuffer, packetLength - GUNHILD_CRC_LENGTH);

                if (checksum != expectedChecksum)
                {
                    Logger.Warn(DEBUG_TAG, "Reference CRC: " + expectedChecksum + ", received CRC: " + checksum, null, "ReceivedTransportData");
                    Logger.Warn(DEBUG_TAG, "Invalid checksum - dumping/resetting response-buffer", null, "ReceivedTransportData");

                    // On a mismatch the whole buffer is discarded, and reception starts over with
                    // the next chunk.
                    ResponseBufferLength = 0;
                    return;
                }
                Logger.Debug(DEBUG_TAG, "Reference CRC: " + expectedChecksum + ", received CRC: " + checksum, "ReceivedTransportData");

                var responseCommand = ResponseBuffer[0];
                // The low seven bits carry the command and the high bit marks a packet the device
                // sends on its own; for example 0x85 is command 5 sent upstream.
                var command = (GunhildLockProtocolCommand)(responseCommand & 0x7f);
                var isUpstream = (responseCommand & 0x80) == 0x80;
                Logger.Debug(DEBUG_TAG, $"Extracted command; {command}", "ReceivedTransportData");
                Logger.Debug(DEBUG_TAG, $"Extracted isUpstream; {isUpstream}", "ReceivedTransportData");

                // Begin handle packet

                // Full packet is now available in responseBuffer
                Logger.Debug(DEBUG_TAG, "Full packet IS available in responseBuffer", "ReceivedTransportData");

                // ...copy Random Response Challenge...
                LastReceivedChallenge = new byte[6];
                // Stored for every valid packet, upstream or not, and used to derive the challenge
                // response of the next outgoing packet.
                Buffer.BlockCopy(ResponseBuffer, 4, LastReceivedChallenge, 0, 6);

                // PacketErrorCode
                var statusCode = (GunhildLockProtocolErrorCode)ResponseBuffer[1];
                Logger.Debug(DEBUG_TAG, $"Response status code: {statusCode}", "ReceivedTransportData");


                // The payload lies between header and CRC: a 17-byte packet carries 5 payload
                // bytes at offsets 10–14.
                var rawPayloadLength = packetLength - GUNHILD_HEADER_LENGTH - GUNHILD_CRC_LENGTH;
                Logger.Debug(DEBUG_TAG, $"Raw packet payload length: {rawPayloadLength}", "ReceivedTransportData");

                ResponsePayload = new byte[rawPayloadLength];
                if (rawPayloadLength > 0)
                {
                    Buffer.BlockCopy(ResponseBuffer, GUNHILD_HEADER_LENGTH, ResponsePayload, 0, rawPayloadLength);
                }

                // No longer pending upstreaming..
                if (isUpstream)
                {
                    // Upstream packets do not touch State, LastRequestedCommand or the wait
                    // signal, so a request in flight keeps waiting for its own reply; handlers run
                    // while receiveLock is held.
                    Logger.Debug(DEBUG_TAG, "Upstream packet received for command: {0} StatusCode: {1} PayLoad: {2}",
                        () => new object[] { command, statusCode, ByteHelper.ByteArrayToString(ResponsePayload).MaskWithStars() });

                    OnReceivedAsync?.Invoke(this, new GunhildLockProtocolReceivedAsyncEventArgs()
                    {
                        Command = command,
                        ErrorCode = statusCode,
                        Payload = ResponsePayload
                    });

                    // Clear input
                    ResponseBufferLength = 0;
                    Logger.Debug(DEBUG_TAG, "Upstream packet handled, ready for next...", "ReceivedTransportData");
                    return;
                }

                // A reply for another command is dropped, and the pending request goes on waiting
                // until its timeout; while no request is pending, the expected command is
                // COMMANDS_FROM_CENTRAL, so replies for other commands are dropped then as well.
                if (command != LastRequestedCommand)
                {
                    Logger.Warn(DEBUG_TAG, $"Opps -- does not match sent last command -- ignore response! Command Requested: {LastRequestedCommand} ; Command Received: {command}",
                        null, "ReceivedTransportData");
                    ResponseBufferLength = 0;
                    return;
                }

                Logger.Debug(DEBUG_TAG, "Matches last sent request -- great!", "ReceivedTransportData");

                if (statusCode == GunhildLockProtocolErrorCode.CMD_ERROR_NO_ERROR)
                {
                    State = GunhildLockProtocolState.SUCCESS;
                }
                else
                {
                    Logger.Warn(DEBUG_TAG, $"Inquiry failed for Command {command} Packet status code: {statusCode}", null, "ReceivedTransportData");

                    // Status codes other than the two named ones all map to BluetoothReadFailed.
                    if (statusCode == GunhildLockProtocolErrorCode.CMD_ERROR_INVALID_CMD)
                    {
                        ResponseException = new DigitalKeyException(DigitalKeyErrorCode.BluetoothInvalidCommand,
                            (int)command);
                    }
                    else if (statusCode == GunhildLockProtocolErrorCode.CMD_ERROR_NOT_SUPPORTED)
                    {
                        ResponseException = new DigitalKeyException(DigitalKeyErrorCode.BluetoothCommandNotSupported,
                            (int)command);
                    }
                    else
                    {
                        ResponseException = new DigitalKeyException(DigitalKeyErrorCode.BluetoothReadFailed,
                            (int)command);
                    }

                    State = GunhildLockProtocolState.FAILED;
                }

                // Resetting the expected command means another reply for the same command is no
                // longer matched, unless that command is COMMANDS_FROM_CENTRAL itself.
                LastRequestedCommand = GunhildLockProtocolCommand.COMMANDS_FROM_CENTRAL;
                ResponseBufferLength = 0;
                Logger.Debug(DEBUG_TAG, "Packet handled, Setting OutgoingRequestReceivedResponse, ready for next...", "ReceivedTransportData");
                // Set last, after State and ResponseException are final, so WritePacket reads a
                // complete result when it wakes.
                OutgoingRequestReceivedResponse.Set();
            }
        }
    }
}
