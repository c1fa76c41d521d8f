/*
 * Tracks one Bluetooth link that several callers share. A user count guarded by a semaphore means
 * only the first Connect reaches ConnectNative, and only the Disconnect that brings the count to
 * zero reaches DisconnectNative. Subclasses report link changes through UpdateConnectionState. A
 * drop from Connected straight to Disconnected is stored as RemoteDisconnecting, and a pool task
 * then zeroes the count and disconnects natively before raising ConnectionStateChanged. Operations
 * queued with ProcessBluetoothOperation run one at a time on a dedicated thread that the first
 * Connect starts. A 2-second timer logs an error whenever that thread is neither running nor
 * blocked waiting.
 */
using SharedCore;
using SharedCore.Helpers;
using SharedCore.Logging;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Timers;
using DalviDex.Bluetooth.Interfaces;

namespace DalviDex.Bluetooth
{
  /// <summary>
  /// T lets subclasses reach the members of their own manager type through bluetoothManager without
  /// casting.
  /// </summary>
  public abstract class AbstractBluetoothDevice<T> : IBluetoothDevice where T : AbstractBluetoothManager
  {
    #region Public Properties

    /// <summary>
    /// The bag itself is exposed, since ConcurrentBag implements IReadOnlyCollection. Enumeration
    /// order is not defined.
    /// </summary>
    public IReadOnlyCollection<IService> Services => services;

    /// <summary>
    /// 23 bytes is the default ATT MTU in Bluetooth Low Energy. The protected setter lets
    /// subclasses record a negotiated value.
    /// </summary>
    public int Mtu { get; protected set; } = 23;

    // Raised when NewServices Becomes Available
    public event EventHandler ServicesChanged;

    // Raised when ConnectionState of device is changed
    public event EventHandler<ConnectionStateChangedEventArgs> ConnectionStateChanged;

    public ConnectionState ConnectionState { get; private set; }

    public string Name { get; private set; }

    public string Id { get; private set; }

    public string BluetoothAddress { get; protected set; } = string.Empty;

    public string Identifier { get; protected set; } = string.Empty;

    /// <summary>
    /// Number of callers that connected successfully and have not yet disconnected. It is changed
    /// only while connectionMutex is held.
    /// </summary>
    public int ActiveConnections { get; private set; }

    public bool CreatedByDiscovery { get; protected set; }

    #endregion Public Properties

    #region Private Fields

    /// <summary>
    /// The device name is part of the tag, so log lines from several devices can be told apart.
    /// </summary>
    private readonly string DEBUG_TAG;
    private readonly Thread bluetoothThread;
    private readonly System.Timers.Timer bluetoothThreadSupervisor;
    /// <summary>
    /// Serializes Connect, Disconnect and remote-disconnect cleanup, so the user count and the
    /// native connect and disconnect calls never interleave.
    /// </summary>
    private readonly SemaphoreSlim connectionMutex = new SemaphoreSlim(1);
    /// <summary>
    /// Guards the compare-and-set of ConnectionState in UpdateConnectionState, which native
    /// callbacks may call from any thread.
    /// </summary>
    private readonly object connectionStateLock = new object();
    private bool disposedValue;

    #endregion Private Fields

    #region Protected Fields

    protected readonly T bluetoothManager;
    protected readonly ConcurrentBag<IService> services = new ConcurrentBag<IService>();
    protected readonly CancellationTokenSource bluetoothThreadCancellationSource;
    /// <summary>
    /// Unbounded queue whose only consumer is bluetoothThread.
    /// </summary>
    protected readonly BlockingCollection<IHandleBluetoothOperation> bluetoothOperations = new BlockingCollection<IHandleBluetoothOperation>();

    #endregion Protected Fields

    #region Constructor

    protected AbstractBluetoothDevice(T bluetoothManager, string name)
    {
      DEBUG_TAG = $"{name} - AbstractBluetoothDevice";
      this.bluetoothManager = bluetoothManager;
      Name = name;
      // A new GUID per instance, so two devices with the same Name still have different Ids.
      Id = Guid.NewGuid().ToString();

      bluetoothThreadCancellationSource = new CancellationTokenSource();

      // Created here but started only by the first Connect.
      bluetoothThread = new Thread(() => ProcessBluetoothOperations(bluetoothThreadCancellationSource.Token));

      // With AutoReset it fires every 2000 ms once started. It is started together with the worker
      // thread.
      bluetoothThreadSupervisor = new System.Timers.Timer()
      {
        AutoReset = true,
        Interval = 2000
      };

      bluetoothThreadSupervisor.Elapsed += BluetoothThreadSupervisor_Elapsed;
      bluetoothThreadSupervisor.Disposed += BluetoothThreadSupervisor_Disposed;
    }

    #endregion Constructor

    #region Public Methods

    public void Dispose()
    {
      // Do not change this code. Put cleanup code in 'Dispose(bool disposing)' method
      Dispose(disposing: true);
      GC.SuppressFinalize(this);
    }

    public async Task<ConnectionState> Connect()
    {
      try
      {
        await connectionMutex.WaitAsync();
        Logger.Info(DEBUG_TAG, $"Trying to connect... Current connection users: {ActiveConnections}, Current Connection state: {ConnectionState}");

        // The first call finds the thread unstarted and starts it along with its supervisor. Later
        // calls find it alive and skip this.
        if (!bluetoothThread.IsAlive)
        {
          bluetoothThread.Start();
          bluetoothThreadSupervisor.Start();
        }

        // The short circuit means a second user of an already connected device never calls
        // ConnectNative. Example: the first Connect goes native and the count becomes 1, then a
        // second Connect only raises it to 2.
        var deviceAlreadyConnected = ConnectionState == ConnectionState.Connected;

        if (deviceAlreadyConnected || await ConnectNative() == ConnectionState.Connected)
        {
          ActiveConnections++;
          Logger.Info(DEBUG_TAG, $"Got a new connection user. Current connection users: {ActiveConnections}, Current Connection state: {ConnectionState}");
        }
        else
        {
          Logger.Info(DEBUG_TAG, $"Failed to connect... Current connection users: {ActiveConnections}, Current Connection state: {ConnectionState}");
        }

        // Returns the ConnectionState property as set through UpdateConnectionState, not the value
        // ConnectNative returned.
        return ConnectionState;
      }
      finally
      {
        _ = connectionMutex.Release();
      }
    }

    public async Task Disconnect()
    {
      try
      {
        await connectionMutex.WaitAsync();

        // When the device is not Connected, the user count is left unchanged.
        if (ConnectionState != ConnectionState.Connected)
        {
          Logger.Warn(DEBUG_TAG, "Already disconnected!");
          return;
        }

        // Example: with 2 users, one Disconnect leaves 1 and the link stays up. The next
        // Disconnect reaches 0 and tears down the link.
        ActiveConnections--;
        Logger.Info(DEBUG_TAG, $"Lost a user. Current users: {ActiveConnections}, Current Connection state: {ConnectionState}");

        if (ActiveConnections == 0)
        {
          Logger.Info(DEBUG_TAG, "No users left. Self Destruct Activated!");
          // Moving to Disconnecting first means the subclass's later Disconnected report is seen
          // as a local teardown rather than the Connected-to-Disconnected drop that starts remote
          // cleanup.
          UpdateConnectionState(ConnectionState.Disconnecting);
          await DisconnectNative();
        }
      }
      finally
      {
        _ = connectionMutex.Release();
      }
    }

    public abstract Task<IReadOnlyCollection<IService>> DiscoverServices(Guid uuid);

    public abstract Task RequestMTU(int mtu);

    #endregion Public Methods

    #region Protected Methods

    protected abstract Task<ConnectionState> ConnectNative();

    protected abstract Task DisconnectNative();

    protected virtual void Dispose(bool disposing)
    {
      if (!disposedValue)
      {
        if (disposing)
        {
          // The Disposed handler is detached before Dispose, so a normal shutdown does not log the
          // "disposed prematurely" error.
          bluetoothThreadSupervisor.Elapsed -= BluetoothThreadSupervisor_Elapsed;
          bluetoothThreadSupervisor.Disposed -= BluetoothThreadSupervisor_Disposed;
          bluetoothThreadSupervisor.Stop();
          bluetoothThreadSupervisor.Dispose();

          ServicesChanged = null;
          ConnectionStateChanged = null;

          // Cancelling wakes the worker out of Take, which ends its loop, and it also cancels any
          // WaitForStart still waiting on this token.
          bluetoothThreadCancellationSource.Cancel();

          foreach (var service in services)
          {
            service.Dispose();
          }

          services.Clear();
        }

        disposedValue = true;
      }
    }

    /// <summary>
    /// Enqueues the operation for the worker thread, then waits on a pool thread for WaitForStart
    /// with the device token and returns its result.
    /// </summary>
    protected async Task<bool> ProcessBluetoothOperation(IHandleBluetoothOperation bluetoothOperation)
    {
      Logger.Developer(DEBUG_TAG, $"Adding bluetooth operation {bluetoothOperation.GetType().Name} to queue");
      bluetoothOperations.Add(bluetoothOperation);
      return await Task.Run(() => bluetoothOperation.WaitForStart(bluetoothThreadCancellationSource.Token));
    }

    /// <summary>
    /// Runs operations one at a time in queue order. A handler exception is logged and passed to
    /// that operation through SetException. A cancellation is logged and the loop condition then
    /// ends the loop.
    /// </summary>
    protected void ProcessBluetoothOperations(CancellationToken cancellationToken)
    {
      while (!cancellationToken.IsCancellationRequested)
      {
        // Reset on every pass, so a failure inside Take never reports an exception to the previous
        // operation.
        IHandleBluetoothOperation bluetoothOperation = null;
        try
        {
          bluetoothOperation = bluetoothOperations.Take(cancellationToken);
          bluetoothOperation.HandleBluetoothOperation();
        }
        catch (OperationCanceledException e)
        {
          Logger.Debug(DEBUG_TAG, $"ProcessBluetoothOperations was canceled: {e.Message}");
        }
        catch (Exception e)
        {
          Logger.Error(DEBUG_TAG, $"Unhandled exception when processing BluetoothOperation: {e}", e);
          bluetoothOperation?.SetException(new BluetoothException($"Unable to process bluetoothOperation", e));
        }
      }
    }

    protected void UpdateConnectionState(ConnectionState newState)
    {
      ConnectionState previousState;
      lock (connectionStateLock)
      {
        // don't do anything if the state is unchanged
        if (ConnectionState == newState)
        {
          Logger.Info(DEBUG_TAG, $"No change in connection state ({ConnectionState}). Do nothing and return...");
          return;
        }

        previousState = ConnectionState;

        // Connected going straight to Disconnected, without the Disconnecting step that local
        // Disconnect sets, means the peer dropped the link. The new state is recorded as
        // RemoteDisconnecting so HandleRemoteDisconnect cleans up.
        if (previousState == ConnectionState.Connected && newState == ConnectionState.Disconnected)
        {
          ConnectionState = ConnectionState.RemoteDisconnecting;
        }
        else
        {
          ConnectionState = newState;
        }

        // inform the world
        Logger.Info(DEBUG_TAG, $"Connection state changed from: {previousState}, to: {ConnectionState}");
        // This runs on a pool task so that listeners and the mutex wait happen outside the lock.
        // Remote cleanup finishes before ConnectionStateChanged is raised, and the event reports
        // the state of this change, so a remote drop is reported as Disconnected.
        Task.Run(async () =>
        {
          await HandleRemoteDisconnect();
          ConnectionStateChanged?.Invoke(this, new ConnectionStateChangedEventArgs(previousState, newState));
        }).ForgetOrThrow();
      }
    }

    /// <summary>
    /// Subclasses call this to announce that services were added.
    /// </summary>
    protected void OnServiceChanged() => ServicesChanged?.Invoke(this, EventArgs.Empty);

    #endregion Protected Methods

    #region Private Methods

    /// <summary>
    /// Acts only if the state still reads RemoteDisconnecting when the task runs. It zeroes the
    /// user count because every user lost the link at once, and it takes the mutex so it cannot
    /// overlap Connect or Disconnect.
    /// </summary>
    private async Task HandleRemoteDisconnect()
    {
      if (ConnectionState == ConnectionState.RemoteDisconnecting)
      {
        try
        {
          await connectionMutex.WaitAsync();
          Logger.Info(DEBUG_TAG, "Remote disconnect initiated.");
          ActiveConnections = 0;
          await DisconnectNative();
        }
        finally
        {
          _ = connectionMutex.Release();
        }
      }
    }

    private void BluetoothThreadSupervisor_Disposed(object sender, EventArgs e)
    {
      Logger.Error(DEBUG_TAG, $"BluetoothSupervisor disposed prematurly");
    }

    private void BluetoothThreadSupervisor_Elapsed(object sender, ElapsedEventArgs e)
    {
      // Running and WaitSleepJoin (blocked in Take) count as healthy. These are exact comparisons,
      // so any other ThreadState value, including combined flags, is logged.
      if (bluetoothThread.ThreadState != ThreadState.Running && bluetoothThread.ThreadState != ThreadState.WaitSleepJoin)
      {
        Logger.Error(DEBUG_TAG,
          $"BluetoothThread is currently not running, current state: {bluetoothThread.ThreadState}",
          new ThreadStateException($"BluetoothThread for {Name} has entered an invalid state: {bluetoothThread.ThreadState}"));
      }
    }

    #endregion Private Methods
  }
}
