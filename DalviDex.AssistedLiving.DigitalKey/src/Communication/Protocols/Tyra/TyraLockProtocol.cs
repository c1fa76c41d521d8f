/*
 * Frames, sends and parses packets for a lock link over an AbstractTransport, and pairs each
 * outgoing request with its reply. Request and Respond both go through WritePacket, which builds a
 * packet of command byte, little-endian length, three challenge bytes, payload and CRC16,
 * serialises writes with WriteMutex and, for requests, waits on OutgoingRequestReceivedResponse.
 * ReceivedTransportData reassembles incoming chunks in ResponseBuffer, checks length and CRC, then
 * completes the pending request, raises OnReceivedAsync, or raises OnReceivedRequest. An incoming
 * request closes the WaitingForResponseOnIncomingRequest gate so new Requests wait until Respond
 * reopens it, and State, ResponsePayload and ResponseException carry each outcome from the receive
 * path to the waiting writer.
 */
using Newtonsoft.Json.Bson;
using SharedCore.Exceptions;
using SharedCore.Helpers;
using SharedCore.Logging;
using System;
using System.IO;
using System.Threading;
using System.Threading.Tasks;
using DalviDex.AssistedLiving.DigitalKey.Communication.Transports;
using DalviDex.AssistedLiving.DigitalKey.Exceptions;
using DalviDex.Bluetooth;
using DalviDex.Bluetooth.Transport;

namespace DalviDex.AssistedLiving.DigitalKey.Communication.Protocols.Tyra
{
	/// <summary>
	/// Data of an incoming packet handed to event handlers; Payload excludes the header, any status
	/// byte and the CRC.
	/// </summary>
	class TyraLockProtocolReceivedRequestEventArgs : EventArgs
	{
		public TyraLockProtocolCommand Command { get; set; }
		public byte[] Payload { get; set; } = new byte[0];
	}

	/// <summary>
	/// Used for upstream packets that are not requests, adding the status byte read from offset 6.
	/// </summary>
	class TyraLockProtocolReceivedAsyncEventArgs : TyraLockProtocolReceivedRequestEventArgs
	{
		public TyraLockProtocolErrorCode ErrorCode { get; set; }
	}

	class TyraLockProtocol : AbstractTransportProtocol<AbstractTransport>
	{
		public event EventHandler<TyraLockProtocolReceivedAsyncEventArgs> OnReceivedAsync;
		public event EventHandler<TyraLockProtocolReceivedRequestEventArgs> OnReceivedRequest;

		public override int Id
		{
			internal set
			{
				base.Id = value;
				DEBUG_TAG = $"{Id} - {nameof(TyraLockProtocol)}";
			}
		}


		private string DEBUG_TAG = nameof(TyraLockProtocol);
		private readonly object receiveLock = new object();

		/// <summary>
		/// Challenge bytes 3 to 5 of the last packet that passed the CRC check; empty until then,
		/// in which case WritePacket sends random bytes.
		/// </summary>
		private byte[] LastReceivedChallenge;

		/// <summary>
		/// Outcome of the current exchange, written by WritePacket and by the receive path and read
		/// by WritePacket after its wait.
		/// </summary>
		private TyraLockProtocolState State;
		/// <summary>
		/// Command of the request awaiting a reply, 0 when none; downstream packets for any other
		/// command are dropped.
		/// </summary>
		private TyraLockProtocolCommand LastRequestedCommand;
		private byte[] ResponsePayload;
		private Exception ResponseException;

		private const int DEFAULT_TIMEOUT_SECONDS = 5;
		/// <summary>
		/// Largest packet length accepted; the reassembly buffer has this size.
		/// </summary>
		private const int MAX_RESPONSE_BUFFER_SIZE = 256;
		private readonly byte[] ResponseBuffer;
		/// <summary>
		/// Bytes currently buffered; set back to 0 after each handled packet, on a bad length or
		/// CRC, and before each request is written.
		/// </summary>
		private int ResponseBufferLength;

		/// <summary>
		/// One permit, so only one packet write and its wait for a reply run at a time.
		/// </summary>
		private readonly SemaphoreSlim WriteMutex;

		// Response pending: If we're waiting for an incoming response, we block.
		private readonly AutoResetEvent OutgoingRequestReceivedResponse;

		// Inverted: When we're responding to an incoming request, we block.
		private readonly ManualResetEvent WaitingForResponseOnIncomingRequest;

		public TyraLockProtocol(AbstractTransport transport) : base(transport)
		{
			LastReceivedChallenge = new byte[0];
			State = TyraLockProtocolState.IDLE;
			LastRequestedCommand = 0;
			ResponseException = null;
			ResponsePayload = new byte[0];
			ResponseBuffer = new byte[MAX_RESPONSE_BUFFER_SIZE];
			ResponseBufferLength = 0;
			WriteMutex = new SemaphoreSlim(1);
			OutgoingRequestReceivedResponse = new AutoResetEvent(false);
			// The incoming-request gate starts open so the first Request does not wait.
			WaitingForResponseOnIncomingRequest = new ManualResetEvent(initialState: true);
		}

		public Task<byte[]> Request(TyraLockProtocolCommand command)
		{
			return Request(command, DEFAULT_TIMEOUT_SECONDS);
		}

		public Task<byte[]> Request(TyraLockProtocolCommand command, int timeoutSeconds)
		{
			return Request(command, new byte[0], timeoutSeconds);
		}

		public Task<byte[]> Request(TyraLockProtocolCommand command, byte[] payload)
		{
			return Request(command, payload, DEFAULT_TIMEOUT_SECONDS);
		}

		/// <summary>
		/// The gate wait, the WriteMutex wait and the reply wait may each use up to timeoutSeconds,
		/// so with the default 5 a call can take about 15 seconds before timing out.
		/// </summary>
		public async Task<byte[]> Request(TyraLockProtocolCommand command, byte[] payload, int timeoutSeconds)
		{
			Logger.Debug(DEBUG_TAG, "Await (and possibly block) for any ongoing response to be sent");
			// If this value is BLOCKED, we're responding to an incoming request, dont send a request before then.
			var responseWaitSuccess = await Task.Run(() => WaitingForResponseOnIncomingRequest.WaitOne(TimeSpan.FromSeconds(timeoutSeconds)));
			if (!responseWaitSuccess)
			{
				throw new DigitalKeyException(DigitalKeyErrorCode.BluetoothCommandTimeout, "Timeout waiting for response to incoming request");
			}

			Logger.Debug(DEBUG_TAG, "Wait done - proceed with sending our request");
			var correspondingResponsePayload = await WritePacket(TyraLockProtocolType.REQUEST, command, payload, timeoutSeconds);
			return correspondingResponsePayload;
		}

		public async Task Respond(TyraLockProtocolCommand command, TyraLockProtocolErrorCode errorCode)
		{
			await Respond(command, errorCode, new byte[0]);
		}

		/// <summary>
		/// Sends the status byte followed by the payload, e.g. a status plus 2 payload bytes gives
		/// 3 bytes, which WritePacket wraps in an 11-byte packet.
		/// </summary>
		public async Task Respond(TyraLockProtocolCommand command, TyraLockProtocolErrorCode errorCode, byte[] payload)
		{
            int destinationSize = 1;
            if (payload.Length > 0)
                destinationSize += payload.Length;

            var destination = new MemoryStream(destinationSize);
            destination.WriteByte((byte)errorCode);
            if (payload.Length > 0)
                destination.Write(payload, 0, payload.Length);
			try
			{
				// A response never waits for a reply; the one-second timeout only bounds the
				// WriteMutex wait.
				await WritePacket(TyraLockProtocolType.RESPONSE, command, destination.ToArray(), 1);
			}
			finally
			{
				Logger.Debug(DEBUG_TAG, "Release (any) blocked requests");
				// Reopened in finally so a failed write still lets waiting Requests proceed.
				WaitingForResponseOnIncomingRequest.Set();
			}
		}

		protected override void Dispose(bool disposing)
		{
			if (disposing)
			{
				OnReceivedRequest = null;
				OnReceivedAsync = null;
			}
			base.Dispose(disposing);
		}

		/// <summary>
		/// Called with each transport chunk; packets are reassembled and dispatched under
		/// receiveLock, so chunks are handled one at a time.
		/// </summary>
		protected override void ReceivedTransportData(byte[] data)
		{
			TyraLockProtocolCommand command;
			TyraLockProtocolErrorCode statusCode;
            
			lock (receiveLock)
			{
                int dataLength = data.Length;
				Logger.Debug(DEBUG_TAG, "Received " + dataLength + " bytes");
				// The total must stay below 256; a chunk that would reach it is dropped while the
				// bytes already buffered are kept.
				if (ResponseBufferLength + dataLength >= MAX_RESPONSE_BUFFER_SIZE)
				{
					Logger.Warn(DEBUG_TAG, "Buffer flooded! This should *NOT* happen!");
					return;
				}
				System.Buffer.BlockCopy(data, 0, ResponseBuffer, ResponseBufferLength, dataLength);
				ResponseBufferLength += dataLength;


				Logger.Debug(DEBUG_TAG, "Data so far received: " + ByteHelper.ByteArrayToString(ResponseBuffer, ResponseBufferLength).MaskWithStars());
				// 2. Do we even have a header?
				if (ResponseBufferLength < 6)
				{
					// Six bytes cover the command byte, two length bytes and three challenge
					// bytes.
					Logger.Debug(DEBUG_TAG, "Not a full header");
					return;
				}


				// (What length is the packet?)
				int packetLength = ResponseBuffer[1] + (ResponseBuffer[2] << 8);
				Logger.Debug(DEBUG_TAG, "Packet length extracted: " + packetLength + " bytes, including header length");
				// The length field is little-endian and counts the whole packet with header and
				// CRC, e.g. bytes 12 and 0 mean 12; 8 is header plus CRC with no payload, so
				// anything outside 8 to 256 makes the buffered data be discarded.
				if (packetLength < 8 || packetLength > MAX_RESPONSE_BUFFER_SIZE)
				{
					Logger.Warn(DEBUG_TAG, $"Invalid packet length {packetLength} - dumping/resetting response-buffer");
					this.ResponseBufferLength = 0;
					return;
				}
				// Maybe we simply have not received the whole thing yet
				if (ResponseBufferLength < packetLength)
				{
					Logger.Debug(DEBUG_TAG, "Not a full packet (only " + ResponseBufferLength + " bytes)");
					return;
				}

				Logger.Debug(DEBUG_TAG, "Full packet received; " + ByteHelper.ByteArrayToString(ResponseBuffer, ResponseBufferLength).MaskWithStars());


				if (ResponseBufferLength < 9)
				{
					Logger.Warn(DEBUG_TAG, $"Packet is invalid - too small. Length: {ResponseBufferLength}");
					return;
				}

				// The CRC sits little-endian in the last two bytes of this packet and covers every
				// byte before it.
				int receivedCRC = ResponseBuffer[packetLength - 2] + (ResponseBuffer[packetLength - 1] << 8);
				int calculatedCRC = ByteHelper.CalculateCRC16(ResponseBuffer, packetLength - 2);

				// We need this, we cannot check the CRC per entire responseBuffer as it might contain anything past the end of this packet
				if (receivedCRC != calculatedCRC)
				{
					Logger.Warn(DEBUG_TAG, "Reference CRC: " + calculatedCRC + ", received CRC: " + receivedCRC);
					Logger.Warn(DEBUG_TAG, "Invalid checksum - dumping/resetting response-buffer");
					this.ResponseBufferLength = 0;
					return;
				}



				Logger.Debug(DEBUG_TAG, "Reference CRC: " + calculatedCRC + ", received CRC: " + receivedCRC);
				// header
				byte commandField = ResponseBuffer[0];
				// The high bit marks a device-initiated packet; the low seven bits are the
				// command.
				command = (TyraLockProtocolCommand)(commandField & 127);
				bool isUpstream = (commandField & 128) == 128;

				Logger.Debug(DEBUG_TAG, "Extracted command; " + command);
				Logger.Debug(DEBUG_TAG, "Extracted isUpstream; " + isUpstream);

				// If we're reading the buffer, all the data is now here... or else it wouldnt be done reading, right?
				// Full packet is available, even with the very lastest bytes, Lets just check the command
				Logger.Debug(DEBUG_TAG, "Full packet IS available in responseBuffer");

				
				// The challenge is taken from every packet that passed the CRC check, so the next
				// write answers the most recent one.
				LastReceivedChallenge = new byte[3];
				System.Buffer.BlockCopy(ResponseBuffer, 3, LastReceivedChallenge, 0, 3);

				bool isResponse = true;
				// Only the two FOTA commands are device-initiated requests; any other upstream
				// packet is parsed like a response.
				if (isUpstream)
				{
					switch (command)
					{
						case TyraLockProtocolCommand.CMD_B3FOTA_REQUEST_DATA:
						case TyraLockProtocolCommand.CMD_B3FOTA_TRANSFER_COMPLETE:
							isResponse = false;
							break;
						default:
							break;
					}
				}

				// Excludes the 6-byte header and 2-byte CRC, e.g. a 12-byte packet carries 4
				// bytes.
				int payloadLength = packetLength - 6 - 2;

				Logger.Debug(DEBUG_TAG, "Raw packet payload length: " + payloadLength);
				ResponsePayload = new byte[0];
				statusCode = TyraLockProtocolErrorCode.CMD_ERROR_NO_ERROR;
				if (isResponse)
				{
					Logger.Debug(DEBUG_TAG, "Process as a response!");
					payloadLength--; // Account for Command status code
					// For responses byte 6 is the status and the payload starts at 7, e.g. a
					// 12-byte packet gives 3 payload bytes.
					statusCode = (TyraLockProtocolErrorCode)ResponseBuffer[6];
					Logger.Debug(DEBUG_TAG, "Response status code: " + statusCode);
					if (payloadLength > 0) {
						ResponsePayload = new byte[payloadLength];
						System.Buffer.BlockCopy(ResponseBuffer, 7, this.ResponsePayload, 0, payloadLength);
					}
				}
				else
				{
					Logger.Debug(DEBUG_TAG, "Process as a request!");
					if (payloadLength > 0) {
						ResponsePayload = new byte[payloadLength];
						System.Buffer.BlockCopy(ResponseBuffer, 6, this.ResponsePayload, 0, payloadLength);
					}
				}

				// DEBUG
                // MaskWithStars() is an expensive string operation, run it inside the lambda so it only runs when actually logging on debug mode
				if (isUpstream)
				{
					Logger.Debug(DEBUG_TAG, "Upstream packet received for command: {0} StatusCode: {1} PayLoad: {2}",
                        () => new object[] {
                            command.ToString(),
                            statusCode.ToString(),
                            ByteHelper.ByteArrayToString(this.ResponsePayload).MaskWithStars()
                        });
						

					// Its upstream, process it as a request.
					// But notice that it might be one of the two request types we know of.
					if (!isResponse)
					{
						// With no subscriber the gate stays open and nothing answers the request
						// here.
						if (OnReceivedRequest != null)
						{
							Logger.Debug(DEBUG_TAG, string.Format("Prepare to deal with incoming request..."));
							Logger.Debug(DEBUG_TAG, "Enable block/wait on outgoing requests until we've received our response.P");
							// Closed before the handlers run and reopened only when Respond
							// finishes, so Requests made meanwhile wait up to their timeout and
							// then throw.
							WaitingForResponseOnIncomingRequest.Reset();
							OnReceivedRequest.Invoke(this, new TyraLockProtocolReceivedRequestEventArgs
							{
								Command = command,
								Payload = this.ResponsePayload
							});
						}
					}
					else
					{
						// Other upstream packets are notifications with a status code and do not
						// touch the pending request.
						OnReceivedAsync?.Invoke(this, new TyraLockProtocolReceivedAsyncEventArgs
						{
							Command = command,
							ErrorCode = statusCode,
							Payload = this.ResponsePayload
						});
					}

					
					// Upstream packets never complete the pending request, so the buffer is just
					// cleared for the next packet.
					this.ResponseBufferLength = 0;
					return;
				}
				else
				{
					Logger.Debug(DEBUG_TAG, "Not upstream!");
					// Its not upstream - match against the command we're waiting for a response on
					if (command != this.LastRequestedCommand)
					{
						Logger.Warn(DEBUG_TAG, string.Format("Opps -- does not match sent last command -- ignore response! Command Requested: {0} ; Command Received: {1}", this.LastRequestedCommand, command));
						this.ResponseBufferLength = 0;
						return;
					}

					Logger.Debug(DEBUG_TAG, "Matches last sent request -- great!");

					// No error gives SUCCESS; any other status gives FAILED with an exception
					// chosen by the status, which WritePacket throws.
					if(statusCode == TyraLockProtocolErrorCode.CMD_ERROR_NO_ERROR)
					{
						State = TyraLockProtocolState.SUCCESS;
					}
					else
					{
						State = TyraLockProtocolState.FAILED;
						Logger.Warn(DEBUG_TAG, string.Format("Inquiry failed for Command {0} Packet status code: {1}", command, statusCode));
						if (statusCode == TyraLockProtocolErrorCode.CMD_ERROR_INVALID_CMD)
						{
							this.ResponseException = new DigitalKeyException(DigitalKeyErrorCode.BluetoothInvalidCommand, (int)command);
						}
						else if (statusCode == TyraLockProtocolErrorCode.CMD_ERROR_NOT_SUPPORTED)
						{
							this.ResponseException = new DigitalKeyException(DigitalKeyErrorCode.BluetoothCommandNotSupported, (int)command);
						}
						else
						{
							this.ResponseException = new DigitalKeyException(DigitalKeyErrorCode.BluetoothReadFailed, (int)command);
						}
					}
					
					
					Logger.Debug(DEBUG_TAG, "SET LAST CMD TO 0!!");
					// With the command cleared, a duplicate reply for it is dropped by the match
					// check above.
					this.LastRequestedCommand = 0;
					this.ResponseBufferLength = 0;

					// Inform - unblock
					this.OutgoingRequestReceivedResponse.Set();
				}
			}
		}

		/// <summary>
		/// Chooses the challenge bytes for the header: the last received challenge with each byte
		/// XORed by a fixed value, or random bytes when nothing has been received yet.
		/// </summary>
		private Task<byte[]> WritePacket(TyraLockProtocolType type, TyraLockProtocolCommand command, byte[] payload, int timeoutSeconds)
		{
			byte[] challengeArray = new byte[3];
			if (this.LastReceivedChallenge.Length == 3)
			{
				Logger.Debug(DEBUG_TAG, "Using previously received challenge!");
				this.LastReceivedChallenge.CopyTo(challengeArray, 0);
				challengeArray[0] ^= 9;
				challengeArray[1] ^= 5;
				challengeArray[2] ^= 8;
			}
			else
			{
				Logger.Debug(DEBUG_TAG, "Responding with random content");
				SecureRandom.GetBytes(challengeArray);
			}
			return WritePacket(type, command, payload, challengeArray, timeoutSeconds);
		}


		/// <summary>
		/// Builds the framed packet, sends it and, for requests, waits for the receive path to
		/// finish the exchange; returns ResponsePayload on SUCCESS and otherwise throws
		/// ResponseException or a generic error.
		/// </summary>
		private async Task<byte[]> WritePacket(TyraLockProtocolType type, TyraLockProtocolCommand command, byte[] payload, byte[] challengeResponse, int timeoutSeconds)
		{
			Logger.Debug(DEBUG_TAG, "Write packet (type: " + type.ToString() + ") with command: " + command.ToString() + ", timeout: " + timeoutSeconds + "s");


			bool writeSuccess;
			// Lock. Unlock when write is done.
			var waitResult = await WriteMutex.WaitAsync(TimeSpan.FromSeconds(timeoutSeconds));
            if (!waitResult)
            {
                throw new DigitalKeyException(DigitalKeyErrorCode.BluetoothCommandTimeout, (int)command);
            }

            // Header
            var header = new byte[6];
            header[0] = (byte)command;

            // Length 
            int packetSize = 8;
            packetSize += payload.Length; // Payload size
            // Length is written low byte first, e.g. 4 payload bytes give 12, written as 12 and 0.
            header[1] = (byte)(packetSize % 256);
            header[2] = (byte)(packetSize / 256);

            // Challenge / Response
            Array.Copy(challengeResponse, 0, header, 3, challengeResponse.Length);

            var destination = new MemoryStream(packetSize);
			destination.Write(header, 0, header.Length);
			if (payload.Length > 0)
				destination.Write(payload, 0, payload.Length);

			// The CRC covers header and payload and is appended low byte first, matching how the
			// receive path reads it.
			int crc = ByteHelper.CalculateCRC16(destination.ToArray(), (int)destination.Length);
			destination.WriteByte((byte)(crc & 255));
			destination.WriteByte((byte)((crc & 65280) >> 8));


			// Reset last buffer
			if (type == TyraLockProtocolType.REQUEST)
			{
				// State is set before writing because the reply can arrive while Transport.Write
				// is still running; clearing the buffer also drops any leftover partial packet.
				LastRequestedCommand = command;
				ResponseException = null;
				ResponseBufferLength = 0;
				State = TyraLockProtocolState.PENDING_RESPONSE;
			}
			else
			{
				ResponseException = null;
				// Responses expect no reply, so they are marked finished before the write.
				State = TyraLockProtocolState.SUCCESS;
			}

			Exception writeException = null;
			try
			{
				writeSuccess = await Transport.Write(destination.ToArray());
			}
			catch (BluetoothException bluetoothException)
			{
				writeSuccess = false;
				writeException = bluetoothException;
			}
			catch (TimeoutException timeoutException)
			{
				writeSuccess = false;
				writeException = timeoutException;
			}

			if (!writeSuccess)
			{
				Logger.Warn(DEBUG_TAG, $"Failed writing command {command} to transport, WriteException: {writeException?.Message}");
				// The connection flag decides whether the failure is reported as a lost connection
				// or as a write failure.
				if (!Transport.Connected)
				{
					ResponseException = new DigitalKeyException(DigitalKeyErrorCode.BluetoothConnectionLost, (int)command, writeException);
				}
				else
				{
					ResponseException = new DigitalKeyException(DigitalKeyErrorCode.BluetoothWriteFailed, (int)command, writeException);
				}

				State = TyraLockProtocolState.FAILED;
			}
			else
			{
				Logger.Debug(DEBUG_TAG, "Packet written successfully");
			}

			if (State == TyraLockProtocolState.PENDING_RESPONSE)
			{
				// True means no reply set the event within the timeout.
				bool waitTimeout = await Task.Run(() => !OutgoingRequestReceivedResponse.WaitOne(TimeSpan.FromSeconds(timeoutSeconds)));

				if (waitTimeout)
				{
					Logger.Warn(DEBUG_TAG, "Inquiry of command " + command + " timed out!");
					if (Transport.Connected)
					{
						ResponseException = new DigitalKeyException(DigitalKeyErrorCode.BluetoothCommandTimeout, (int)command, $"Inquiry of command {command} timed out!");
					}
					else
					{
						ResponseException = new DigitalKeyException(DigitalKeyErrorCode.BluetoothConnectionLost, (int)command);
					}

					State = TyraLockProtocolState.TIMEOUT;
				}

				Logger.Debug(DEBUG_TAG, "Wait is over -- command is either finished or timedout");
			}
            else
            {
				Logger.Debug(DEBUG_TAG, "Response wasnt pending, probably already arrived");
				// If the response arrived before we were done with the write of the request, we must reset the AutoResetEvent
				OutgoingRequestReceivedResponse.Reset();
			}

			Exception ex = this.ResponseException;

			// Result
			byte[] bytes = new byte[0];
			// Only SUCCESS returns data; FAILED and TIMEOUT normally carry an exception, and any
			// other state without one gets a generic error.
			if (State == TyraLockProtocolState.SUCCESS)
			{
				bytes = ResponsePayload;
			}
			else if (ex == null)
			{
				ex = new SharedCoreException(SharedCoreErrorCode.Unknown, (int)command, $"Inquire failed for unknown reason. Current State: {State}");
			}


			// Let other requests and responses come through!
			WriteMutex.Release();
			// The mutex is released before throwing so a failed exchange does not block later
			// writes.
			if (ex != null)
			{
				throw ex;
			}

			return bytes;
		}
	}
}
