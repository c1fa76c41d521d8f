// Stands in for a registration done earlier on this device: stores what a successful registration stores, for a device of the backend stand-in's seed, in the app's settings database.
using System;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Threading.Tasks;
using DalviDex.AssistedLiving.Server.Objects;
using DalviDex.AssistedLiving.Settings;
using Newtonsoft.Json.Linq;
using SharedCore.Helpers;
using SharedCore.Settings;
using SharedCore.Settings.Model;
using SharedCore.Storage.BaseSQLite;

namespace AndroidHost
{
    /// <summary>
    /// A device that was registered before the app starts: the registration itself (PUT /App/Register)
    /// activates a licence and is refused, so a run or test that begins behind the licence check
    /// stores the settings that AbstractAssistedLivingRegistrationRequest stores after a successful
    /// registration (and RegisterBluetoothAddressRequest keeps), taken from a device in the seed.
    /// The app's own checks then decide whether the device counts as registered.
    /// </summary>
    public static class RegisteredDevice
    {
        /// <summary>seed.json beside the built backend stand-in.</summary>
        public static JObject LoadSeed(string seedPath)
        {
            return JObject.Parse(File.ReadAllText(seedPath));
        }

        /// <summary>
        /// Stores the registration of the seed's device <paramref name="deviceId"/> in contents.db3 in
        /// <paramref name="dataDirectory"/>, with the backend at <paramref name="backendUrl"/>.
        /// </summary>
        public static async Task Store(string dataDirectory, JObject seed, string deviceId, string backendUrl)
        {
            JToken device = seed["Devices"].FirstOrDefault(d => (string)d["Id"] == deviceId)
                ?? throw new ArgumentException($"The backend's seed has no device {deviceId} (devices: {string.Join(", ", seed["Devices"].Select(d => (string)d["Id"]))})");
            JToken backend = seed["Settings"];
            BaseSQLiteStorage storage = new BaseSQLiteStorage(Path.Combine(dataDirectory, BaseSQLiteStorage.DATABASE_FILENAME));
            // The registration starts the database anew (an earlier run's data goes) before it stores its settings.
            await storage.DestroyDatabase();
            SettingsManager settings = new SettingsManager(storage);

            // Kept through the registration's database reset: from the unregistered settings.
            await settings.UpdateCoreSetting(AssistedLivingSettingTypes.SystemLockProtocolType, (SystemLockProtocols)(int)backend["UsedLockProtocols"]);
            if (!string.IsNullOrWhiteSpace((string)device["BluetoothAddress"]))
                await settings.UpdateCoreSetting(AssistedLivingSettingTypes.DeviceBluetoothAddress, (string)device["BluetoothAddress"]);

            // After the reset, as the registration stores them, with the licence key the seed's device was registered with.
            await settings.UpdateCoreSetting(AssistedLivingSettingTypes.ApiKey, (string)backend["ApiKey"]);
            await settings.UpdateCoreSetting(AssistedLivingSettingTypes.WebServiceURL, backendUrl);
            await settings.UpdateCoreSetting(SharedSettingTypes.CustomerName, (string)backend["CustomerName"]);
            await settings.UpdateCoreSetting(AssistedLivingSettingTypes.DataSecurityType, (bool?)device["EnableDataEncryption"] == true ? DataSecurity.HMAC256Enabled : DataSecurity.Default);
            await settings.UpdateCoreSetting(SharedSettingTypes.AppToken, (string)device["AppToken"]);
            await settings.UpdateCoreSetting(SharedSettingTypes.DeviceId, deviceId);
            await settings.UpdateCoreSetting(SharedSettingTypes.LicenseKey, (string)device["LicenseKey"]);
            await settings.UpdateCoreSetting(SharedSettingTypes.DeviceName, (string)device["Name"] ?? string.Empty);
            await settings.UpdateCoreSetting(SharedSettingTypes.PhoneNumber, (string)device["PhoneNumber"] ?? string.Empty);
            await settings.UpdateCoreSetting(SharedSettingTypes.Identifier, (string)device["Identifier"]);
            await settings.UpdateCoreSetting(SharedSettingTypes.PartnerIdentifier, string.Empty);
            await settings.UpdateCoreSetting(AssistedLivingSettingTypes.LegacyModeActivated, true);
            await BaseSettingsHelpers.GenerateNewToken(settings);

            // Cached last, as the registration caches the app settings it downloaded (the login method among them).
            await StoreAppSettings(settings, await DownloadAppSettings(backendUrl, (string)backend["ApiKey"], (string)device["AppToken"], deviceId));
        }

        /// <summary>The device's app settings as the backend answers them (GET /App/Settings), as the registration downloads them.</summary>
        private static async Task<JsonSettings> DownloadAppSettings(string backendUrl, string apiKey, string appToken, string deviceId)
        {
            using HttpClient client = new HttpClient();
            using HttpRequestMessage request = new HttpRequestMessage(HttpMethod.Get, $"{backendUrl}/AssistedLiving/V1/App/Settings?deviceId={Uri.EscapeDataString(deviceId)}");
            request.Headers.Add("Api-Key", apiKey);
            request.Headers.Add("App-Token", appToken);
            try
            {
                using HttpResponseMessage response = await client.SendAsync(request);
                string json = await response.Content.ReadAsStringAsync();
                if (!response.IsSuccessStatusCode)
                    throw new IOException($"The backend gives device {deviceId} no app settings: {(int)response.StatusCode} {json}");
                return JObject.Parse(json)["Settings"].ToObject<JsonSettings>();
            }
            catch (HttpRequestException e)
            {
                throw new IOException($"The backend at {backendUrl} does not answer for the app settings: {e.Message}");
            }
        }

        /// <summary>Stores the app settings as AssistedLivingSyncManager.StoreSettings does.</summary>
        private static async Task StoreAppSettings(SettingsManager settings, JsonSettings app)
        {
            await settings.UpdateCoreSetting(SharedSettingTypes.InitiateSamlSsoUrl, app.InitiateSamlSsoUrl);
            await settings.UpdateCoreSetting(AssistedLivingSettingTypes.DefaultTab, app.DefaultTab switch { 1 => DefaultClientsTab.SearchLock, 2 => DefaultClientsTab.VisitedClients, _ => DefaultClientsTab.Clients });
            await settings.UpdateCoreSetting(AssistedLivingSettingTypes.LoginMethodType, app.LoginMethod.ToString().ParseEnum(LoginMethod.Basic));
            await settings.UpdateCoreSetting(SharedSettingTypes.LoginNameCharactersType, app.LoginNameCharacters.ParseEnum(LoginNameCharacters.Alphanumeric));
            await settings.UpdateCoreSetting(SharedSettingTypes.PasswordCharactersType, app.PasswordCharacters.ParseEnum(PasswordCharacters.Alphanumeric));
            await settings.UpdateCoreSetting(SharedSettingTypes.AutoLogoutDelay, TimeSpan.FromHours(app.AutoLogoutDelay));
            await settings.UpdateCoreSetting(AssistedLivingSettingTypes.CacheDuration, app.CacheDuration == 0 ? 10080 : app.CacheDuration);
            await settings.UpdateCoreSetting(AssistedLivingSettingTypes.LockScreenDelay, app.LockScreenDelay);
            await settings.UpdateCoreSetting(AssistedLivingSettingTypes.UpdateHourStart, app.RefreshDataFromHour);
            await settings.UpdateCoreSetting(AssistedLivingSettingTypes.UpdateHourRandomDelay, app.RefreshDataRandomDelay);
            await settings.UpdateCoreSetting(AssistedLivingSettingTypes.RequireAutomaticTimeAndTimeZone, app.RequireAutomaticTimeAndTimeZone);
            await settings.UpdateCoreSetting(AssistedLivingSettingTypes.ServerTimeZoneInfoId, app.ServerTimeZoneInfoId);
            await settings.UpdateCoreSetting(AssistedLivingSettingTypes.LighthouseServerUrl, app.UrlToLogServer);
            await settings.UpdateCoreSetting(AssistedLivingSettingTypes.LighthouseLogLevel, app.LogLevel);
            await settings.UpdateCoreSetting(AssistedLivingSettingTypes.LighthouseEnabled, app.LogLevel > 0);
        }
    }
}
