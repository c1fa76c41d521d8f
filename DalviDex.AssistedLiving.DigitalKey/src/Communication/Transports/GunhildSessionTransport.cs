/*
 * Adapts a BLE central session to a device service that has two characteristics. SetupServices
 * looks up the service by UUID and stores it. SetupCharacteristics then finds the command and
 * event characteristics in that service, subscribes to their data events and enables notifications
 * on each. It returns false while the service field is still null. Data from either characteristic
 * is passed to ReceivedTransportData the same way, without saying which one it came from. Writes
 * go only to the command characteristic, without response. Cleanup unsubscribes the handlers
 * before the base cleanup runs.
 */
using System.Threading.Tasks;
using SharedCore.Logging;
using DalviDex.Bluetooth;
using DalviDex.Bluetooth.Interfaces;

namespace DalviDex.AssistedLiving.DigitalKey.Communication.Transports
{
	internal class GunhildSessionTransport : BleCentralSessionTransport
	{
		private readonly string DEBUG_TAG = "GunhildSessionTransport";

		public GunhildSessionTransport(IBluetoothManager bluetoothManager, string serialnumber, string bluetoothAddress, string identifier) : base(bluetoothManager, serialnumber, bluetoothAddress, identifier)
		{
			// The serial number is prefixed so that log lines from several devices can be told
			// apart.
			DEBUG_TAG = serialnumber + " - " + DEBUG_TAG;
		}

		/// <summary>
		/// These stay null until setup finds them; Cleanup and WriteTransportData check for null
		/// for that reason.
		/// </summary>
		private IService gunhildService;
		private ICharacteristic outgoingCommandCharacteristic;
		private ICharacteristic incommingEventCharacteristic;

		public override Task<bool> Cleanup(bool forced = false)
		{
			if (outgoingCommandCharacteristic != null)
			{
				outgoingCommandCharacteristic.CharacteristicDataRead -= CommandCharateristic_CharacteristicDataRead;
			}
			if (incommingEventCharacteristic != null)
			{
				incommingEventCharacteristic.CharacteristicDataRead -= EventCharacteristic_CharacteristicDataRead;
			}

			return base.Cleanup(forced);
		}

		protected override async Task<bool> WriteTransportData(byte[] data)
		{
			// Returns false when the command characteristic was never found. True only means the
			// write was issued, since WithoutResponse asks the device for no acknowledgement.
			if (outgoingCommandCharacteristic != null)
			{
				await outgoingCommandCharacteristic.Write(data, CharacteristicWriteType.WithoutResponse);
				return true;
			}

			return false;
		}

		protected override bool SetupServices()
		{
			// Success needs both a true result and a non-null service.
			if (TryFindService("1fc73f30-3c4c-4867-ab73-8c4f8363e873", out gunhildService) && gunhildService != null)
			{
				Logger.Info(DEBUG_TAG, "Found Gunhild Service");

				return true;
			}

			Logger.Warn(DEBUG_TAG, "Unable to find Gunhild Service");

			return false;
		}
		protected override async Task<bool> SetupCharacteristics()
		{
			if (gunhildService == null)
			{
				return false;
			}

			if (TryFindCharacteristic("1fc73f31-3c4c-4867-ab73-8c4f8363e873", gunhildService, out outgoingCommandCharacteristic) && outgoingCommandCharacteristic != null)
			{
				// The handler is attached before notifications are enabled, so data sent right
				// after enabling reaches it.
				outgoingCommandCharacteristic.CharacteristicDataRead += CommandCharateristic_CharacteristicDataRead;

				Logger.Info(DEBUG_TAG, "Found Gunhild Command Characteristic");
				Logger.Info(DEBUG_TAG, "Setting Notify and Indicate");
				await outgoingCommandCharacteristic.SetNotificationEnabled(true, false);
			}
			else
			{
				Logger.Warn(DEBUG_TAG, "Unable to find Gunhild Command Characteristic");

				// The search stops here, so the event characteristic is not looked up and stays
				// null.
				return false;
			}

			if (TryFindCharacteristic("1fc73f34-3c4c-4867-ab73-8c4f8363e873", gunhildService, out incommingEventCharacteristic) && incommingEventCharacteristic != null)
			{
				incommingEventCharacteristic.CharacteristicDataRead += EventCharacteristic_CharacteristicDataRead;

				Logger.Info(DEBUG_TAG, "Found Gunhild Event Characteristic");
				Logger.Info(DEBUG_TAG, "Setting Notify and Indicate (?)");
				await incommingEventCharacteristic.SetNotificationEnabled(true, false);
			}
			else
			{
				Logger.Warn(DEBUG_TAG, "Unable to find Gunhild Event Characteristic");

				// The command handler stays subscribed here until Cleanup removes it.
				return false;
			}

			return true;
		}

		private void EventCharacteristic_CharacteristicDataRead(object sender, CharacteristicDataEventArgs e)
		{
			ReceivedTransportData(e.Data);
		}

		private void CommandCharateristic_CharacteristicDataRead(object sender, CharacteristicDataEventArgs e)
		{
			ReceivedTransportData(e.Data);
		}
	}
}
