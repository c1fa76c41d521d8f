/*
 * Base for services holding a concurrent bag of characteristics, exposed read-only as
 * ICharacteristic. Dispose disposes each characteristic once, guarded by disposedValue, and then
 * empties the bag.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using DalviDex.Bluetooth.Interfaces;

namespace DalviDex.Bluetooth
{
  public abstract class AbstractService : IService
  {
    #region Public Properties

    public Guid Uuid { get; protected set; }

    public string Description { get; protected set; } = string.Empty;

    public IReadOnlyCollection<ICharacteristic> Characteristics => characteristics;

    #endregion Public Properties

    #region Protected Fields

    /// <summary>
    /// Holds AbstractCharacteristic so Dispose can reach each one. IReadOnlyCollection covariance
    /// lets Characteristics expose the same bag as ICharacteristic.
    /// </summary>
    protected readonly ConcurrentBag<AbstractCharacteristic> characteristics = new ConcurrentBag<AbstractCharacteristic>();
    private bool disposedValue;

    #endregion Protected Fields

    #region Constructor

    protected AbstractService()
    {
    }

    #endregion Constructor

    #region Public Methods

    public void Dispose()
    {
      // Do not change this code. Put cleanup code in 'Dispose(bool disposing)' method
      Dispose(disposing: true);
      GC.SuppressFinalize(this);
    }

    protected virtual void Dispose(bool disposing)
    {
      if (!disposedValue)
      {
        if (disposing)
        {
          foreach (var characteristic in characteristics)
          {
            characteristic.Dispose();
          }

          characteristics.Clear();
        }

        disposedValue = true;
      }
    }

    #endregion Public Methods
  }
}
