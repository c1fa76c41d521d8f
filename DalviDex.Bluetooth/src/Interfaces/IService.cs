using System;
using System.Collections.Generic;

namespace DalviDex.Bluetooth.Interfaces
{
  /// <summary>
  /// A device service and its characteristics, as AbstractService implements it.
  /// </summary>
  public interface IService : IDisposable
  {
    Guid Uuid { get; }

    string Description { get; }

    IReadOnlyCollection<ICharacteristic> Characteristics { get; }
  }
}
