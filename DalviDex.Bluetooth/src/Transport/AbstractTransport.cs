/*
 * Defines the transport kinds, the event data transports raise and their base class. Setup gives
 * the subclass's SetupTransport a fresh cancellation token, and Write forwards to
 * WriteTransportData. Subclasses pass incoming bytes on through ReceivedTransportData and report a
 * lost link through TransportDisconnected. Cancel flags the transport and cancels the current
 * token; Cleanup only clears Connected unless overridden, and disposal drops every event
 * subscriber.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using SharedCore.Helpers;
using SharedCore.Logging;

namespace DalviDex.Bluetooth.Transport
{
  public enum TransportType
  {
    None,
    Ble,
    Rfcomm,
    BluetoothLowEnergyAsPeripheral
  }

  public class TransportStateChangedEventArgs : EventArgs
  {
  }

  public class TrackAppCenterEventEventArgs : EventArgs
  {
    public TrackAppCenterEventEventArgs(string eventName, Dictionary<string, string> optionalMetadata)
    {
      EventName = eventName;
      OptionalMetadata = optionalMetadata;
    }

    public string EventName { get; }

    public Dictionary<string, string> OptionalMetadata { get; }
  }

  /// <summary>
  /// Base for a link to a remote device that a protocol sends its bytes over: subclasses set the
  /// link up, write to it and hand on what they receive.
  /// </summary>
  public abstract class AbstractTransport : IDisposable
  {
    private const string DEBUG_TAG = nameof(AbstractTransport);
    private bool disposedValue;

    /// <summary>
    /// Replaced on each Setup, so Cancel reaches only the token of the latest setup; a Cancel made
    /// before Setup is discarded by the next Setup.
    /// </summary>
    protected CancellationTokenSource cancellationTokenSource = new CancellationTokenSource();

    public abstract TransportType TransportType { get; }

    /// <summary>
    /// Only subclasses can set this; the base class only ever clears it, in Cleanup.
    /// </summary>
    public bool Connected { get; protected set; }

    public bool IsCancelled { get; set; }

    public event EventHandler<byte[]> OnReceivedTransportData;

    public event EventHandler<TransportStateChangedEventArgs> OnTransportDisconnected;

    public event AsyncEventHandlerHelper.MultiAsyncEventHandler<TrackAppCenterEventEventArgs> OnAppCenterTrackEvent;

    /// <summary>
    /// Each setup gets a fresh cancellation source, since a cancelled one stays cancelled.
    /// </summary>
    public Task<bool> Setup(TimeSpan timeout)
    {
      IsCancelled = false;
      cancellationTokenSource = new CancellationTokenSource();
      return SetupTransport(timeout, cancellationTokenSource.Token);
    }

    public Task<bool> Write(byte[] data) => WriteTransportData(data);

    public virtual Task<bool> Cleanup(bool forced = false)
    {
      Connected = false;
      return Task.FromResult(true);
    }

    public virtual Task<bool> AwaitCleanup(TimeSpan timeout) => Task.FromResult(true);

    /// <summary>
    /// Always returns true; the base class doesn't reset Connected or call Cleanup here.
    /// </summary>
    public virtual bool Cancel()
    {
      Logger.Debug(DEBUG_TAG, "Cancelling transport");
      IsCancelled = true;
      cancellationTokenSource.Cancel();
      return true;
    }

    public virtual string GetRemoteAddress() => string.Empty;

    public virtual string GetRemoteName() => string.Empty;

    public void Dispose()
    {
      Dispose(disposing: true);
      GC.SuppressFinalize(this);
    }

    protected abstract Task<bool> SetupTransport(TimeSpan timeout, CancellationToken cancellationToken);

    protected abstract Task<bool> WriteTransportData(byte[] data);

    /// <summary>
    /// With no subscriber, received data is dropped.
    /// </summary>
    protected void ReceivedTransportData(byte[] data) => OnReceivedTransportData?.Invoke(this, data);

    /// <summary>
    /// The base only logs; Connected is not set here, so a subclass must set it itself.
    /// </summary>
    protected virtual void TransportConnected() => Logger.Debug(DEBUG_TAG, "Transport connected");

    protected virtual void TransportDisconnected() => OnTransportDisconnected?.Invoke(this, new TransportStateChangedEventArgs());

    /// <summary>
    /// With no subscriber the null-conditional yields null, so a completed task is returned instead
    /// and callers can always await the result.
    /// </summary>
    protected Task OnTrackAppCenterEvent(string eventName, Dictionary<string, string> optionalMetadata) =>
      OnAppCenterTrackEvent?.InvokeAllAsync(new TrackAppCenterEventEventArgs(eventName, optionalMetadata)) ?? Task.CompletedTask;

    /// <summary>
    /// The body runs once; on a call from Dispose the three events are cleared so their subscribers
    /// are no longer referenced.
    /// </summary>
    protected virtual void Dispose(bool disposing)
    {
      if (!disposedValue)
      {
        if (disposing)
        {
          OnReceivedTransportData = null;
          OnTransportDisconnected = null;
          OnAppCenterTrackEvent = null;
        }

        disposedValue = true;
      }
    }
  }
}
