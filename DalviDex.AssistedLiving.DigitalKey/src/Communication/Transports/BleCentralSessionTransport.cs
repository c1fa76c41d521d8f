/*
 * Base BLE central transport that finds a peripheral through the Bluetooth manager, connects to
 * it, discovers its services and asks for a larger MTU. It then hands over to the subclass hooks
 * SetupServices and SetupCharacteristics to bind the GATT items they need. SetupTransport creates
 * the device only once and subscribes to its connection and service events. Cleanup undoes this by
 * unsubscribing, disconnecting and destroying the device, so a later setup starts from scratch.
 * Subclasses share the device field, and TryFindService works only once setup has created a
 * device.
 */
#nullable enable
using System;
using SharedCore.Logging;
using System.Linq;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using System.Diagnostics;
using DalviDex.Bluetooth;
using DalviDex.Bluetooth.Transport;
using DalviDex.Bluetooth.Interfaces;

namespace DalviDex.AssistedLiving.DigitalKey.Communication.Transports
{
	internal abstract class BleCentralSessionTransport : AbstractTransport
	{
		readonly string serialnumber;
		readonly string bluetoothAddress;
		/// <summary>
		/// Not readonly because it is replaced when the created device reports a different
		/// identifier, so later setups pass the updated value to CreateBluetoothDevice.
		/// </summary>
		string identifier;
		
		/// <summary>
		/// Null until SetupTransport creates it and null again after Cleanup; subclasses read
		/// services and the MTU from it.
		/// </summary>
		protected IBluetoothDevice? device;
		
		readonly string DEBUG_TAG = nameof(BleCentralSessionTransport);
		protected abstract bool SetupServices();
		protected abstract Task<bool> SetupCharacteristics();

		public event EventHandler? ServicesChanged;
		public event EventHandler<string>? OnIdentifierHasBeenDiscovered;

		public BleCentralSessionTransport(IBluetoothManager bluetoothManager, string serialnumber, string bluetoothAddress, string identifier)
		{
			// The serial number is added to the tag so that log lines from several devices can be
			// told apart.
			DEBUG_TAG = $"{serialnumber} - {DEBUG_TAG}";
			BluetoothManager = bluetoothManager;
			this.serialnumber = serialnumber;
			this.bluetoothAddress = bluetoothAddress;
			this.identifier = identifier;
		}

		internal IBluetoothManager BluetoothManager { get; }
		public override TransportType TransportType => TransportType.Ble;
		/// <summary>
		/// Falls back to 23, the minimum ATT MTU of the BLE standard, while no device exists.
		/// </summary>
		internal int Mtu => device?.Mtu ?? 23;

		/// <summary>
		/// Unsubscribes before disconnecting, so this transport's handlers are not run for a device
		/// that is being torn down. With no device, only the base cleanup runs.
		/// </summary>
		public async override Task<bool> Cleanup(bool forced = false)
		{
			if (device != null)
			{
				device.ServicesChanged -= Device_ServicesChanged;
				device.ConnectionStateChanged -= Device_ConnectionStateChanged;
				await device!.Disconnect();
				await BluetoothManager.DestroyBluetoothDevice(device);
				device = null;
			}

			return await base.Cleanup(forced);
		}

		public override string? GetRemoteAddress()
		{
			return bluetoothAddress;
		}

		public override string? GetRemoteName()
		{
			return serialnumber;
		}

		internal bool IsServiceAvailable(string serviceUuid)
		{
			return TryFindService(serviceUuid, out _);
		}

		/// <summary>
		/// Throws BluetoothException if called before SetupTransport has created a device. Matching
		/// compares parsed Guids, so the letter case of the UUID string does not matter; a miss is
		/// logged as a warning.
		/// </summary>
		protected bool TryFindService(string serviceUuid, out IService? service)
		{
			if (device == null)
			{
				throw new BluetoothException("Transport not setup");
			}

			service = device.Services.FirstOrDefault(a => a.Uuid == new Guid(serviceUuid));

			if (service == null)
			{
				Logger.Warn(DEBUG_TAG, $"No service with uuid: {serviceUuid} found");
				service = null; 
				return false;
			}

			return true;
		}

		/// <summary>
		/// Unlike TryFindService it needs no device and logs a miss as an error. A malformed UUID
		/// string makes new Guid throw FormatException.
		/// </summary>
		protected bool TryFindCharacteristic(string characteristicUuid, IService service, out ICharacteristic? characteristic)
		{
			characteristic = service.Characteristics.FirstOrDefault(c => c.Uuid == new Guid(characteristicUuid));

			if (characteristic == null)
			{
				Logger.Error(DEBUG_TAG, $"No characteristic with uuid: {characteristicUuid} found");
				return false;
			}

			return true;
		}

		/// <summary>
		/// The steps run in a fixed order: create the device once, sync the identifier, connect,
		/// discover services, request the MTU, then run the subclass setup. Each failing step
		/// throws. A BluetoothException ends in Cleanup and a false result; any other exception
		/// ends in Cleanup and is rethrown. The timeout parameter is not read here.
		/// </summary>
		protected override async Task<bool> SetupTransport(TimeSpan timeout, CancellationToken cancellationToken)
		{
			var createDeviceStopwatch = Stopwatch.StartNew();
			ConnectionState state = default;
			bool? createdByDiscovery = null;

			try
			{
				// Reuses an existing device on repeated setups, so each device gets its event
				// handlers subscribed only once.
				if (device == null)
				{
					device = await BluetoothManager.CreateBluetoothDevice(serialnumber, cancellationToken, bluetoothAddress, identifier);
					createdByDiscovery = device.CreatedByDiscovery;

					device.ConnectionStateChanged += Device_ConnectionStateChanged;
					device.ServicesChanged += Device_ServicesChanged;
				}

				createDeviceStopwatch.Stop();

				// Example: the transport is built with identifier "A" but the manager returns a
				// device identified as "B"; the field becomes "B" and listeners receive "B".
				if (device.Identifier != identifier)
				{
					identifier = device.Identifier;
					OnIdentifierHasBeenDiscovered?.Invoke(this, identifier);
				}

				state = await device.Connect();

				if (state != ConnectionState.Connected)
				{
					throw new BluetoothException("Bluetooth connect failed");
				}

				Logger.Info(DEBUG_TAG, "Connected to device");

				Logger.Info(DEBUG_TAG, "Service Discovery");

				//create guid for debugging purpose
				await device.DiscoverServices(Guid.NewGuid());

				Logger.Info(DEBUG_TAG, $"Request MTU");
				// The granted MTU may be below 512 and is read back from device.Mtu, which the Mtu
				// property and subclasses use.
				await device.RequestMTU(512);

				Logger.Info(DEBUG_TAG, $"New MTU: {device.Mtu}");

				// Services come before characteristics because subclasses look their
				// characteristics up in the service they store here.
				if (!SetupServices())
				{
					throw new BluetoothException("Failed setting up Services");
				}

				var result = await SetupCharacteristics();

				if (!result)
				{
					throw new BluetoothException("Failed setting up Characteristics");
				}

				return true;
			}
			catch (BluetoothException e)
			{
				Logger.Error(DEBUG_TAG, $"BluetoothException while setting up transport. Ex: {e.Message}", e);
				if (e is BleException bleException) 
				{
					// GattStatus.Error is reported as its own event, and every other GATT status
					// goes to a generic event with the code attached. The device may already be
					// null here, hence the empty-string fallbacks.
					if (bleException.GattStatus == BleGattStatus.Error)
					{
						Logger.Warn(DEBUG_TAG, "(Status = 133) GATT_ERROR");
						var eventName = "Gatt133 Detected";
						var errorProps = new Dictionary<string, string>
						{
							{ "ProfileState", device?.ConnectionState.ToString() ?? string.Empty },
							{ "CreatedByDiscovery", device?.CreatedByDiscovery.ToString() ?? string.Empty },
						};
						OnTrackAppCenterEvent(eventName, errorProps);
					}
					else
					{
						var eventName = "Unhandled GattError Detected";
						var errorProps = new Dictionary<string, string>
						{
							{ "ProfileState", device?.ConnectionState.ToString() ?? string.Empty },
							{ "ErrorCode", bleException.GattStatus.ToString() },
							{ "CreatedByDiscovery", device?.CreatedByDiscovery.ToString() ?? string.Empty },
						};
						OnTrackAppCenterEvent(eventName, errorProps);
					}
				}
				await Cleanup();
				return false;
			}
			catch (Exception ex)
			{
				Logger.Error(DEBUG_TAG, $"Exception while setting up transport. Ex: {ex.Message}", ex);
				await Cleanup();
				throw;
			}
			finally
			{
				// Runs on success and on failure. createdByDiscovery stays null when the device
				// already existed or creation threw, and then prints as an empty string. state
				// keeps its default value if Connect was never reached.
				OnTrackAppCenterEvent("Bluetooth device created", new Dictionary<string, string>
				{
					{ "CreatedByDiscovery", createdByDiscovery.ToString()! },
					{ "CreationTimeTaken", createDeviceStopwatch.Elapsed.TotalSeconds.ToString("F3") },
					{ "ConnectionState", state.ToString() },
				});
			}
		}

		protected override void Dispose(bool disposing)
		{
			if (disposing)
			{
				// Drops the subscribers so that listeners are not kept by a disposed transport.
				OnIdentifierHasBeenDiscovered = null;
				ServicesChanged = null;
			}
			base.Dispose(disposing);
		}

		/// <summary>
		/// Connected follows every change to Connected or Disconnected, but the transport events
		/// fire only on a direct transition between the two. For example, going from Connecting to
		/// Connected sets Connected to true without calling TransportConnected. All other states
		/// are ignored.
		/// </summary>
		void Device_ConnectionStateChanged(object? sender, ConnectionStateChangedEventArgs e)
		{
			switch (e.NewState)
			{
				case ConnectionState.Connected:
					Connected = true;

					// Only trigger transport connected event if last state was disconnected
					if (e.PreviousState == ConnectionState.Disconnected)
					{
						TransportConnected();
					}
					break;
				case ConnectionState.Disconnected:
					Connected = false;

					// Only trigger transport disconnected event if last state was connected
					if (e.PreviousState == ConnectionState.Connected)
					{
						TransportDisconnected();
					}
					break;
			}
		}

		void Device_ServicesChanged(object? sender, EventArgs e)
		{
			// Re-raises the device's event with this transport as the sender.
			ServicesChanged?.Invoke(this, e);
		}
	}
}
