/*
 * Binds the Device Information service of a BLE peripheral and exposes its characteristics after
 * reading each one once. The base setup calls SetupServices after service discovery, and it stores
 * the service. SetupCharacteristics then looks up seven characteristics in that service, reads
 * each one it finds and publishes it through its property. A missing characteristic leaves its
 * property null. The transport is read-only: writing data throws NotSupportedException.
 */
#nullable enable
using System;
using System.Threading.Tasks;
using SharedCore.Logging;
using DalviDex.Bluetooth;
using DalviDex.Bluetooth.Interfaces;

namespace DalviDex.AssistedLiving.DigitalKey.Communication.Transports
{
	internal class DeviceInformationSessionTransport : BleCentralSessionTransport
	{
		readonly string DEBUG_TAG = nameof(DeviceInformationSessionTransport);
		/// <summary>
		/// Set by SetupServices and used by SetupCharacteristics; it stays null if the service was
		/// not found.
		/// </summary>
		IService? deviceInformationService;

		public DeviceInformationSessionTransport(IBluetoothManager bluetoothManager, string serialnumber, string bluetoothAddress, string identifier) : base(bluetoothManager, serialnumber, bluetoothAddress, identifier)
		{
			DEBUG_TAG = $"{serialnumber} - {DEBUG_TAG}";
		}

		/// <summary>
		/// Each property is assigned only after its Read completes, so a non-null value was read
		/// during setup; a missing characteristic keeps its property null.
		/// </summary>
		public IReadOnlyCharacteristic? ManufacturerNameCharacteristic { get; private set; }
		public IReadOnlyCharacteristic? ModelNumberCharacteristic { get; private set; }
		public IReadOnlyCharacteristic? SerialNumberCharacteristic { get; private set; }
		public IReadOnlyCharacteristic? HardwareRevisionCharacteristic { get; private set; }
		public IReadOnlyCharacteristic? FirmwareRevisionCharacteristic { get; private set; }
		public IReadOnlyCharacteristic? SoftwareRevisionCharacteristic { get; private set; }
		public IReadOnlyCharacteristic? PnPIdCharacteristic { get; private set; }

		/// <summary>
		/// Returns false only when the service is missing. Absent characteristics are logged as
		/// warnings and skipped, so setup still succeeds with some or all properties null. A Read
		/// that throws leaves the remaining properties unset, and the exception goes to the base
		/// setup, which cleans up.
		/// </summary>
		protected override async Task<bool> SetupCharacteristics()
		{
			if (deviceInformationService == null)
			{
				return false;
			}

			// The extra null check narrows the nullable out value for the compiler;
			// TryFindCharacteristic already returns false when the value is null.
			if (TryFindCharacteristic("00002a29-0000-1000-8000-00805f9b34fb", deviceInformationService, out var manufacturerNameCharacteristic) && manufacturerNameCharacteristic != null)
			{
				await manufacturerNameCharacteristic.Read();
				ManufacturerNameCharacteristic = manufacturerNameCharacteristic;
			}
			else
			{
				Logger.Warn(DEBUG_TAG, "Unable to find manufacturer name characteristic");
			}

			if (TryFindCharacteristic("00002a24-0000-1000-8000-00805f9b34fb", deviceInformationService, out var modelNumberCharacteristic) && modelNumberCharacteristic != null)
			{
				await modelNumberCharacteristic.Read();
				ModelNumberCharacteristic = modelNumberCharacteristic;
			}
			else
			{
				Logger.Warn(DEBUG_TAG, "Unable to find model number characteristic");
			}

			if (TryFindCharacteristic("00002a25-0000-1000-8000-00805f9b34fb", deviceInformationService, out var serialNumberCharacteristic) && serialNumberCharacteristic != null)
			{
				await serialNumberCharacteristic.Read();
				SerialNumberCharacteristic = serialNumberCharacteristic;
			}
			else
			{
				Logger.Warn(DEBUG_TAG, "Unable to find serial number characteristic");
			}

			if (TryFindCharacteristic("00002a27-0000-1000-8000-00805f9b34fb", deviceInformationService, out var hardwareRevisionCharacteristic) && hardwareRevisionCharacteristic != null)
			{
				await hardwareRevisionCharacteristic.Read();
				HardwareRevisionCharacteristic = hardwareRevisionCharacteristic;
			}
			else
			{
				Logger.Warn(DEBUG_TAG, "Unable to find hardware revision characteristic");
			}

			if (TryFindCharacteristic("00002a26-0000-1000-8000-00805f9b34fb", deviceInformationService, out var firmwareRevisionCharacteristic) && firmwareRevisionCharacteristic != null)
			{
				await firmwareRevisionCharacteristic.Read();
				FirmwareRevisionCharacteristic = firmwareRevisionCharacteristic;
			} 
			else
			{
				Logger.Warn(DEBUG_TAG, "Unable to find firmware revision characteristic");
			}

			if (TryFindCharacteristic("00002a28-0000-1000-8000-00805f9b34fb", deviceInformationService, out var softwareRevisionCharacteristic) && softwareRevisionCharacteristic != null)
			{
				await softwareRevisionCharacteristic.Read();
				SoftwareRevisionCharacteristic = softwareRevisionCharacteristic;
			}
			else
			{
				Logger.Warn(DEBUG_TAG, "Unable to find software revision characteristic");
			}

			if (TryFindCharacteristic("00002a50-0000-1000-8000-00805f9b34fb", deviceInformationService, out var pnpIdCharacteristic) && pnpIdCharacteristic != null)
			{
				await pnpIdCharacteristic.Read();
				PnPIdCharacteristic = pnpIdCharacteristic;
			}
			else
			{
				Logger.Warn(DEBUG_TAG, "Unable to find PnP ID characteristic");
			}

			return true;
		}

		protected override bool SetupServices()
		{
			// A false result here makes the base setup throw and clean up, so a device without
			// this service never finishes setup.
			if (TryFindService("0000180a-0000-1000-8000-00805f9b34fb", out deviceInformationService) && deviceInformationService != null)
			{
				Logger.Info(DEBUG_TAG, "Found Device Information service");
				return true;
			}

			Logger.Warn(DEBUG_TAG, "Unable to find Device Information service");
			return false;
		}

		protected override Task<bool> WriteTransportData(byte[] data)
		{
			// Only reads are possible, and the data is reached through the characteristic
			// properties.
			throw new NotSupportedException();
		}
	}
}
