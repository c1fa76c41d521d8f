using System;

namespace DalviDex.Bluetooth
{
  /// <summary>
  /// A Bluetooth operation failed.
  /// </summary>
  public class BluetoothException : Exception
  {
    public BluetoothException(string message) : base(message)
    {
    }

    public BluetoothException(string message, Exception innerException) : base(message, innerException)
    {
    }
  }

  /// <summary>
  /// A GATT operation ended with a status other than success.
  /// </summary>
  public class BleException : BluetoothException
  {
    public BleException(BleGattStatus gattStatus) : this(gattStatus, $"GATT operation failed with status {gattStatus}")
    {
    }

    public BleException(BleGattStatus gattStatus, string message) : base(message)
    {
      GattStatus = gattStatus;
    }

    public BleGattStatus GattStatus { get; }
  }
}
