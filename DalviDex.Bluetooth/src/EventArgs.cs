using System;

namespace DalviDex.Bluetooth
{
  /// <summary>
  /// Data received from a characteristic.
  /// </summary>
  public class CharacteristicDataEventArgs : EventArgs
  {
    public CharacteristicDataEventArgs(byte[] data, Guid uuid)
    {
      Data = data;
      Uuid = uuid;
    }

    public byte[] Data { get; }

    public Guid Uuid { get; }
  }

  /// <summary>
  /// A device found by a discovery.
  /// </summary>
  public class DiscoveredDeviceEventArgs : EventArgs
  {
    public DiscoveredDeviceEventArgs(string deviceAddress, string name, int rssi)
    {
      DeviceAddress = deviceAddress;
      Name = name;
      RSSI = rssi;
    }

    public string DeviceAddress { get; }

    public string Name { get; }

    public int RSSI { get; }
  }
}
