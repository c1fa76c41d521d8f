/*
 * Adapts a BLE central session to a device service that has a single characteristic, used both for
 * writes and for incoming data. SetupServices finds the service by UUID. SetupCharacteristics
 * finds the characteristic in that service, subscribes to its data event and calls
 * SetNotificationEnabled(false, true), the reverse of the arguments the two-characteristic
 * transport uses. Writes go out without response, and Cleanup unsubscribes the handler before the
 * base cleanup runs.
 */
using System.Threading.Tasks;
using SharedCore.Logging;
using DalviDex.Bluetooth;
using DalviDex.Bluetooth.Interfaces;

namespace DalviDex.AssistedLiving.DigitalKey.Communication.Transports
{
	internal class TyraSessionTransport : BleCentralSessionTransport
	{
		private readonly string DEBUG_TAG = "TyraSessionTransport";

		public TyraSessionTransport(IBluetoothManager bluetoothManager, string serialnumber, string bluetoothAddress, string identifier) : base(bluetoothManager, serialnumber, bluetoothAddress, identifier)
		{
			DEBUG_TAG = serialnumber + " - " + DEBUG_TAG;
		}

		private IService tyraService;
		private ICharacteristic characteristic;


		public override Task<bool> Cleanup(bool forced = false)
		{
			// The characteristic is null if setup never found it, so the unsubscribe is skipped
			// then.
			if (characteristic != null)
			{
				characteristic.CharacteristicDataRead -= Charateristic_CharacteristicDataRead;
			}

			return base.Cleanup(forced);
		}

		protected override async Task<bool> WriteTransportData(byte[] data)
		{
			// Returns false before setup has found the characteristic; true only means the write
			// was issued, with no acknowledgement asked for.
			if (characteristic != null)
			{
				await characteristic.Write(data, CharacteristicWriteType.WithoutResponse);
				return true;
			}

			return false;
		}

		protected override bool SetupServices()
		{
			if (TryFindService("0877ABA4-806F-4067-98D5-07419D2CF010", out tyraService) && tyraService != null)
			{
				Logger.Info(DEBUG_TAG, "Found Tyra Service");

				return true;
			}

			Logger.Warn(DEBUG_TAG, "Unable to find Tyra Service");

			return false;
		}
		protected override async Task<bool> SetupCharacteristics()
		{
			// Returns false while SetupServices has not yet stored the service.
			if (tyraService == null)
			{
				return false;
			}

			if (TryFindCharacteristic("E4B264D7-4E56-424F-8B5C-D4089EA216EF", tyraService, out characteristic) && characteristic != null)
			{
				// The handler is attached before updates are enabled, so early data is not missed.
				characteristic.CharacteristicDataRead += Charateristic_CharacteristicDataRead;

				Logger.Info(DEBUG_TAG, "Found Tyra Command Characteristic");
				Logger.Info(DEBUG_TAG, "Setting Notify and Indicate (?)");
				await characteristic.SetNotificationEnabled(false, true);

				return true;
			}

			Logger.Warn(DEBUG_TAG, "Unable to find Tyra characteristic");

			return false;
		}

		private void Charateristic_CharacteristicDataRead(object sender, CharacteristicDataEventArgs e)
		{
			ReceivedTransportData(e.Data);
		}
	}
}
