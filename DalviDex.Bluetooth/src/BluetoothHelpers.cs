using System.Linq;
using System.Text.RegularExpressions;

namespace DalviDex.Bluetooth
{
  public static class BluetoothHelpers
  {
    private static readonly Regex BluetoothAddressPattern = new Regex("^([0-9A-Fa-f]{2}[:-]?){5}[0-9A-Fa-f]{2}$");

    /// <summary>
    /// True for a 48-bit address, written with or without separators.
    /// </summary>
    public static bool IsBluetoothAddress(string address) => !string.IsNullOrEmpty(address) && BluetoothAddressPattern.IsMatch(address);

    /// <summary>
    /// True for a serial number: letters and digits only.
    /// </summary>
    public static bool IsSerialNumber(string serialNumber) => !string.IsNullOrEmpty(serialNumber) && serialNumber.All(char.IsLetterOrDigit);

    /// <summary>
    /// Writes an address as the platform connects to it: upper case pairs separated by colons.
    /// </summary>
    public static string CreateConnectableBluetoothAddress(this string address)
    {
      if (!IsBluetoothAddress(address))
      {
        return address;
      }

      var digits = new string(address.Where(c => c != ':' && c != '-').ToArray()).ToUpperInvariant();
      return string.Join(":", Enumerable.Range(0, 6).Select(i => digits.Substring(i * 2, 2)));
    }
  }

  public static class BluetoothUuids
  {
    public const string BLE_CLIENT_CONFIG_CHARACTERISTIC = "00002902-0000-1000-8000-00805f9b34fb";
    public const string BLE_USER_DESCRIPTION_CHARACTERISTIC = "00002901-0000-1000-8000-00805f9b34fb";
    public const string RFCOMM_SPP_SERVICE = "00001101-0000-1000-8000-00805f9b34fb";
  }
}
