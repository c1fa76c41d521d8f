using System;
using System.Collections.Generic;

using System.Threading.Tasks;

using SharedCore.Logging;
using SharedCore.Settings.Model;

using DalviDex.AssistedLiving.DigitalKey.Exceptions;
using DalviDex.AssistedLiving.DigitalKey.Model;
using DalviDex.AssistedLiving.DigitalKey.Response;
using DalviDex.AssistedLiving.DigitalKey.Settings;
using DalviDex.AssistedLiving.Settings;
using DalviDex.Bluetooth;

namespace DalviDex.AssistedLiving.DigitalKey.Request
{
    /// <summary>
    /// This discovers nearby locks over Classic, BLE or both, and sets the type and timeout before
    /// the shared discovery runs.
    /// </summary>
    public class DiscoverLocksRequest : AbstractDiscoverObjectsRequest<Lock, DiscoverLocksResponse>
    {
        readonly string DEBUG_TAG = "DiscoverLocksRequest";

        // Lock Classic Protocol 0877ABA4-806F-4067-98D5-07419D2CF010
        // Lock Low Energy Protocol: 1fc73f30-3c4c-4867-ab73-8c4f8363e873
        readonly string[] ServiceUUIDs = { "0877ABA4-806F-4067-98D5-07419D2CF010", "1fc73f30-3c4c-4867-ab73-8c4f8363e873" }; //-- Lock

        // 0x1F00 (7936) Lock / Unlatch Assembly
        // 0x0000 (0)    Uncategorized
        readonly int[] MajorCoDs = { 7936, 0 };

        /// <summary>
        /// Discover Lock objects
        /// </summary>
        public DiscoverLocksRequest()
        {

        }

        /// <summary>
        /// Discover available lockss 
        /// </summary>
        protected override async Task<DiscoverLocksResponse> ProcessRequest()
        {
            Logger.Debug(DEBUG_TAG, "Time to discover Lock objects!");    

            // Support for Classic and BLE enabled.
            if (Core.BluetoothManager.IsBluetoothClassicSupported && Core.BluetoothManager.IsBluetoothLESupported &&
                Core.Settings.GetCoreSetting<SystemLockProtocols>(AssistedLivingSettingTypes.SystemLockProtocolType) == SystemLockProtocols.Mixed)
            {
                Logger.Debug(DEBUG_TAG, "Selecting Classic and BLE discovery");

                DiscoveryType = BluetoothDiscoveryType.BleAndClassic;

                // We don't support a dual mode scan so base the timeout on the longer of BLE or Classic 
                var classicDuration = Core.Settings.GetCoreSetting<TimeSpan>(DigitalKeySettingTypes.BluetoothClassicDiscoveryDuration);
                var bluetoothDuration = Core.Settings.GetCoreSetting<TimeSpan>(DigitalKeySettingTypes.BluetoothLowEnergyDiscoveryDuration);

                // The two scans cannot run as one, so the timeout covers the slower one. For
                // example, Classic at 12 s and BLE at 8 s gives 12 s.
                DiscoveryTimeout = classicDuration > bluetoothDuration ? classicDuration : bluetoothDuration;
            }

            // Only support for Classic enabled.
            else if (Core.BluetoothManager.IsBluetoothClassicSupported &&
                Core.Settings.GetCoreSetting<SystemLockProtocols>(AssistedLivingSettingTypes.SystemLockProtocolType) == SystemLockProtocols.Mixed)
            {
                Logger.Debug(DEBUG_TAG, "Selecting Classic discovery");

                // Base the timeout on Classic 
                DiscoveryType = BluetoothDiscoveryType.Classic;

                var classicDuration = Core.Settings.GetCoreSetting<TimeSpan>(DigitalKeySettingTypes.BluetoothClassicDiscoveryDuration);
                DiscoveryTimeout = classicDuration;
            }

            // For BLE 
            else if (Core.BluetoothManager.IsBluetoothLESupported)
            {
                Logger.Debug(DEBUG_TAG, "Selecting BLE discovery");

                DiscoveryType = BluetoothDiscoveryType.Ble;

                // Use the discovery duration ble
                var bluetoothDuration = Core.Settings.GetCoreSetting<TimeSpan>(DigitalKeySettingTypes.BluetoothLowEnergyDiscoveryDuration);
                DiscoveryTimeout = bluetoothDuration;
            }
            else
                throw new DigitalKeyException(DigitalKeyErrorCode.Unknown, "Unable to determin bluetooth discovery method.");

            // Discover
            var resp = await base.ProcessRequest();

            // This records how many devices were found, taken after the base discovery finishes.
            Core.Analytics.TrackEvent("Discovery Locks",
                new Dictionary<string, string>
                {
                    {"Found devices", resp.DiscoveredObjects.Length.ToString()}
                });

            return resp;
        }

        /// <summary>
        /// This matches a discovered device to a known lock. The name is tried as a serial number
        /// first, then the device address. It returns null when neither matches.
        /// </summary>
        protected override async Task<Lock> FindMatchingObjectForDiscoveredProperties(string name, string macAddress)
        {
            Logger.Debug(DEBUG_TAG, $"Attempting to find matching lock for discovered serial number: {name} macaddress: {macAddress}");

            // first match on serial number (first attempt we'll pull back the device off the name (which is the lock serial number))
            RenritoObject obj = await Core.DigitalKeyManager.Model.GetLockBySerialnumber(name);

            // The address fallback runs only when the serial number lookup found nothing and an
            // address was reported. A blank address leaves the result null.
            if (obj == null && !string.IsNullOrWhiteSpace(macAddress))
            {
                Logger.Debug(DEBUG_TAG, $"Unable to find matching lock by serialnumber ({name}), fallback on mac address: {macAddress}");

                // second attempt at finding lock, by MacAddress (sometimes the name is projected to be the product name)
                obj = await Core.DigitalKeyManager.Model.GetLockByDeviceAddress(macAddress.Replace(":", "").ToUpper());
            }

            // A found object that is not a Lock is treated the same as no match, and the method
            // returns null.
            var lockObj = obj as Lock;
            if (lockObj != null)
                return lockObj;

            return null;
        }
    }
}
