/*
 * Request code for the intent that enables Bluetooth discoverability, used to match its result.
 */
using Android.Bluetooth;
using Android.Content;

namespace DalviDex.Bluetooth.Android
{
    public enum BluetoothIntentRequestCodes
    {
        EnableBluetoothDiscoverable = 40
    }
}
