/*
 * Registers the device against the license server and the assisted-living backend, then stores
 * everything the registration returns in core settings. ProcessRequest drives the flow. It picks a
 * device identifier and may refill its inputs for a reactivation. It takes the API key, web
 * service URL and customer name from a scanned QR configuration or from the license server, points
 * the server at them and checks the connection. It then loads unregistered settings, registers the
 * device, downloads app settings, calls the subclass hooks to reset the database and reinitialize
 * the app, and writes every result. DemoMode replaces the native identifier source when the demo
 * license key is entered.
 */
#nullable enable
using System;
using System.Threading.Tasks;
using Newtonsoft.Json;
using SharedCore.ApplicationConfiguration;
using SharedCore.Device;
using SharedCore.Exceptions;
using SharedCore.Helpers;
using SharedCore.Identification;
using SharedCore.Logging;
using SharedCore.Model;
using SharedCore.Model.Mapper;
using SharedCore.Request;
using SharedCore.Response;
using SharedCore.Server.License;
using SharedCore.Server.License.Request;
using SharedCore.Server.License.Response;
using SharedCore.Server;
using SharedCore.Settings;
using SharedCore.Settings.Model;
using SharedResources.Resources;
using Xamarin.Forms;
using DalviDex.AssistedLiving.Exceptions;
using DalviDex.AssistedLiving.Response;
using DalviDex.AssistedLiving.Server;
using DalviDex.AssistedLiving.Server.Response;
using DalviDex.AssistedLiving.Settings;
using static SharedResources.Resources.LocalizationHelper;

namespace DalviDex.AssistedLiving.Request
{
    /// <summary>
    /// Subclasses supply the timing, database reset and app reinitialization steps; C must expose
    /// AssistedLivingManager through GetCore, which supplies the server and the cache manager used
    /// here.
    /// </summary>
    public abstract class AbstractAssistedLivingRegistrationRequest<C> : AbstractCoreRequest<ApplicationRegistrationResponse, C> where C : class, IAssistedLivingSupportedCore
    {
        private const string DEBUG_TAG = "AbstractAssistedLivingRegistrationRequest";

        /// <summary>
        /// Created per request and used only by DownloadSystemConfiguration when no
        /// RegistrationConfiguration is set.
        /// </summary>
        private readonly LicenseServerConnector licenseServerConnector;

        /// <summary>
        /// Supplies the configured license key, device name and phone number, which take precedence
        /// over stored settings in SetupReactivation.
        /// </summary>
        private readonly IApplicationConfiguration applicationConfiguration;

        private string deviceName = string.Empty;

        /// <summary>
        /// The name of the device to be registered, (max length 30 characters)
        /// </summary>
        public string DeviceName
        {
            // The getter truncates and also writes the shortened value back into the field, so a
            // 35-character name reads as its first 30 characters from then on; the setter stores
            // values untruncated.
            get => deviceName = deviceName.Length <= 30 ? deviceName : deviceName.Substring(0, 30);
            set => deviceName = value;
        }

        /// <summary>
        /// The phone number to the device to be registered
        /// </summary>
        public string PhoneNumber { get; set; } = string.Empty;

        /// <summary>
        /// When true, SetupReactivation refills the inputs before registration, and an unexpected
        /// failure while downloading app settings leaves the stored AppToken and DeviceId in place.
        /// </summary>
        public bool DoReactivationInstead { get; set; } = false;

        /// <summary>
        /// Determines whether or not settings will be updated in case remote server returns Unauthorized
        /// </summary>
        public bool AllowUnauthorizedAppSettings { get; set; } = false;

        /// <summary>
        /// When set, its license key, device name, phone number and backend values replace whatever
        /// was assigned earlier, including values from SetupReactivation, and the license server is
        /// not asked for a system configuration.
        /// </summary>
        public ScanRegistrationQRCodeResponse? RegistrationConfiguration { get; set; } = null;

        /// <summary>
        /// Sent with the device registration and stored as PartnerIdentifier.
        /// </summary>
        public string PartnerDeviceId { get; set; } = string.Empty;

        /// <summary>
        /// Defaults to true; it is one of the conditions that make a Bluetooth address mandatory,
        /// and a reactivation overwrites it with the stored LegacyModeActivated value.
        /// </summary>
        public bool UseLegacyMode { get; set; } = true;

        /// <summary>
        /// Compared with DemoMode.Trigger at the start, then possibly replaced by reactivation or
        /// RegistrationConfiguration before it is sent and stored.
        /// </summary>
        public string LicenseKey { get; set; } = string.Empty;

        /// <summary>
        /// Source of the primary and secondary device identifiers; ProcessRequest may replace it
        /// with DemoMode before either is read.
        /// </summary>
        private IUniqueDeviceIdentifier? nativeUniqueDeviceIdentifier;

        protected AbstractAssistedLivingRegistrationRequest(IApplicationConfiguration applicationConfiguration) : base()
        {
            licenseServerConnector = new LicenseServerConnector();
            this.applicationConfiguration = applicationConfiguration;
            nativeUniqueDeviceIdentifier = DependencyService.Get<IUniqueDeviceIdentifier>();
        }

        /// <summary>
        /// Awaited after the demo check and before any identifier lookup or network call.
        /// </summary>
        protected abstract Task WaitForTimer();

        /// <summary>
        /// Runs after app settings are downloaded and before any registration result is written to
        /// settings.
        /// </summary>
        protected abstract Task ResetDatabase();

        /// <summary>
        /// Runs after all registration values and the new token are stored, and before the
        /// downloaded app settings are cached.
        /// </summary>
        protected abstract Task ReInitializeApp();

        protected override async Task<ApplicationRegistrationResponse> ProcessRequest()
        {
            Logger.Info(DEBUG_TAG, "License activation started...");

            UpdateStatus(SharedResource.Registrating);

            // Swapping the source here only changes identifiers not yet stored:
            // GetUniqueDeviceIdentifier keeps an existing stored identifier.
            if(LicenseKey == DemoMode.Trigger)
            {
                nativeUniqueDeviceIdentifier = new DemoMode();
            }

            await WaitForTimer();

            // The same identifier is used for the system configuration, unregistered settings and
            // registration calls, and is stored again at the end.
            var identifier = await GetUniqueDeviceIdentifier();

            //preparing used configuration
            if(DoReactivationInstead)
            {
                // Runs after the identifier is known; a RegistrationConfiguration set on the
                // request still overrides the values it loads.
                SetupReactivation();
            }

            var response = new ApplicationRegistrationResponse();

            var systemConfigurationResponse = new JsonSystemConfigurationResponse();
            // The QR configuration skips the license server call; otherwise the license key,
            // device name and phone number are sent to get the backend values.
            if(RegistrationConfiguration != null)
            {
                LicenseKey = RegistrationConfiguration.LicenseKey;
                DeviceName = RegistrationConfiguration.DeviceName;
                PhoneNumber = RegistrationConfiguration.DevicePhonenumber;
                systemConfigurationResponse = new JsonSystemConfigurationResponse
                {
                    APIKey = RegistrationConfiguration.AssistedLivingAPIKey,
                    WebServiceUrl = RegistrationConfiguration.AssistedLivingBackendURL,
                    CustomerName = RegistrationConfiguration.CustomerName
                };
            }
            else
            {
                systemConfigurationResponse = await DownloadSystemConfiguration(identifier);
            }

            // These values are written before Server.Setup and the connection check so that both
            // use the backend just chosen.
            await Core.Settings.UpdateCoreSetting(AssistedLivingSettingTypes.ApiKey, systemConfigurationResponse.APIKey);
            await Core.Settings.UpdateCoreSetting(AssistedLivingSettingTypes.WebServiceURL, systemConfigurationResponse.WebServiceUrl);
            await Core.Settings.UpdateCoreSetting(SharedSettingTypes.CustomerName, systemConfigurationResponse.CustomerName);
            GetCore().AssistedLivingManager.Server.Setup(); //update configuration to server

            var state = await Core.ConnectionStatus.GetConnectionStatus<ServerConnection>(true);

            // Any state other than Connected stops registration before anything is registered.
            if(state != ServerConnectionState.Connected)
            {
                Logger.Warn(DEBUG_TAG, $"No connection with Velmora backend when performing licenseregistration, unable to continue.");
                throw new SharedCoreException(SharedCoreErrorCode.UnableToConnectToServer);
            }

            // False means the call failed or the response had no Settings; both end registration
            // with InvalidParameter.
            var unregisteredSettings = await DownloadUnregistredSettings(identifier);

            if(!unregisteredSettings)
            {
                throw new SharedCoreException(SharedCoreErrorCode.InvalidParameter);
            }

            // Checked only after the unregistered settings, because they set the lock protocol and
            // may fill in the Bluetooth address.
            if(IsBluetoothAddressRequired())
            {
                throw new AssistedLivingException(AssistedLivingErrorCode.HELPFRIEND_BLUETOOTH_ADDRESS_EMPTY);
            }
            
            // CareRegistration catches its own exceptions, so both a failed call and an empty
            // reply arrive here as null.
            var deviceRegistration = await CareRegistration(identifier);

            if(deviceRegistration == null)
            {
                Logger.Warn(DEBUG_TAG, $"License registration failed due to no response from Care");
                throw new SharedCoreException(SharedCoreErrorCode.InvalidParameter);
            }

            //setup storage to handle settings coming from care.
            var jsonSettingsResponse = await DownloadAppSettings(deviceRegistration.AppToken, deviceRegistration.DeviceId);
            Logger.Debug(DEBUG_TAG, "Reset database to clear information from a previous system");
            // The app settings stay in memory across the reset and ReInitializeApp and are cached
            // only at the end.
            await ResetDatabase();
            // EnableHMAC256 true gives HMAC256Enabled, anything else gives Default.
            var securitySetting = SetupDataSecurity(deviceRegistration.EnableHMAC256);

            // After the reset every value is written again, including the backend values written
            // earlier and the AppToken and DeviceId that DownloadAppSettings already stored.
            await Core.Settings.UpdateCoreSetting(AssistedLivingSettingTypes.ApiKey, systemConfigurationResponse.APIKey);
            await Core.Settings.UpdateCoreSetting(AssistedLivingSettingTypes.WebServiceURL, systemConfigurationResponse.WebServiceUrl);
            await Core.Settings.UpdateCoreSetting(SharedSettingTypes.CustomerName, systemConfigurationResponse.CustomerName);
            await Core.Settings.UpdateCoreSetting(AssistedLivingSettingTypes.DataSecurityType, securitySetting);
            await Core.Settings.UpdateCoreSetting(SharedSettingTypes.AppToken, deviceRegistration.AppToken);
            await Core.Settings.UpdateCoreSetting(SharedSettingTypes.DeviceId, deviceRegistration.DeviceId);
            await Core.Settings.UpdateCoreSetting(SharedSettingTypes.LicenseKey, LicenseKey);
            await Core.Settings.UpdateCoreSetting(SharedSettingTypes.DeviceName, DeviceName);
            await Core.Settings.UpdateCoreSetting(SharedSettingTypes.PhoneNumber, PhoneNumber);
            await Core.Settings.UpdateCoreSetting(SharedSettingTypes.Identifier, identifier);
            await Core.Settings.UpdateCoreSetting(SharedSettingTypes.PartnerIdentifier, PartnerDeviceId);
            await Core.Settings.UpdateCoreSetting(AssistedLivingSettingTypes.LegacyModeActivated, UseLegacyMode);

            // The token is generated only after all settings above are written.
            response.Token = await BaseSettingsHelpers.GenerateNewToken(Core.Settings);

            await ReInitializeApp();

            // Null only when the server refused app settings and AllowUnauthorizedAppSettings
            // allowed going on; registration then succeeds without caching settings.
            if(jsonSettingsResponse != null)
            {
                await GetCore().AssistedLivingManager.cacheManager.StoreSettings(jsonSettingsResponse);
            }

            Logger.Info(DEBUG_TAG, "License activation finished!");

            return response;
        }

        /// <summary>
        /// Needs a stored license key, otherwise throws NoValidLicensekey. For key, name and phone
        /// a non-blank configuration value wins over the stored setting, so a configured name of
        /// only spaces falls back to the stored name.
        /// </summary>
        private void SetupReactivation()
        {
            var reusedLicenseKey = Core.Settings.GetCoreSetting<string>(SharedSettingTypes.LicenseKey);
            if(string.IsNullOrEmpty(reusedLicenseKey))
            {
                throw new AssistedLivingException(AssistedLivingErrorCode.NoValidLicensekey);
            }

            //Get license Key
            var configurationLicenseKey = applicationConfiguration.GetLicenseKeyConfiguration();
            if(!string.IsNullOrWhiteSpace(configurationLicenseKey))
            {
                LicenseKey = configurationLicenseKey;
            }
            else
            {
                LicenseKey = Core.Settings.GetCoreSetting<string>(SharedSettingTypes.LicenseKey);
            }

            //Get device name 
            var configurationDeviceName = applicationConfiguration.GetDeviceNameConfiguration();
            if(!string.IsNullOrWhiteSpace(configurationDeviceName))
            {
                DeviceName = configurationDeviceName;
            }
            else
            {
                DeviceName = Core.Settings.GetCoreSetting<string>(SharedSettingTypes.DeviceName);
            }

            //Get device phonenumber
            var configurationPhonenumber = applicationConfiguration.GetDevicePhonenumberConfiguration();
            if(!string.IsNullOrWhiteSpace(configurationPhonenumber))
            {
                PhoneNumber = configurationPhonenumber;
            }
            else
            {
                PhoneNumber = Core.Settings.GetCoreSetting<string>(SharedSettingTypes.PhoneNumber);
            }

            // Legacy mode always comes from the stored setting, with no configuration override.
            UseLegacyMode = Core.Settings.GetCoreSetting<bool>(AssistedLivingSettingTypes.LegacyModeActivated);
        }

        /// <summary>
        /// Reuses the stored identifier; only when it is null or empty is the native source asked,
        /// and its answer is saved so later registrations see the same value.
        /// </summary>
        private async Task<string> GetUniqueDeviceIdentifier()
        {
            var uniqueDeviceIdentifier = Core.Settings.GetCoreSetting<string>(SharedSettingTypes.Identifier);
            if(string.IsNullOrEmpty(uniqueDeviceIdentifier))
            {
                uniqueDeviceIdentifier = nativeUniqueDeviceIdentifier.GetUniqueDeviceIdentifier();
                await Core.Settings.UpdateCoreSetting(SharedSettingTypes.Identifier, uniqueDeviceIdentifier);
            }

            return uniqueDeviceIdentifier;
        }

        private DataSecurity SetupDataSecurity(bool enableDataEncryption)
        {
            var dataSecuritySetting = DataSecurity.Default;
            if(enableDataEncryption)
            {
                dataSecuritySetting = DataSecurity.HMAC256Enabled;
            }

            Logger.Info(DEBUG_TAG, $"Data security identified: {dataSecuritySetting}");

            return dataSecuritySetting;
        }

        /// <summary>
        /// Stores the token and device id and reruns Server.Setup before downloading, because the
        /// download goes through that server configuration. Unauthorized replies either clear and
        /// rethrow or yield null; other errors are logged and rethrown.
        /// </summary>
        private async Task<JsonSettingsResponse?> DownloadAppSettings(string appToken, string deviceId)
        {
            try
            {
                UpdateStatus(SharedResource.TextDownloadingSettingsFromCare);
                Logger.Debug(DEBUG_TAG, $"Setting up server to download app settings");
                await Core.Settings.UpdateCoreSetting(SharedSettingTypes.AppToken, appToken);
                await Core.Settings.UpdateCoreSetting(SharedSettingTypes.DeviceId, deviceId);
                GetCore().AssistedLivingManager.Server.Setup(); //update configuration to server
                var jsonSettings = await GetCore().AssistedLivingManager.cacheManager.DownloadSettings();
                return jsonSettings;
            }
            catch(SharedCoreException e) when(e.GetEnumErrorCode() == SharedCoreErrorCode.Unauthorized || (int)e.GetEnumErrorCode() == 253)
            {
                //This means that the settings are different on care, this will happen if we are trying to recover a lost phone for instance.
                Logger.Warn(DEBUG_TAG, $"Not authorized to get settings: {e.Message}");

                // When unauthorized settings are allowed, the handler falls through to return null
                // and the new token and device id stay stored.
                if(!AllowUnauthorizedAppSettings)
                {
                    //weird things happened, clean up server configurations even though this is handled on server level too
                    Logger.Debug(DEBUG_TAG, $"App settings are required, resetting server and throwing");
                    await Core.Settings.UpdateCoreSetting(SharedSettingTypes.AppToken, string.Empty);
                    await Core.Settings.UpdateCoreSetting(SharedSettingTypes.DeviceId, string.Empty);
                    GetCore().AssistedLivingManager.Server.Setup(); //update configuration to server
                    throw;
                }
            }
            catch(Exception e)
            {
                // An exception rethrown from the filtered handler above is not caught here,
                // because sibling catch clauses do not catch each other's rethrows.
                Logger.Error(DEBUG_TAG, $"Unhandled exception when downloading app settings: {e}", e);

                //reset if the operation fails and its not part of reactivationprocess
                if(!DoReactivationInstead)
                {
                    // During a reactivation the token and device id are kept even though the
                    // download failed.
                    await Core.Settings.UpdateCoreSetting(SharedSettingTypes.AppToken, string.Empty);
                    await Core.Settings.UpdateCoreSetting(SharedSettingTypes.DeviceId, string.Empty);

                    GetCore().AssistedLivingManager.Server.Setup(); //update configuration to server
                }

                throw;
            }
            // Reached only through the allowed unauthorized path.
            return null;
        }

        /// <summary>
        /// Returns true only when the response carries Settings; any exception is logged and turned
        /// into false.
        /// </summary>
        private async Task<bool> DownloadUnregistredSettings(string identifier)
        {
            Logger.Info(DEBUG_TAG, $"Loading UnregisteredSettings for Identifier: {identifier}");

            try
            {
                // Read before the server call; used as a fallback Bluetooth address.
                var deviceLocalAddress = nativeUniqueDeviceIdentifier.GetSecondaryDeviceIdentifier();

                JsonUnregisteredSettingsResponse? response = await GetCore().AssistedLivingManager.Server.GetUnregisteredSettings(identifier);

                if(response?.Settings != null)
                {
                    Logger.Info(DEBUG_TAG, $"Care reporting LockProtocol is in mode: {(SystemLockProtocols)response.Settings.UsedLockProtocols}");
                    // The stored lock protocol is later read by IsBluetoothAddressRequired and
                    // CareRegistration.
                    await Core.Settings.UpdateCoreSetting(AssistedLivingSettingTypes.SystemLockProtocolType, (SystemLockProtocols)response.Settings.UsedLockProtocols);

                    //Store Bluetooth address only if not already exisiting in backed ( Bluetooth address only stored in database if provided)
                    if(!string.IsNullOrWhiteSpace(response.Settings.MobilePhone?.BluetoothAddress) && string.IsNullOrWhiteSpace(Core.Settings.GetCoreSetting<string>(AssistedLivingSettingTypes.DeviceBluetoothAddress)))
                    {
                        // The backend's address is stored only when no address is stored yet, so
                        // an existing local value is never overwritten.
                        Logger.Info(DEBUG_TAG, $"Care return a bluetooth address for identifier {identifier}, replacing non-existing bluetooth address in settings with {response.Settings.MobilePhone.BluetoothAddress}");
                        await Core.Settings.UpdateCoreSetting(AssistedLivingSettingTypes.DeviceBluetoothAddress, response.Settings.MobilePhone.BluetoothAddress);
                    }
                    else if(string.IsNullOrWhiteSpace(response.Settings.MobilePhone?.BluetoothAddress) && string.IsNullOrWhiteSpace(Core.Settings.GetCoreSetting<string>(AssistedLivingSettingTypes.DeviceBluetoothAddress))
                        && !string.IsNullOrWhiteSpace(deviceLocalAddress))
                    {
                        // When neither the backend nor settings hold an address, the device's own
                        // secondary identifier fills the gap if it is not blank.
                        Logger.Info(DEBUG_TAG, $"Care didnt return a bluetooth address for identifier {identifier}, replacing non-existing bluetooth address in settings with {deviceLocalAddress} from device");
                        await Core.Settings.UpdateCoreSetting(AssistedLivingSettingTypes.DeviceBluetoothAddress, deviceLocalAddress);
                    }
                    else
                    {
                        // Otherwise the stored address is kept unchanged, even when the backend
                        // reports a different one.
                        Logger.Info(DEBUG_TAG, $"No update of bluetooth address for identifier {identifier}, due to current bluetooth address:{Core.Settings.GetCoreSetting<string>(AssistedLivingSettingTypes.DeviceBluetoothAddress)}. Care reporting bluetooth address: {response.Settings.MobilePhone?.BluetoothAddress}, Device reporting address: {deviceLocalAddress}");
                    }
                    return true;
                }
            }
            catch(Exception e)
            {
                Logger.Error(DEBUG_TAG, $"Exception when downloading Unregistered Settings from Care. Exception: {e}", e);
            }

            return false;
        }

        /// <summary>
        /// The Bluetooth address sent here is whatever settings held before
        /// DownloadUnregistredSettings runs in this request.
        /// </summary>
        private async Task<JsonSystemConfigurationResponse> DownloadSystemConfiguration(string identifier)
        {
            var request = new JsonSystemConfigurationRequest
            {
                LicenseKey = LicenseKey,
                Name = DeviceName,
                Phonenumber = PhoneNumber,
                AppVersion = Core.AppVersion,
                Identifier = identifier,
                BluetoothAddress = Core.Settings.GetCoreSetting<string>(AssistedLivingSettingTypes.DeviceBluetoothAddress)
            };

            var repsonse = await licenseServerConnector.GetSystemConfiguration(request);

            return repsonse;
        }

        /// <summary>
        /// Returns null on any exception or an empty reply instead of throwing.
        /// </summary>
        private async Task<DeviceRegistration?> CareRegistration(string identifier)
        {
            DeviceRegistration? deviceRegistration = null;
            try
            {
                string bluetoothAddress = string.Empty;
                // Only the Mixed lock protocol sends the stored Bluetooth address; every other
                // mode sends an empty string.
                if(Core.Settings.GetCoreSetting<SystemLockProtocols>(AssistedLivingSettingTypes.SystemLockProtocolType) == SystemLockProtocols.Mixed)
                {
                    bluetoothAddress = Core.Settings.GetCoreSetting<string>(AssistedLivingSettingTypes.DeviceBluetoothAddress);
                    Logger.Info(DEBUG_TAG, $"Care system in in LockProtocol mode: {Core.Settings.GetCoreSetting<SystemLockProtocols>(AssistedLivingSettingTypes.SystemLockProtocolType)} using bluetooth address {bluetoothAddress} in registration request.");
                }
                else
                {
                    Logger.Info(DEBUG_TAG, $"Care system in in LockProtocol mode: {Core.Settings.GetCoreSetting<SystemLockProtocols>(AssistedLivingSettingTypes.SystemLockProtocolType)} NOT sending bluetooth address in registration request");
                }

                var osVersion = Core.NativeImplementations.GetOperatingSystem().ReleaseVer;
                var appType = AppTypeHelper.GetAppType();

                var registrationResponse = await GetCore().AssistedLivingManager.Server.RegisterDevice(identifier, DeviceName, PhoneNumber,
                    Core.AppVersion, bluetoothAddress, PartnerDeviceId, Device.RuntimePlatform, osVersion, appType);
                
                if(registrationResponse != null)
                {
                    var objectMapper = new LicenseObjectMapper();
                    // Maps the JSON reply to DeviceRegistration, which carries the AppToken,
                    // DeviceId and EnableHMAC256 used by ProcessRequest.
                    deviceRegistration = objectMapper.MapToModel<JsonDeviceRegistrationResponse, DeviceRegistration>(registrationResponse, null);
                }
            }
            catch (Exception e)
            {
                Logger.Error(DEBUG_TAG, $"Exception when registering device against Care. Exception: {e}", e);
            }
            
            return deviceRegistration;
        }

        /// <summary>
        /// All five conditions must hold; an Android physical device in Mixed mode with legacy mode
        /// on and a blank stored address gives true, which stops registration, while any other
        /// platform gives false.
        /// </summary>
        private bool IsBluetoothAddressRequired()
        {
            return Device.RuntimePlatform.Equals(Device.Android) &&
                SharedEssentials.GetDeviceInfo.DeviceType != Xamarin.Essentials.DeviceType.Virtual &&
                Core.Settings.GetCoreSetting<SystemLockProtocols>(AssistedLivingSettingTypes.SystemLockProtocolType) == SystemLockProtocols.Mixed
                &&
                string.IsNullOrWhiteSpace(Core.Settings.GetCoreSetting<string>(AssistedLivingSettingTypes.DeviceBluetoothAddress))
                && UseLegacyMode;
        }
    }

    /// <summary>
    /// Supplies fixed per-platform identifiers instead of the native ones while the demo license
    /// key is in use.
    /// </summary>
    public class DemoMode : IUniqueDeviceIdentifier
    {
        /// <summary>
        /// ProcessRequest compares LicenseKey with this value to switch to demo identifiers.
        /// </summary>
        public static readonly string Trigger = "3358-8828-7700-4546";

        public string GetSecondaryDeviceIdentifier()
        {
            if(Device.RuntimePlatform == "Android")
                return "FFFF1234AABB";
            else
                return "FFFF5678CCDD";
        }

        public string GetUniqueDeviceIdentifier()
        {
            if(Device.RuntimePlatform == "Android")
                return "0123456789ABCDEF";
            else
                return "939502d6-376d-42c1-8e1b-f8ffd26496a7"; 
        }
    }
}
