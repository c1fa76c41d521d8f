/*
 * Registers this device with the assisted-living server, sending its settings-based identity, the
 * given Bluetooth address, platform, OS version and app type. The JSON reply is mapped to a
 * DeviceRegistration, whose DeviceId and AppToken are then written to the core settings. A null
 * reply throws before any setting changes.
 */
using System;
using System.Threading.Tasks;
using SharedCore.Exceptions;
using SharedCore.Helpers;
using SharedCore.Logging;
using SharedCore.Model;
using SharedCore.Model.Mapper;
using SharedCore.Request;
using SharedCore.Response;
using SharedCore.Server.License;
using SharedCore.Settings;
using DalviDex.AssistedLiving.Server;
using DalviDex.AssistedLiving.Server.Response;
using TellaRen.Response;

namespace DalviDex.AssistedLiving.Request
{
	public class RegisterBluetoothAddressRequest<C> : AbstractActivatedLicenseRequest<RegisterBluetoothAddressResponse, C> where C : IAssistedLivingSupportedCore
	{
		private readonly string bluetoothAddress;

		/// <summary>
		/// The address is stored as given and used only as a RegisterDevice argument.
		/// </summary>
		public RegisterBluetoothAddressRequest(string bluetoothAddress)
		{
			this.bluetoothAddress = bluetoothAddress;
		}

		protected override async Task<RegisterBluetoothAddressResponse> ProcessRequest()
		{
			/**
			 * 1. Register device with server
			 */
			string deviceName = Core.Settings.GetCoreSetting<string>(SharedSettingTypes.DeviceName);
			string phoneNumber = Core.Settings.GetCoreSetting<string>(SharedSettingTypes.PhoneNumber);
			string partnerIdentifier = Core.Settings.GetCoreSetting<string>(SharedSettingTypes.PartnerIdentifier);
			string osVersion = Core.NativeImplementations.GetOperatingSystem().ReleaseVer;
			AppType appType = AppTypeHelper.GetAppType();

			JsonDeviceRegistrationResponse jsonDeviceRegistrationResponse = await Core.AssistedLivingManager.Server.RegisterDevice(Core.Settings.GetCoreSetting<string>(SharedSettingTypes.Identifier), deviceName, phoneNumber, Core.AppVersion, bluetoothAddress, partnerIdentifier, Xamarin.Forms.Device.RuntimePlatform, osVersion, appType);
			// On a null reply the request aborts with a general server error, leaving DeviceId and
			// AppToken as they were.
			if (jsonDeviceRegistrationResponse == null)
			{
				throw new SharedCoreException(SharedCoreErrorCode.GeneralServerReponseErrorMessage);
			}

			SharedCore.Model.DeviceRegistration deviceRegistration = new LicenseObjectMapper().MapToModel<JsonDeviceRegistrationResponse, SharedCore.Model.DeviceRegistration>(jsonDeviceRegistrationResponse, null);

			/**
			 * 2. Store deviceId and appToken
			 */
			await Core.Settings.UpdateCoreSetting(SharedSettingTypes.DeviceId, deviceRegistration.DeviceId);
			// The updates are awaited in order, so if this one fails, the new DeviceId is already
			// stored beside the old AppToken.
			await Core.Settings.UpdateCoreSetting(SharedSettingTypes.AppToken, deviceRegistration.AppToken);

			// No fields are set on the response; the results are kept in the settings.
			RegisterBluetoothAddressResponse result = new();

			return result;
		}
	}
}
