/*
 * Base for characteristics whose reads, writes and notification setup come from subclasses. Data
 * passed to OnDataAvailable is logged with its bytes masked and handed to CharacteristicDataRead
 * subscribers on the thread pool. Deliveries are chained as continuations on notifyChain under
 * notifyLock, so handlers run one at a time in arrival order. Dispose removes all subscribers.
 */
using System;
using System.Threading.Tasks;
using DalviDex.Bluetooth.Interfaces;
using SharedCore.Helpers;
using SharedCore;
using SharedCore.Logging;

namespace DalviDex.Bluetooth
{
  public abstract class AbstractCharacteristic : ICharacteristic
  {
    #region Public Properties

    public Guid Uuid { get; protected set; }

    public CharacteristicProperties Properties { get; protected set; }

    public string Description { get; protected set; } = string.Empty;

    /// <summary>
    /// Starts as an empty array rather than null.
    /// </summary>
    public byte[] Value { get; protected set; } = new byte[0];

    #endregion Public Properties

    #region Private Fields

    private readonly string DEBUG_TAG = "AbstractCharacteristic";
    private bool disposedValue;
    private readonly object notifyLock = new object();
    /// <summary>
    /// Tail of the delivery chain. It starts completed, so the first notification is delivered at
    /// once.
    /// </summary>
    private Task notifyChain = Task.CompletedTask;

    #endregion Private Fields

    #region Constructor

    protected AbstractCharacteristic()
    {
    }

    #endregion Constructor

    #region Public Methods

    public abstract Task SetNotificationEnabled(bool enabledNotify, bool enableIndicate);

    public abstract Task<byte[]> Read();

    public abstract Task Write(byte[] data, CharacteristicWriteType characteristicWriteType = CharacteristicWriteType.WithResponse);

    public event EventHandler<CharacteristicDataEventArgs> CharacteristicDataRead;

    public void OnDataAvailable(byte[] data)
    {
      Logger.Debug(DEBUG_TAG, "Characteristic {0} received data: {1}", () => new object[] { Uuid, (ByteHelper.ByteArrayToString(data).MaskWithStars()) });
      // Handlers run on a pool thread, so the native caller is not blocked. Notifications
      // reach handlers one at a time, in arrival order.
      lock (notifyLock)
      {
        // A continuation runs whether the previous one succeeded or threw, so one failing handler
        // does not stop later notifications.
        notifyChain = notifyChain.ContinueWith(_ => CharacteristicDataRead?.Invoke(this, new CharacteristicDataEventArgs(data, Uuid)), TaskScheduler.Default);
      }
    }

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
          // Queued continuations read the event when they run, so deliveries still pending after
          // Dispose find no subscribers.
          CharacteristicDataRead = null;
        }

        disposedValue = true;
      }
    }

    #endregion Public Methods
  }
}
