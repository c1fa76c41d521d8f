using System;
using System.Threading.Tasks;

namespace DalviDex.Bluetooth.Interfaces
{
  /// <summary>
  /// The part of a characteristic that can only be read.
  /// </summary>
  public interface IReadOnlyCharacteristic
  {
    Guid Uuid { get; }

    string Description { get; }

    byte[] Value { get; }

    Task<byte[]> Read();
  }

  /// <summary>
  /// One data point of a service, as AbstractCharacteristic implements it.
  /// </summary>
  public interface ICharacteristic : IReadOnlyCharacteristic, IDisposable
  {
    CharacteristicProperties Properties { get; }

    event EventHandler<CharacteristicDataEventArgs> CharacteristicDataRead;

    Task SetNotificationEnabled(bool enabledNotify, bool enableIndicate);

    Task Write(byte[] data, CharacteristicWriteType characteristicWriteType = CharacteristicWriteType.WithResponse);
  }
}
