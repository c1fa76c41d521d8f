/*
 * Runs one request-reply exchange at a time over a transport. Inquire writes either the raw
 * payload (for CMD_SEND) or a single command byte, then blocks on an event until
 * ReceivedTransportData has gathered the expected number of bytes or the timeout passes. Both
 * sides share the response buffer, its fill length, the expected length, the state and the event.
 * Inquire resets them before writing; the receive handler zeroes the lengths and sets the event
 * once a reply is complete. A complete reply is returned as a fresh copy, and a write failure or
 * timeout is thrown as an exception.
 */
using System;
using System.IO;
using System.Threading;
using System.Threading.Tasks;
using SharedCore.Helpers;
using SharedCore.Logging;
using DalviDex.AssistedLiving.DigitalKey.Exceptions;
using DalviDex.Bluetooth.Transport;

namespace DalviDex.AssistedLiving.DigitalKey.Communication.Protocols
{
	internal class BootloaderProtocol : AbstractTransportProtocol<AbstractTransport>
	{
		internal enum BootloaderProtocolState
		{
			IDLE,
			INQUIRY_PENDING,
			INQUIRY_SUCCSESSFUL,
			INQUIRY_FAILED,
			INQUIRY_TIMEOUT
		}

		private const int DEFAULT_TIMEOUT_SECONDS = 5;
		/// <summary>
		/// A chunk that would bring the total to 256 bytes or more is dropped whole, so the buffer
		/// holds at most 255 bytes.
		/// </summary>
		private const int MAX_RESPONSE_BUFFER_SIZE = 256;

		private readonly AutoResetEvent InquireResponseReceived = new AutoResetEvent(false);
		private Exception ResponseException;
		private byte[] ResponsePayload = new byte[0];
		private readonly byte[] ResponseBuffer;
		private int ResponseBufferLength;
		private string DEBUG_TAG = "BootloaderProtocol";

		private BootloaderProtocolState State;
		private int ExpectedResponseLength;

		internal BootloaderProtocol(AbstractTransport transport) : base(transport)
		{
			State = BootloaderProtocolState.IDLE;
			ResponseBuffer = new byte[MAX_RESPONSE_BUFFER_SIZE];
			ResponseBufferLength = 0;

			ExpectedResponseLength = 0;
		}

		public override int Id
		{
			internal set
			{
				base.Id = value;
				DEBUG_TAG = $"{Id} - BootloaderProtocol";
			}
		}
		public Task<byte[]> Inquire(BootloaderProtocolCommand command, int expectedNbrOfResponseBytes)
		{
			return Inquire(command, expectedNbrOfResponseBytes, DEFAULT_TIMEOUT_SECONDS);
		}

		public Task<byte[]> Inquire(BootloaderProtocolCommand command, int expectedNbrOfResponseBytes, int timeoutSeconds)
		{
			return Inquire(command, new byte[0], expectedNbrOfResponseBytes, timeoutSeconds);
		}

		public Task<byte[]> Inquire(BootloaderProtocolCommand command, byte[] payload, int expectedNbrOfResponseBytes)
		{
			return Inquire(command, payload, expectedNbrOfResponseBytes, DEFAULT_TIMEOUT_SECONDS);
		}

		public async Task<byte[]> Inquire(BootloaderProtocolCommand command, byte[] payload, int expectedNbrOfResponseBytes, int timeoutSeconds)
		{
			Logger.Debug(DEBUG_TAG, "Send command: {0}, payload: {1}", () => new object[] { command, payload.ByteArrayToString().MaskWithStars() });

			// A second call while one is pending would overwrite the shared buffer and lengths, so
			// it is refused.
			if (State == BootloaderProtocolState.INQUIRY_PENDING)
			{
				throw new DigitalKeyException("Already pending on an inquiry");
			}

			// This is only the stream's starting capacity; the stream grows as it is written.
			int bufferSize = 1;
			if (command == BootloaderProtocolCommand.CMD_SEND)
			{
				bufferSize = payload.Length;
			}
			var ms = new MemoryStream(bufferSize);

			if (command == BootloaderProtocolCommand.CMD_SEND)
			{
				ms.Write(payload, 0, payload.Length);
			}
			else
			{
				ms.WriteByte((byte)command);
			}

			// State is reset before the write so that a reply arriving right after the write
			// already finds the expected length set.
			ResponseBufferLength = 0;
			ExpectedResponseLength = expectedNbrOfResponseBytes;
			ResponseException = null;
			InquireResponseReceived.Reset();
			State = BootloaderProtocolState.INQUIRY_PENDING;

			bool successfulWrite = await Transport.Write(ms.ToArray());

			if (!successfulWrite)
			{
				State = BootloaderProtocolState.INQUIRY_FAILED;
				throw new DigitalKeyException("Failed writing packet data to transport");
			}

			// WaitOne blocks, so it runs on the thread pool. The event is reset before the write,
			// so a Set left over from an earlier late reply does not end this wait.
			bool hasTimedOut = await Task.Run(() =>
			{
				Logger.Debug(DEBUG_TAG, $"Waiting for response, using Timeout: {timeoutSeconds}");
				return !InquireResponseReceived.WaitOne(TimeSpan.FromSeconds(timeoutSeconds));
			});

			// A timeout replaces any recorded exception with a TimeoutException and marks the
			// state, so the code below throws it.
			if (hasTimedOut)
			{
				Logger.Warn(DEBUG_TAG, "Inquiry of command " + command + " timed out!");
				ResponseException = new TimeoutException("Inquiry of command " + command + " timed out!");
				State = BootloaderProtocolState.INQUIRY_TIMEOUT;
			}

			Logger.Debug(DEBUG_TAG, "Wait is over -- command is either finished or timedout. State: " + State);

			if (State == BootloaderProtocolState.INQUIRY_SUCCSESSFUL)
			{
				return ResponsePayload;
			}
			else
			{
				if (ResponseException == null)
				{
					ResponseException = new Exception("Inquire failed for unknown reason");
				}

				throw ResponseException;
			}
		}

		protected override void ReceivedTransportData(byte[] data) {
			int dataLength = data.Length;
			Logger.Debug(DEBUG_TAG, "Received " + dataLength + " bytes");

			// Example: with 250 bytes buffered, a 6-byte chunk gives 256, which is not below the
			// limit, so nothing is copied and the state is unchanged.
			if (ResponseBufferLength + dataLength >= MAX_RESPONSE_BUFFER_SIZE)
			{
				Logger.Warn(DEBUG_TAG, "Buffer flooded! This should *NOT* happen!");
				return;
			}

			Buffer.BlockCopy(data, 0, ResponseBuffer, ResponseBufferLength, dataLength);
			ResponseBufferLength += dataLength;

			// A reply may come in pieces: if 20 bytes are expected, a 12-byte chunk returns here
			// and a following 8-byte chunk reaches 20 and completes the reply.
			if (ResponseBufferLength < ExpectedResponseLength)
			{
				Logger.Warn(DEBUG_TAG, "Not enough data -- we're execting " + ExpectedResponseLength + " bytes in our response...");
				return;
			}

			// With nothing expected, the bytes stay in the buffer and count toward the 256-byte
			// limit until the next Inquire zeroes the length.
			if (ExpectedResponseLength == 0)
			{
				Logger.Warn(DEBUG_TAG, "Got data but NO data expected, discarding this");
				return;
			}

			// Everything buffered is returned, even beyond the expected count: if 4 bytes are
			// expected and 6 arrive in one chunk, the payload is 6 bytes.
			ResponsePayload = new byte[ResponseBufferLength];
			Buffer.BlockCopy(ResponseBuffer, 0, ResponsePayload, 0, ResponseBufferLength);

			State = BootloaderProtocolState.INQUIRY_SUCCSESSFUL;
			// With both lengths zeroed, a late chunk is caught by the zero-expected check instead
			// of being added to this reply.
			ResponseBufferLength = 0;
			ExpectedResponseLength = 0;
			// The state is set before the event, so the waiting Inquire reads INQUIRY_SUCCSESSFUL
			// when it wakes.
			InquireResponseReceived.Set();
		}
	}
}
