// Stands in for a Bluetooth tag of the backend's seed within range: a classic Bluetooth device that discovery finds.
using System;
using System.Linq;
using Android.Bluetooth;
using Newtonsoft.Json.Linq;

namespace AndroidHost
{
    /// <summary>
    /// A Bluetooth tag in range (host option --tag-in-range): a classic device of no particular class,
    /// found by discovery under its serial number and its address (the seed keeps it without colons).
    /// </summary>
    public static class SimulatedBluetoothTag
    {
        public static SimulatedBluetoothDevice FromSeed(JObject seed, string tagId)
        {
            JToken tag = seed["BluetoothTags"].FirstOrDefault(t => (string)t["Id"] == tagId)
                ?? throw new ArgumentException($"The backend's seed has no Bluetooth tag {tagId}");
            string address = ((string)tag["BluetoothAddress"]).Replace(":", string.Empty);
            return new SimulatedBluetoothDevice(string.Join(":", Enumerable.Range(0, address.Length / 2).Select(i => address.Substring(2 * i, 2))), (string)tag["SerialNumber"])
            {
                Advertises = false,
                ClassicDeviceClass = MajorDeviceClass.Uncategorized
            };
        }
    }
}
