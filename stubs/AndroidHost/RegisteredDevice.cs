// Stands in for a registration done earlier on this device: stores what a successful registration stores, for a device of the backend stand-in's seed, in the app's settings database.
using System;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using DalviDex.AssistedLiving.Settings;
using Newtonsoft.Json.Linq;
using SharedCore.Settings;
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
            JToken device = ((JArray)seed["Devices"]).FirstOrDefault(d => (string)d["Id"] == deviceId)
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

            // After the reset, as the registration stores them (no licence key: the seed names none and none is made).
            await settings.UpdateCoreSetting(AssistedLivingSettingTypes.ApiKey, (string)backend["ApiKey"]);
            await settings.UpdateCoreSetting(AssistedLivingSettingTypes.WebServiceURL, backendUrl);
            await settings.UpdateCoreSetting(SharedSettingTypes.CustomerName, (string)backend["CustomerName"]);
            await settings.UpdateCoreSetting(AssistedLivingSettingTypes.DataSecurityType, (bool?)device["EnableDataEncryption"] == true ? DataSecurity.HMAC256Enabled : DataSecurity.Default);
            await settings.UpdateCoreSetting(SharedSettingTypes.AppToken, (string)device["AppToken"]);
            await settings.UpdateCoreSetting(SharedSettingTypes.DeviceId, deviceId);
            await settings.UpdateCoreSetting(SharedSettingTypes.DeviceName, (string)device["Name"] ?? string.Empty);
            await settings.UpdateCoreSetting(SharedSettingTypes.PhoneNumber, (string)device["PhoneNumber"] ?? string.Empty);
            await settings.UpdateCoreSetting(SharedSettingTypes.Identifier, (string)device["Identifier"]);
            await settings.UpdateCoreSetting(SharedSettingTypes.PartnerIdentifier, string.Empty);
            await settings.UpdateCoreSetting(AssistedLivingSettingTypes.LegacyModeActivated, true);
            await BaseSettingsHelpers.GenerateNewToken(settings);
        }
    }
}
