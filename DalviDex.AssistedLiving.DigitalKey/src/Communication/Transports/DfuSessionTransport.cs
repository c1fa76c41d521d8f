/*
 * Adapts the BLE transport to IMcuMgrTransport for the DFU protocol. Requests are written to one
 * SMP characteristic, and responses come back as notifications on it. Each write resets a shared
 * receive buffer and an AutoResetEvent. The notification handler appends chunks until the expected
 * length from the header is reached, then signals the event that Send waits on for up to 15
 * seconds. SetupTransport does nothing, so WriteTransportData connects when needed: while the
 * device is missing or disconnected, it runs the full setup up to three times.
 */
#nullable enable
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using SharedCore.Logging;
using DalviDex.Bluetooth;
using DalviDex.Bluetooth.Interfaces;
using DalviDex.AssistedLiving.DigitalKey.Communication.Protocols.DFU;
using DalviDex.AssistedLiving.DigitalKey.Communication.Protocols.DFU.Transport;
using DalviDex.AssistedLiving.DigitalKey.Communication.Protocols.DFU.Response;
using DalviDex.AssistedLiving.DigitalKey.Communication.Protocols.DFU.Exceptions;

namespace DalviDex.AssistedLiving.DigitalKey.Communication.Transports
{
	internal class DfuSessionTransport : BleCentralSessionTransport, IMcuMgrTransport
	{
		readonly string DEBUG_TAG = nameof(DfuSessionTransport);
		IService? smpService;
		/// <summary>
		/// Signalled by the notification handler once a full response is buffered. It is reset
		/// before each write so that an earlier signal cannot complete a new request.
		/// </summary>
		readonly AutoResetEvent waitForResponse = new(false);
		readonly List<IMcuMgrTransport.IConnectionObserver> connectionObservers = new();
		/// <summary>
		/// Holds the response being assembled; the writer, the notification handler and the waiting
		/// Send all use it.
		/// </summary>
		byte[] dataBuffer = Array.Empty<byte>();

		public DfuSessionTransport(IBluetoothManager bluetoothManager, string serialnumber, string bluetoothAddress, string identifier) : base(bluetoothManager, serialnumber, bluetoothAddress, identifier)
		{
			DEBUG_TAG = $"{serialnumber} - {DEBUG_TAG}";
		}

		/// <summary>
		/// Checks only the services already discovered and is false while no device exists; it does
		/// not start a discovery.
		/// </summary>
		internal bool SmpServiceAvailable => device?.Services.Any(service => service.Uuid == new Guid("8d53dc1d-1db7-4cd3-868b-8a527460aa84")) ?? false;
		public ICharacteristic? SmpCharacteristic { get; private set; }

		public void AddObserver(IMcuMgrTransport.IConnectionObserver observer)
		{
			connectionObservers.Add(observer);
		}
		public void Connect(IMcuMgrTransport.IConnectionCallback callback)
		{
			throw new NotSupportedException();
		}

		public McuMgrScheme GetScheme()
		{
			return McuMgrScheme.BLE;
		}

		/// <summary>
		/// Only raises the disconnected notifications; it neither disconnects nor destroys the
		/// device.
		/// </summary>
		public void Release()
		{
			TransportDisconnected();
		}

		public void RemoveObserver(IMcuMgrTransport.IConnectionObserver observer)
		{
			connectionObservers.Remove(observer);
		}

		/// <summary>
		/// Blocks the calling thread: it writes, waits up to 15 seconds for the handler's signal,
		/// then parses the buffered bytes into the requested response type.
		/// </summary>
		public T Send<T>(byte[] payload, Type responseType) where T : McuMgrResponse
		{
			WriteTransportData(payload);

			if (!waitForResponse.WaitOne(TimeSpan.FromSeconds(15)))
			{
				throw new McuMgrException(new TimeoutException("Timeout while waiting for response"));
			}

			var response = McuMgrResponse.BuildResponse<T>(GetScheme(), dataBuffer, responseType);
			// The buffer is cleared after a response has been built; what a timed-out request
			// left behind is cleared by the next write.
			dataBuffer = Array.Empty<byte>();

			if (response is T retResponse)
			{
				return retResponse;
			}

			throw new McuMgrException($"Unexpected response type, Expected: {typeof(T)}  - Got: {response.GetType()}");
		}

		/// <summary>
		/// Write errors, including a failed reconnection, reach the callback at once as
		/// McuMgrDisconnectedException. Waiting and parsing then run on the thread pool, and a
		/// timeout, a parse failure, a wrong type or a success each end in one callback call.
		/// </summary>
		public void Send<T>(byte[] payload, Type responseType, IMcuMgrCallback<T> callback) where T : McuMgrResponse
		{
			try
			{
				WriteTransportData(payload);
			}
			catch (Exception ex)
			{
				callback.OnError(new McuMgrDisconnectedException(ex));
				return;
			}

			_ = Task.Run(() =>
			{
				if (!waitForResponse.WaitOne(TimeSpan.FromSeconds(15)))
				{
					callback.OnError(new McuMgrException(new TimeoutException("Timeout while waiting for response")));
					return;
				}

				McuMgrResponse response;
				try
				{
					response = McuMgrResponse.BuildResponse<T>(GetScheme(), dataBuffer, responseType);
				}
				catch (Exception ex)
				{
					// McuMgrExceptions pass through unchanged; any other exception is wrapped.
					callback.OnError(ex as McuMgrException ?? new McuMgrException(ex));
					return;
				}
				dataBuffer = Array.Empty<byte>();

				if (response is T retResponse)
				{
					callback.OnResponse(retResponse);
					return;
				}

				callback.OnError(new McuMgrException($"Unexpected response type, Expected: {typeof(T)}  - Got: {response.GetType()}"));
			});
		}

		public override Task<bool> Cleanup(bool forced = false)
		{
			// Detaches the notification handler before the base cleanup drops the device, because
			// the next setup subscribes again.
			if (SmpCharacteristic != null)
			{
				SmpCharacteristic.CharacteristicDataRead -= SmpService_CharacteristicDataRead;

			}
			return base.Cleanup(forced);
		}

		protected override void TransportConnected()
		{
			base.TransportConnected();
			// Iterates over a copy so that observers may add or remove observers from inside their
			// callbacks.
			connectionObservers.ToList().ForEach(x => x.OnConnected());
		}

		protected override void TransportDisconnected()
		{
			base.TransportDisconnected();
			connectionObservers.ToList().ForEach(x => x.OnDisconnected());
			// The handler is detached because the next setup after a reconnection subscribes
			// again.
			if (SmpCharacteristic != null)
			{
				SmpCharacteristic.CharacteristicDataRead -= SmpService_CharacteristicDataRead;
			}
		}

		/// <summary>
		/// Opening the transport does not connect; the first write connects through Reconnection.
		/// </summary>
		protected override Task<bool> SetupTransport(TimeSpan timeout, CancellationToken cancellationToken)
		{
			return Task.FromResult(true);
		}

		protected override Task<bool> WriteTransportData(byte[] data)
		{
			// A Disconnecting device also counts as down, so a write is not sent to a link that is
			// closing.
			if (device == null || device.ConnectionState == ConnectionState.Disconnected || device.ConnectionState == ConnectionState.Disconnecting)
			{
				Reconnection();
			}

			if (device == null || SmpCharacteristic == null)
			{
				throw new BluetoothException("Transport not setup");
			}

			// Payloads longer than the MTU are rejected rather than split.
			if (device.Mtu < data.Length)
			{
				throw new InsufficientMtuException(data.Length, device.Mtu - 3);
			}

			Logger.Info(DEBUG_TAG, $"Staring Write reseting receive buffer, existing data: {dataBuffer?.Length == 0}");
			dataBuffer = Array.Empty<byte>();
			// Buffer and event are reset before writing, so the notifications for this request
			// land in an empty buffer.
			waitForResponse.Reset();
			// Written without response; the reply comes back as notifications handled by
			// SmpService_CharacteristicDataRead.
			SmpCharacteristic.Write(data, CharacteristicWriteType.WithoutResponse);
			return Task.FromResult(true);
		}

		protected override bool SetupServices()
		{
			if (TryFindService("8d53dc1d-1db7-4cd3-868b-8a527460aa84", out smpService) && smpService != null)
			{
				Logger.Info(DEBUG_TAG, "Found SmpService Service");
				return true;
			}

			Logger.Warn(DEBUG_TAG, "Unable to find SMP Service");
			return false;
		}

		protected override async Task<bool> SetupCharacteristics()
		{
			if (smpService != null && TryFindCharacteristic("da2e7828-fbce-4e01-ae9e-261174997c48", smpService, out var smpProtocolChar) && smpProtocolChar != null)
			{
				smpProtocolChar.CharacteristicDataRead += SmpService_CharacteristicDataRead;
				SmpCharacteristic = smpProtocolChar;
				Logger.Info(DEBUG_TAG, "Found SmpService Protocol Characteristic");

				Logger.Info(DEBUG_TAG, "Setting Notify");

				// Notifications must be on before any request, because responses arrive only
				// through them.
				await SmpCharacteristic.SetNotificationEnabled(true, false);
				return true;
			}

			Logger.Warn(DEBUG_TAG, "Unable to find SMP Characteristic");
			return false;
		}

		private Task<bool> SetupDfuTransport(CancellationToken cancellationToken)
		{
			// Runs the full base BLE setup that this class's own SetupTransport skips.
			return base.SetupTransport(TimeSpan.FromSeconds(30), cancellationToken);
		}

		/// <summary>
		/// Blocks the caller until the background attempts end: up to three base setups, each of
		/// which cleans up when it fails, so every retry starts with a fresh device. Success
		/// signals the first handle. Running out of retries, or a setup exception caught by the
		/// continuation, signals the second handle, which becomes McuMgrDisconnectedException.
		/// </summary>
		void Reconnection()
		{
			var connectionSuccessfull = new AutoResetEvent(false);
			var connectionFailed = new AutoResetEvent(false);

			_ = Task.Factory.StartNew(async () =>
			{

				for (var retries = 3; retries > 0; retries--)
				{
					if (await SetupDfuTransport(cancellationTokenSource.Token))
					{
						connectionSuccessfull.Set();
						return;
					}
				}

				connectionFailed.Set();
			}).Unwrap().ContinueWith(_ => connectionFailed.Set(), TaskContinuationOptions.NotOnRanToCompletion);

			var events = new WaitHandle[] { connectionSuccessfull, connectionFailed };
			if (WaitHandle.WaitAny(events) == 0)
			{
				Logger.Info(DEBUG_TAG, "Connection succeeded");
			}
			else
			{
				Logger.Info(DEBUG_TAG, "Connection failed");
				throw new McuMgrDisconnectedException();
			}
		}


		/// <summary>
		/// Notifications may split one response into chunks: the first chunk is stored as it is,
		/// and later chunks are appended. The event is set only when the buffer length equals the
		/// length the header announces. For example, if 40 is expected, chunks of 20 and 20 signal
		/// after the second chunk.
		/// </summary>
		void SmpService_CharacteristicDataRead(object? sender, CharacteristicDataEventArgs e)
		{
			if (dataBuffer.Length == 0)
			{
				dataBuffer = e.Data;
			}
			else
			{
				dataBuffer = dataBuffer.Concat(e.Data).ToArray();
			}

			var expectedLength = McuMgrResponse.GetExpectedLength(McuMgrScheme.BLE, dataBuffer);
			if (dataBuffer.Length == expectedLength)
			{
				waitForResponse.Set();
			}
		}
	}
}
