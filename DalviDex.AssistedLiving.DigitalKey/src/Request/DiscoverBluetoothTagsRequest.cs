/*
 * Runs a Bluetooth Classic discovery whose timeout comes from core settings, and fails at once
 * when the device lacks Classic support. It then hands off to the base discovery and records how
 * many objects were found as an analytics event. The lookup override turns a discovered name and
 * MAC address into a stored Bluetooth tag, or null when none matches.
 */
using System.Collections.Generic;
using System.Threading.Tasks;
using DalviDex.AssistedLiving.DigitalKey.Exceptions;
using DalviDex.AssistedLiving.DigitalKey.Model;
using DalviDex.AssistedLiving.DigitalKey.Response;
using DalviDex.AssistedLiving.DigitalKey.Settings;
using DalviDex.Bluetooth;
using SharedCore;
using SharedCore.Logging;

namespace DalviDex.AssistedLiving.DigitalKey.Request
{
    public class DiscoverBluetoothTagsRequest : AbstractDiscoverObjectsRequest<BluetoothTag, DiscoverBluetoothTagsResponse>
    {
        private readonly string DEBUG_TAG = "DiscoverBluetoothTagsRequest";

        private readonly int[] MajorCoDs = new int[] {};
        public DiscoverBluetoothTagsRequest() {}

        protected override async Task<DiscoverBluetoothTagsResponse> ProcessRequest()
        {
            // Classic is the only transport offered here, so without it the request throws before
            // any discovery starts.
            if (Core.BluetoothManager.IsBluetoothClassicSupported)
            {
                Logger.Debug(DEBUG_TAG, "Selecting Classic discovery");
                // Both inherited settings are assigned ahead of the base call below.
                DiscoveryType = BluetoothDiscoveryType.Classic;
                DiscoveryTimeout = Core.Settings.GetCoreSetting<System.TimeSpan>(DigitalKeySettingTypes.BluetoothClassicDiscoveryDuration);
            }
            else
            {
                throw new DigitalKeyException(DigitalKeyErrorCode.DeviceDontSupportBluetoothTagTransport);
            }

            Logger.Debug(DEBUG_TAG, "Time to discover Classic objects");
            var response = await base.ProcessRequest();
            // Only the count of discovered objects is sent, formatted as a string.
            Core.Analytics.TrackEvent("Discovery BluetoothTag", new Dictionary<string, string>
            {
                {"Found devices", $"{response.DiscoveredObjects.Length}"}
            });            
            return response;
        }

        protected override async Task<BluetoothTag? > FindMatchingObjectForDiscoveredProperties(string name, string macAddress)
        {
            Logger.Debug(DEBUG_TAG, $"Attempting to find matching lock for discovered serial number: {name} macaddress: {macAddress}");

            RenritoObject? maybeAKeyOrTag = null;
            // The MAC address wins whenever it is present; the serial number in the name is tried
            // only when the MAC is blank, and if both are blank the result is null.
            if (!string.IsNullOrWhiteSpace(macAddress))
            {
                // Colons are stripped before the lookup, so "AA:BB:CC:DD:EE:FF" is queried as
                // "AABBCCDDEEFF".
                maybeAKeyOrTag = await Core.DigitalKeyManager.Model.GetBluetoothTagByDeviceAddress(macAddress.Replace(":", ""));
            }
            else if (!string.IsNullOrWhiteSpace(name))
            {
                maybeAKeyOrTag = await Core.DigitalKeyManager.Model.GetBluetoothTagBySerialnumber(name);
            }

            // If the stored object is not a BluetoothTag, the cast yields null rather than
            // throwing.
            return maybeAKeyOrTag as BluetoothTag;
        }

    }
}
