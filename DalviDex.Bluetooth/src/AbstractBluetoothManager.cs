/*
 * Base for platform Bluetooth managers. It keeps a registry of created devices, each with a count
 * of callers holding it, and a semaphore serializes creation and destruction. When the last holder
 * destroys a device, the device is removed from the registry and its disposal is queued to a
 * worker thread, which runs operations one at a time. Discovery sessions start native discovery
 * and then wait until DiscoveryFinished is set or the maximum time passes. Stopping a session also
 * drops every BluetoothDeviceFound subscriber. A 4-second timer logs when the worker thread is
 * neither running nor waiting. Subclasses supply native creation, discovery and stopping.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Timers;
using DalviDex.Bluetooth.Interfaces;
using SharedCore;
using SharedCore.Logging;

namespace DalviDex.Bluetooth
{

  public abstract class AbstractBluetoothManager : IBluetoothManager
  {
    #region Public Properties

    public abstract bool IsBluetoothClassicSupported { get; }

    public abstract bool IsBluetoothLESupported { get; }

    public abstract bool IsBluetoothEnabled { get; }

    /// <summary>
    /// Set to true when a session starts, and back to false only by StopDiscoverBluetoothDevices.
    /// </summary>
    public bool IsDiscoveryOngoing { get; private set; }

    public BluetoothDiscoveryType DiscoveryType { get; private set; }

    #endregion Public Properties

    #region Private Fields

    private const string DEBUG_TAG = "AbstractBluetoothManager";
    private readonly CancellationTokenSource bluetoothThreadCancellationSource;
    private readonly Thread bluetoothThread;
    /// <summary>
    /// Makes the lookup and count update in Create and Destroy atomic with respect to each other.
    /// </summary>
    private readonly SemaphoreSlim deviceMutex = new SemaphoreSlim(1);
    private readonly System.Timers.Timer bluetoothThreadSupervisor;
    private bool disposedValue;

    #endregion Private Fields

    #region Protected Fields

    protected readonly BlockingCollection<IHandleBluetoothOperation> bluetoothOperations = new BlockingCollection<IHandleBluetoothOperation>();
    /// <summary>
    /// Maps each created device to the number of callers currently holding it through
    /// CreateBluetoothDevice.
    /// </summary>
    protected readonly ConcurrentDictionary<IBluetoothDevice, int> createdBluetoothDevices;
    /// <summary>
    /// As an AutoResetEvent, a signal is consumed by the single WaitAny that observes it.
    /// </summary>
    protected readonly AutoResetEvent DiscoveryFinished = new AutoResetEvent(false);

    #endregion Protected Fields

    #region Constructor

    protected AbstractBluetoothManager()
    {
      createdBluetoothDevices = new ConcurrentDictionary<IBluetoothDevice, int>();
      bluetoothThreadCancellationSource = new CancellationTokenSource();

      bluetoothThread = new Thread(() => ProcessBluetoothOperations(bluetoothThreadCancellationSource.Token));
      // Unlike a device's worker, this thread starts at construction.
      bluetoothThread.Start();

      // Fires every 4000 ms for the manager's whole lifetime until Dispose.
      bluetoothThreadSupervisor = new System.Timers.Timer()
      {
        AutoReset = true,
        Interval = 4000
      };

      bluetoothThreadSupervisor.Elapsed += BluetoothThreadSupervisor_Elapsed;
      bluetoothThreadSupervisor.Disposed += BluetoothThreadSupervisor_Disposed;
      bluetoothThreadSupervisor.Start();
    }

    #endregion Constructor

    #region Public Methods

    /// <summary>
    /// Raised when a new bluetooth device is discovered
    /// </summary>
    public event EventHandler<DiscoveredDeviceEventArgs> BluetoothDeviceFound;

    public virtual Task Init()
    {
      Logger.Info(DEBUG_TAG, "Initializing...");
      return Task.CompletedTask;
    }

    public void Dispose()
    {
      // Do not change this code. Put cleanup code in 'Dispose(bool disposing)' method
      Dispose(disposing: true);
      GC.SuppressFinalize(this);
    }

    public abstract Task<bool> EnableClassicBluetoothDiscoverableMode(int nbrOfSeconds);

    /// <summary>
    /// Returns a snapshot list, so later creates or destroys do not change it.
    /// </summary>
    public IReadOnlyList<IBluetoothDevice> GetBluetoothDevices() => createdBluetoothDevices.Keys.ToList();

    public async Task<IBluetoothDevice> CreateBluetoothDevice(string name, CancellationToken cancellationToken, string bluetoothAddress = "", string identifier = "")
    {
      try
      {
        await deviceMutex.WaitAsync();
        Logger.Info(DEBUG_TAG,
          $"Creating bluetoothDevice with Name: {name} Address: {bluetoothAddress}");

        // Devices are matched by Name only, so a second call with the same name but a different
        // address returns the first device. When nothing matches, the default pair has a null Key.
        var existingDevice = createdBluetoothDevices.FirstOrDefault(device => device.Key.Name == name);

        if (existingDevice.Key != null)
        {
          Logger.Debug(DEBUG_TAG, "Device already created adding new device user");
          // The TryUpdate result is ignored. Under deviceMutex, no other create or destroy can
          // change the count between the read and the update.
          createdBluetoothDevices.TryUpdate(existingDevice.Key, (existingDevice.Value + 1), existingDevice.Value);
          return existingDevice.Key;
        }

        // Native creation runs while the mutex is held, so concurrent creates and destroys wait
        // for it to finish.
        var device = await CreateNativeBluetoothDevice(name, bluetoothAddress, identifier, cancellationToken);

        if (device == null)
        {
          throw new BluetoothException("Failed to create Bluetooth device");
        }

        if (!createdBluetoothDevices.TryAdd(device, 1))
        {
          throw new BluetoothException("Failed to add Bluetooth device");
        }

        return device;
      }
      finally
      {
        _ = deviceMutex.Release();
      }
    }

    /// <summary>
    /// Decrements the holder count and disposes the device only when the last holder leaves.
    /// Returns whether the count update or the removal succeeded.
    /// </summary>
    public async Task<bool> DestroyBluetoothDevice(IBluetoothDevice deviceToDestroy)
    {
      try
      {
        await deviceMutex.WaitAsync();

        Logger.Info(DEBUG_TAG, $"Attempting to destroy bluetooth device, Name: {deviceToDestroy.Name}");
        // An unregistered device yields Value 0. It then takes the else branch and, unless it is
        // Connected, TryRemove fails and the method returns false.
        var existingDevice = createdBluetoothDevices.FirstOrDefault(device => device.Key == deviceToDestroy);
        Logger.Info(DEBUG_TAG, $"Destroying device {deviceToDestroy.Id}, Setting active uses {existingDevice.Value} -> {existingDevice.Value - 1}");

        // Example: a count of 3 becomes 2 and the device stays registered. A count of 1 leads to
        // disposal.
        if (existingDevice.Value > 1)
        {
          return createdBluetoothDevices.TryUpdate(deviceToDestroy, (existingDevice.Value - 1), existingDevice.Value);
        }
        else
        {
          // Only the last holder is blocked by a live connection.
          if (deviceToDestroy.ConnectionState == ConnectionState.Connected)
          {
            throw new BluetoothException("Unable to Destory Device while connected");
          }

          return await DisposeBluetoothDevice(deviceToDestroy);
        }

      }
      finally
      {
        _ = deviceMutex.Release();
      }
    }

    public async Task DiscoverBluetoothDevice(BluetoothDiscoveryType discoveryType, TimeSpan maxDiscoveryTime, IList<Guid> filterForServices)
    {
      // Cleared first so a signal left from an earlier session cannot end this one immediately.
      DiscoveryFinished.Reset();
      var connectionWaitHandles = new WaitHandle[] { DiscoveryFinished };

      // If a compatible session is already running, no new native discovery starts, but the wait
      // and stop below still run and end that session.
      await DiscoverBluetoothDevicesAsync(discoveryType, filterForServices);

      // WaitAny runs on a pool thread to keep the caller free. It returns 0 when signalled and
      // WaitTimeout when maxDiscoveryTime elapses.
      var index = await Task.Run(() => WaitHandle.WaitAny(connectionWaitHandles, maxDiscoveryTime));

      if (index == WaitHandle.WaitTimeout)
      {
        Logger.Info(DEBUG_TAG, "Discovery completed due to max discovery time reached");
      }
      else
      {
        Logger.Info(DEBUG_TAG, "Discovery completed due to being stopped");
      }

      await StopDiscoverBluetoothDevices();
    }

    public Task DiscoverBluetoothDevice(BluetoothDiscoveryType discoveryType, TimeSpan maxDiscoveryTime) =>
      DiscoverBluetoothDevice(discoveryType, maxDiscoveryTime, new List<Guid>());

    /// <summary>
    /// Does nothing when no session is running. Otherwise it clears BluetoothDeviceFound, so
    /// handlers from one session do not receive results from the next.
    /// </summary>
    public async Task StopDiscoverBluetoothDevices()
    {
      if (!IsDiscoveryOngoing)
      {
        return;
      }

      await StopDiscoverNativeBluetoothDevices();
      BluetoothDeviceFound = null;
      IsDiscoveryOngoing = false;
    }

    public Task DiscoverBluetoothDevicesAsync(BluetoothDiscoveryType discoveryType) =>
      DiscoverBluetoothDevicesAsync(discoveryType, new List<Guid>());

    public virtual async Task DiscoverBluetoothDevicesAsync(BluetoothDiscoveryType discoveryType, IList<Guid> filterForServices)
    {
      if (IsDiscoveryOngoing)
      {
        // Only the pairing of Classic with BleAndClassic, in either order, is rejected. Any other
        // request during a session reaches the return below and joins the session with its type
        // and filter unchanged.
        if (discoveryType == BluetoothDiscoveryType.BleAndClassic && DiscoveryType == BluetoothDiscoveryType.Classic || discoveryType == BluetoothDiscoveryType.Classic && DiscoveryType == BluetoothDiscoveryType.BleAndClassic)
        {
          throw new BluetoothException($"Can not use discovery type {discoveryType} with ongoing discovery type {DiscoveryType}");
        }
      }

      if (IsDiscoveryOngoing)
      {
        return;
      }

      IsDiscoveryOngoing = true;
      DiscoveryType = discoveryType;

      await DiscoverNativeBluetoothDevicesAsync(filterForServices);
    }

    #endregion Public Methods

    #region Protected Methods

    protected abstract Task StopDiscoverNativeBluetoothDevices();

    protected abstract Task DiscoverNativeBluetoothDevicesAsync(IList<Guid> filterForServices);

    protected abstract Task<IBluetoothDevice> CreateNativeBluetoothDevice(string name, string bluetoothAddress, string identifier, CancellationToken cancellationToken);

    protected virtual void Dispose(bool disposing)
    {
      if (!disposedValue)
      {
        if (disposing)
        {
          bluetoothThreadSupervisor.Elapsed -= BluetoothThreadSupervisor_Elapsed;
          bluetoothThreadSupervisor.Disposed -= BluetoothThreadSupervisor_Disposed;
          bluetoothThreadSupervisor.Stop();
          bluetoothThreadSupervisor.Dispose();

          // Wakes the worker out of Take so it returns.
          bluetoothThreadCancellationSource.Cancel();
        }

        disposedValue = true;
      }
    }

    /// <summary>
    /// Enqueues for the manager's worker thread, then waits on a pool thread for WaitForStart with
    /// the manager token and returns its result.
    /// </summary>
    protected async Task<bool> ProcessBluetoothOperation(IHandleBluetoothOperation bluetoothOperation)
    {
      Logger.Developer(DEBUG_TAG, $"Adding bluetooth operation {bluetoothOperation.GetType().Name} to queue");
      bluetoothOperations.Add(bluetoothOperation);
      return await Task.Run(() => bluetoothOperation.WaitForStart(bluetoothThreadCancellationSource.Token));
    }

    protected void OnDeviceDiscovered(DiscoveredDeviceEventArgs discoveredDeviceEventArgs) => BluetoothDeviceFound?.Invoke(this, discoveredDeviceEventArgs);

    #endregion Protected Methods

    #region Private Methods

    /// <summary>
    /// Cancellation during Take exits at once. The second try covers only the handler, so each
    /// failure is logged and passed to its own operation through SetException.
    /// </summary>
    private void ProcessBluetoothOperations(CancellationToken cancellationToken)
    {
      while (!cancellationToken.IsCancellationRequested)
      {
        IHandleBluetoothOperation bluetoothOperation;
        try
        {
          bluetoothOperation = bluetoothOperations.Take(cancellationToken);
        }
        catch (OperationCanceledException)
        {
          return;
        }

        try
        {
          bluetoothOperation.HandleBluetoothOperation();
        }
        catch (Exception e)
        {
          Logger.Error(DEBUG_TAG, $"Unhandled exception when processing BluetoothOperation: {bluetoothOperation.GetType().Name}, {e}", e);
          bluetoothOperation.SetException(new BluetoothException($"Unable to process bluetoothOperation", e));
        }
      }
    }

    private void BluetoothThreadSupervisor_Disposed(object sender, EventArgs e)
    {
      Logger.Error(DEBUG_TAG, $"BluetoothSupervisor disposed prematurly");
    }

    private void BluetoothThreadSupervisor_Elapsed(object sender, ElapsedEventArgs e)
    {
      // Exact comparisons, so Unstarted, Stopped or combined flag values are all logged as
      // unhealthy.
      if (bluetoothThread.ThreadState != ThreadState.Running && bluetoothThread.ThreadState != ThreadState.WaitSleepJoin)
      {
        Logger.Error(DEBUG_TAG,
          $"BluetoothThread is currently not running, current state: {bluetoothThread.ThreadState}");
      }
    }

    /// <summary>
    /// Removes the device from the registry first, so it is no longer listed even if disposal then
    /// fails. Disposal is queued on the worker, and a false start result becomes a
    /// TimeoutException. Completion is then awaited for up to 5 seconds. On timeout or a handler
    /// exception, CancelWait is set before the handler's exception, or a TimeoutException, is
    /// thrown.
    /// </summary>
    private async Task<bool> DisposeBluetoothDevice(IBluetoothDevice deviceToDispose)
    {
      var removedDevice = createdBluetoothDevices.TryRemove(deviceToDispose, out _);

      if (removedDevice)
      {
        Logger.Info(DEBUG_TAG, $"Scheduling Device Dispose");
        var operationHandler = new DisposeDeviceOperationHandler(deviceToDispose);

        if (!await ProcessBluetoothOperation(operationHandler))
        {
          throw new TimeoutException();
        }

        var timedout = await Task.Run(() => !operationHandler.OperationCompleted.WaitOne(TimeSpan.FromSeconds(5)));

        if (timedout || operationHandler.Exception != null)
        {
          operationHandler.CancelWait.Set();
          throw operationHandler.Exception ?? new TimeoutException("Dispose attempt timedout");
        }
      }

      return removedDevice;
    }

    #endregion Private Methods
  }
}
