/*
 * Frames request and response packets for a byte transport and exchanges them with a peer.
 * Outgoing packets are laid out as request, type, a 16-bit little-endian length, an optional
 * status byte, the payload and a CRC16. Request writes a packet, marks the exchange pending and
 * waits on an AutoResetEvent until ReceivedTransportData reassembles a matching response and
 * ProcessReceivedResponse signals it, or until the timeout passes. Packets of REQUEST type coming
 * from the peer are raised through ReceivedRequest, and the handler answers with Respond. The send
 * path and receive path share the state fields and buffer without locking, so only one request can
 * be outstanding at a time.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using System.IO;

using SharedCore.Helpers;
using SharedCore.Logging;
using SharedCore.Exceptions;

using DalviDex.Bluetooth.Transport;
using DalviDex.AssistedLiving.DigitalKey.Exceptions;


namespace DalviDex.AssistedLiving.DigitalKey.Communication.Protocols
{
    internal class PeerProtocol : AbstractTransportProtocol < AbstractTransport >
    {

        /// <summary>
        /// Used by the Request overloads that take no timeoutSeconds argument.
        /// </summary>
        private const int DEFAULT_TIMEOUT_SECONDS = 5;
        /// <summary>
        /// Capacity of the reassembly buffer. A whole packet must fit in it, so the 16-bit length
        /// field can never usefully go above this size.
        /// </summary>
        private const int MAX_RESPONSE_BUFFER_SIZE = 256;


        /// <summary>
        /// Not readonly because the Id setter replaces it with an id-prefixed tag.
        /// </summary>
        private string DEBUG_TAG = "PeerProtocol";
        /// <summary>
        /// Reset before each write and set only by ProcessReceivedResponse, so a signal left over
        /// from an earlier exchange cannot end a new wait.
        /// </summary>
        private readonly AutoResetEvent RequestResponseReceived = new AutoResetEvent(false);


        /// <summary>
        /// While REQUEST_PENDING, new Request calls are refused. The other values record the
        /// outcome that Request reads once its wait ends.
        /// </summary>
        private PeerProtocolState State;
        /// <summary>
        /// Only a response carrying this request code is accepted. It goes back to
        /// CONNECTED_INQUIRY after a matched response or a timeout.
        /// </summary>
        private PeerProtocolRequest LastSentRequest;
        /// <summary>
        /// Payload of the last complete packet. For responses the leading status byte has been
        /// stripped. Request returns it on success.
        /// </summary>
        private byte[] ResponsePayload;
        private Exception ResponseException;
        /// <summary>
        /// Holds partial packets across transport chunks. ResponseBufferLength is reset to 0 after
        /// every handled or rejected packet, so the next chunk starts a new packet.
        /// </summary>
        private readonly byte[] ResponseBuffer;
        private int ResponseBufferLength;




        /// <summary>
        /// Raised on the receive path, synchronously, before the buffer count is cleared.
        /// </summary>
        public event EventHandler < PeerProtocolReceivedRequestEventArgs > ReceivedRequest;



        public PeerProtocol(AbstractTransport transport) : base(transport)
        {
            State = PeerProtocolState.IDLE;
            LastSentRequest = PeerProtocolRequest.CONNECTED_INQUIRY; 
            ResponseException = null;
            ResponsePayload = new byte[0];
            ResponseBuffer = new byte[MAX_RESPONSE_BUFFER_SIZE];
            ResponseBufferLength = 0;
        }



        public override int Id
        {
            internal set
            {
                base.Id = value;
                // Rebuilt here so that log lines carry the assigned id.
                DEBUG_TAG = $"{Id} - {nameof(PeerProtocol)}"; 
            }
        }



        public Task < byte[] > Request(PeerProtocolRequest request)
        {
            return Request(request, DEFAULT_TIMEOUT_SECONDS); 
        }


        public Task < byte[] > Request(PeerProtocolRequest request, int timeoutSeconds)
        {
            return Request(request, new byte[0], timeoutSeconds);
        }


        public Task < byte[] > Request(PeerProtocolRequest request, byte[] payload)
        {
            return Request(request, payload, DEFAULT_TIMEOUT_SECONDS);
        }


        /// <summary>
        /// Resolves with the response payload when the peer answers with SUCCESS. Throws if the
        /// write fails, the wait times out, or the peer answers with any other status.
        /// </summary>
        public async Task < byte[] > Request(PeerProtocolRequest request, byte[] payload, int timeoutSeconds)
        {
            Logger.Debug(DEBUG_TAG, $"Request: {request.ToString()}, payload: {payload?.ToString()}"); 

            // send it
            
            if (State == PeerProtocolState.REQUEST_PENDING)
            {
                throw new ArgumentException($"Already pending on a request");
            }

            // IGNORE omits the status byte, so a request packet is 6 + payload bytes long. A
            // 2-byte payload, for example, gives a length of 8.
            var packet = CreateProtocolPacket(request, PeerProtocolType.REQUEST, PeerProtocolStatus.IGNORE, payload); 

            // These fields are set before the write so that a response arriving while Write is
            // still running finds LastSentRequest and REQUEST_PENDING already in place.
            ResponseBufferLength = 0;
            LastSentRequest = request;
            ResponseException = null;
            RequestResponseReceived.Reset();
            State = PeerProtocolState.REQUEST_PENDING;


            bool written = await Transport.Write(packet);

            if (written == false)
            {
                // Leaving REQUEST_PENDING lets the next Request call proceed. The error code then
                // depends on whether the transport still reports a connection.
                State = PeerProtocolState.REQUEST_FAILED;

                if (!Transport.Connected)
                {
                    throw new DigitalKeyException(DigitalKeyErrorCode.BluetoothConnectionLost, (int)request, $"Peer protocol failed writing to transport");
                }
                else
                {
                    throw new DigitalKeyException(DigitalKeyErrorCode.BluetoothWriteFailed, (int)request, $"Peer protocol failed writing to transport");
                }
            }


            // wait for response

            var timedOut = await Task.Run(() =>
            {
                // WaitOne blocks its thread, so it runs on a pool thread to keep the caller
                // asynchronous. The result is true when no signal arrived within timeoutSeconds.
                return (RequestResponseReceived.WaitOne(TimeSpan.FromSeconds(timeoutSeconds)) == false);
            });        

            if (timedOut)
            {
                Logger.Debug(DEBUG_TAG, $"Request {request.ToString()} timed out!");
                
                if (Transport.Connected)
                {
                    ResponseException = new DigitalKeyException(DigitalKeyErrorCode.BluetoothCommandTimeout, (int)request, $"Inquiry of request {request} timed out!");
                }
                else
                {
                    ResponseException = new DigitalKeyException(DigitalKeyErrorCode.BluetoothConnectionLost, (int)request, $"Inquiry of request {request} timed out!");
                }

                // After this reset, a late response carrying the timed-out request code no longer
                // matches and is ignored.
                LastSentRequest = PeerProtocolRequest.CONNECTED_INQUIRY;
                State = PeerProtocolState.REQUEST_TIMEOUT; 
            }
            
            
            // process response
            
            Logger.Debug(DEBUG_TAG, "Wait is over -- request is either finished or timedout");

            // Any state other than success ends in a throw. That covers REQUEST_FAILED from a
            // non-SUCCESS status and REQUEST_TIMEOUT.
            if (State == PeerProtocolState.REQUEST_SUCCSESSFUL)
            {
                return ResponsePayload; 
            }
            else
            {
                if (ResponseException == null)
                {
                    // a generic safeguard
                    ResponseException = new SharedCoreException(SharedCoreErrorCode.OperationFailed, (int)request, $"Request failed for unknown reason");
                }

                throw ResponseException;
            }
        }


        public async Task Respond(PeerProtocolRequest request, PeerProtocolStatus status)
        {
            await Respond(request, status, new byte[0]);
        }


        public async Task Respond(PeerProtocolRequest request, PeerProtocolStatus status, byte[] payload)
        {
            Logger.Debug(DEBUG_TAG, $"Respond to request: {request.ToString()} with status: {status.ToString()}, payload: {payload?.ToString()}"); 

            // A response must carry a status byte: the receiver drops any RESPONSE packet whose
            // payload is empty. IGNORE would leave that byte out, so it is refused.
            if (status == PeerProtocolStatus.IGNORE)
            {
                throw new ArgumentException("Invalid response status!");
            }

            var packet = CreateProtocolPacket(request, PeerProtocolType.RESPONSE, status, payload);

            bool written = await Transport.Write(packet);

            if (written == false)
            {
                if (!Transport.Connected)
                {
                    throw new DigitalKeyException(DigitalKeyErrorCode.BluetoothConnectionLost, (int)request, $"Failed writing response to transport");
                }
                else
                {
                    throw new DigitalKeyException(DigitalKeyErrorCode.BluetoothWriteFailed, (int)request);
                }
            }
        }



        protected override void Dispose(bool disposing)
        {
            base.Dispose(disposing);

            if (disposing)
            {
                // Detaches all subscribers so the handlers are no longer referenced.
                ReceivedRequest = null;
            }
        }


        /// <summary>
        /// Builds one complete packet. The length is computed first because it is written into the
        /// header and covers the header, status, payload and checksum. Example: a SUCCESS response
        /// with a 3-byte payload gives 6 + 3 + 1 = 10, written as 0x0A, 0x00.
        /// </summary>
        private byte[] CreateProtocolPacket(PeerProtocolRequest request, PeerProtocolType type, PeerProtocolStatus status, byte[] payload)
        {
            var length = 6; // at least request + type + length(2 bytes) + checksum(2 bytes)

            length += payload.Length;

            if (status != PeerProtocolStatus.IGNORE)
            {
                length++;
            }

            using (var memoryStream = new MemoryStream(length))
            {
                memoryStream.WriteByte((byte)request);
                memoryStream.WriteByte((byte)type);
                memoryStream.WriteByte((byte)(length & 0xFF));
                memoryStream.WriteByte((byte)((length & 0xFF00) >> 8));

                if (status != PeerProtocolStatus.IGNORE)
                {
                    memoryStream.WriteByte((byte)status);
                }

                if (payload.Length > 0)
                {
                    memoryStream.Write(payload, 0, payload.Length);
                }

                // The CRC covers every byte written so far, that is, everything except the two
                // checksum bytes appended below, low byte first.
                var checksum = ByteHelper.CalculateCRC16(memoryStream.ToArray(), (int)memoryStream.Length);

                memoryStream.WriteByte((byte)(checksum & 0xFF));
                memoryStream.WriteByte((byte)((checksum & 0xFF00) >> 8));

                return memoryStream.ToArray();
            }
        }


        private void ProcessReceivedRequest(PeerProtocolRequest request, byte[] payload)
        {
            ReceivedRequest?.Invoke(this, new PeerProtocolReceivedRequestEventArgs() { Request = request, Payload = payload });

            // Cleared only after the handler returns, so the payload array handed to the event is
            // a separate copy and is not the buffer.
            ResponseBufferLength = 0;
        }


        private void ProcessReceivedResponse(PeerProtocolRequest request, PeerProtocolStatus status)
        {
            Logger.Debug(DEBUG_TAG, "Processing response...");

            // A response that does not match is dropped without touching State or signalling, so
            // Request keeps waiting until it times out.
            if (request != LastSentRequest)
            {
                Logger.Warn(DEBUG_TAG, "Opps -- does not match sent last request -- ignore response!", null);
            
                ResponseBufferLength = 0;
            }
            else
            {
                Logger.Debug(DEBUG_TAG, "Matches last sent request -- great!");

                // Every status other than SUCCESS is treated as a failure, with the read-failed
                // error code.
                if (status == PeerProtocolStatus.SUCCESS)
                {
                    State = PeerProtocolState.REQUEST_SUCCSESSFUL;
                }
                else
                {
                    State = PeerProtocolState.REQUEST_FAILED;

                    Logger.Warn(DEBUG_TAG, $"Request failed for {LastSentRequest}, resulting in status: {status}", null);

                    ResponseException = new DigitalKeyException(DigitalKeyErrorCode.BluetoothReadFailed, (int)LastSentRequest);
                }
                
                LastSentRequest = PeerProtocolRequest.CONNECTED_INQUIRY; 
                ResponseBufferLength = 0;


                // Set last, so the waiting Request sees the final State, ResponseException and
                // ResponsePayload.
                RequestResponseReceived.Set(); 
            }
            
        }




        /// <summary>
        /// Called for each chunk from the transport. It appends the chunk, waits until a full
        /// packet is present, checks the length and CRC, strips the header, and dispatches by type.
        /// </summary>
        protected override void ReceivedTransportData(byte[] data)
        {
            var length = data.Length;

            Logger.Debug(DEBUG_TAG, $"Received {length} bytes"); 

            // Using >= rejects a chunk that would exactly fill the buffer, so at most
            // MAX_RESPONSE_BUFFER_SIZE - 1 bytes are held. On overflow the whole chunk is dropped
            // and the partial data already buffered is discarded.
            if ((ResponseBufferLength + length) >= MAX_RESPONSE_BUFFER_SIZE)
            {
                // should *NEVER* happen
                Logger.Warn(DEBUG_TAG, $"Buffer flooded! This should *NOT* happen!", null);
                ResponseBufferLength = 0;
                return; 
            }

            Buffer.BlockCopy(data, 0, ResponseBuffer, ResponseBufferLength, length);

            ResponseBufferLength += length;

            Logger.Debug(DEBUG_TAG, $"Data so far received: {ByteHelper.ByteArrayToString(ResponseBuffer, ResponseBufferLength).MaskWithStars()}");


            if (ResponseBufferLength < 4)
            {
                // need atleast four so that we can get full length of packet
                Logger.Debug(DEBUG_TAG, $"Not a full header");
                return; 
            }

            // Little-endian length of the whole packet. For example, bytes 0x0A and 0x00 give 10.
            var packetLength = ResponseBuffer[2] + (ResponseBuffer[3] << 8);

            Logger.Debug(DEBUG_TAG, $"Packet length extracted: {packetLength} bytes, including header length"); 


            // Returns and waits for further chunks. Once a packet is handled the count is reset,
            // so any bytes in the buffer past packetLength are not kept.
            if (ResponseBufferLength < packetLength)
            {
                // not full packet...
                Logger.Debug(DEBUG_TAG, $"Not a full packet (only {ResponseBufferLength} bytes)");
                return; 
            }


            Logger.Debug(DEBUG_TAG, $"Full packet received; {ByteHelper.ByteArrayToString(ResponseBuffer, ResponseBufferLength).MaskWithStars()}");

            if (packetLength < 6)
            {
                // incorrect packet, least we have should be '6' [CMD, CMDTYPE, LEN, LEN, CHECK, CHECK]
                Logger.Warn(DEBUG_TAG, $"Packet is invalid - too small - dumping/resetting response-buffer", null);

                ResponseBufferLength = 0;
                return; 
            }

            // The checksum is stored low byte first in the last two bytes. It is compared with a
            // CRC16 over everything before them, the same way CreateProtocolPacket computes it.
            var packetChecksum = ResponseBuffer[packetLength - 2] + (ResponseBuffer[packetLength - 1] << 8);
            var calculated = ByteHelper.CalculateCRC16(ResponseBuffer, packetLength - 2); 

            Logger.Debug(DEBUG_TAG, $"Reference CRC: {calculated}, received CRC: {packetChecksum}");

            if (packetChecksum != calculated)
            {
                Logger.Warn(DEBUG_TAG, $"Invalid checksum - dumping/resetting response-buffer", null);

                ResponseBufferLength = 0;
                return; 
            }

    
            // Raw bytes are cast without range checks. A type byte that is neither REQUEST nor
            // RESPONSE falls to the default branch.
            var cmd = (PeerProtocolRequest)ResponseBuffer[0];
            var type = (PeerProtocolType)ResponseBuffer[1];

            Logger.Debug(DEBUG_TAG, $"Recevied request/response: {cmd.ToString()}, type: {type.ToString()}");


            // For responses this count includes the status byte. A 10-byte response packet, for
            // example, gives 4: one status byte plus 3 data bytes.
            var payloadLength = packetLength - 4 - 2; // 4 = cmd + type + 2 bytes for len - 2 bytes for checksum

            Logger.Debug(DEBUG_TAG, $"Payload length: {payloadLength}");

            // Cleared on every packet so that no payload from an earlier packet survives.
            ResponsePayload = new byte[0]; 

            if (payloadLength > 0)
            {
                ResponsePayload = new byte[payloadLength];
                Buffer.BlockCopy(ResponseBuffer, 4, ResponsePayload, 0, payloadLength);
            }


            switch (type)
            {
                case PeerProtocolType.REQUEST:
                {
                    Logger.Debug(DEBUG_TAG, $"It's a request!");

                    ProcessReceivedRequest(cmd, ResponsePayload);
                    break;
                }
                case PeerProtocolType.RESPONSE:
                {
                    Logger.Debug(DEBUG_TAG, $"It's a response!");

                    // A response without a status byte is discarded. No signal is sent, so a
                    // pending Request ends by timing out.
                    if (payloadLength < 1)
                    {
                        Logger.Warn(DEBUG_TAG, $"Missing status payload for response - dumping/resetting response-buffer", null);
                        ResponseBufferLength = 0;
                        break;
                    }

                    var responseStatus = (PeerProtocolStatus)ResponsePayload[0];

                    Logger.Debug(DEBUG_TAG, $"Response status: {responseStatus.ToString()}");
                    

                    // Strips the status byte so that Request returns only the data that follows
                    // it.
                    var payload = new byte[ResponsePayload.Length - 1];
                    
                    Buffer.BlockCopy(ResponsePayload, 1, payload, 0, payload.Length);
                    
                    ResponsePayload = payload;


                    ProcessReceivedResponse(cmd, responseStatus); 
                    break;
                }
                default: 
                {
                    Logger.Debug(DEBUG_TAG, $"Ignored recevied data/type...");
                    // Unknown packet types are discarded and the buffer is cleared for the next
                    // packet.
                    ResponseBufferLength = 0;
                    break;
                }
            }

        }

    }
}
