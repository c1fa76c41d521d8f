/*
 * Tests the reference counting that AbstractBluetoothManager and AbstractBluetoothDevice keep,
 * using fakes that implement only the native hooks and count how often they run.
 * FakeBluetoothManager creates a FakeBluetoothDevice for each native request, seeded with the
 * services in DeviceServices, unless Unreachable makes creation throw. The device's ConnectNative
 * and DisconnectNative update its connection state and counters. Comparing those counters with the
 * number of Create, Destroy, Connect and Disconnect calls shows when the bases reuse a device,
 * dispose it, or touch the native link.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using DalviDex.Bluetooth;
using DalviDex.Bluetooth.Interfaces;
using Xunit;

namespace RalteVia.Tests.Bluetooth
{
  /// <summary>
  /// A phone's Bluetooth that finds every device it is asked for, each offering DeviceServices,
  /// and counts what the manager asks of it.
  /// </summary>
  internal sealed class FakeBluetoothManager : AbstractBluetoothManager
  {
    /// <summary>
    /// Counts only calls that reach native creation, so it stays at 1 when the base hands out an
    /// existing device for a name.
    /// </summary>
    public int NativeDevicesCreated;
    /// <summary>
    /// When set, no device is found: creating one fails as a search that timed out.
    /// </summary>
    public bool Unreachable;
    /// <summary>
    /// The services each device it creates offers.
    /// </summary>
    public readonly List<IService> DeviceServices = new List<IService>();
    public override bool IsBluetoothClassicSupported => true;
    public override bool IsBluetoothLESupported => true;
    public override bool IsBluetoothEnabled => true;
    public override Task<bool> EnableClassicBluetoothDiscoverableMode(int nbrOfSeconds) => Task.FromResult(true);
    protected override Task StopDiscoverNativeBluetoothDevices() => Task.CompletedTask;
    protected override Task DiscoverNativeBluetoothDevicesAsync(IList<Guid> filterForServices) => Task.CompletedTask;

    /// <summary>
    /// Only the name reaches the device; the address, identifier and token are ignored.
    /// </summary>
    protected override Task<IBluetoothDevice> CreateNativeBluetoothDevice(string name, string bluetoothAddress, string identifier, CancellationToken cancellationToken)
    {
      if (Unreachable)
        throw new TimeoutException("the device was not found");
      NativeDevicesCreated++;
      return Task.FromResult<IBluetoothDevice>(new FakeBluetoothDevice(this, name));
    }
  }

  internal sealed class FakeBluetoothDevice : AbstractBluetoothDevice<FakeBluetoothManager>
  {
    public int NativeConnects, NativeDisconnects;
    public bool Disposed;
    public FakeBluetoothDevice(FakeBluetoothManager manager, string name) : base(manager, name)
    {
      // Services are copied at construction, so entries added to DeviceServices later do not reach
      // devices already created.
      foreach (IService service in manager.DeviceServices)
        services.Add(service);
    }
    /// <summary>
    /// The uuid argument is ignored; every copied service is returned.
    /// </summary>
    public override Task<IReadOnlyCollection<IService>> DiscoverServices(Guid uuid) => Task.FromResult<IReadOnlyCollection<IService>>(services);
    public override Task RequestMTU(int mtu) => Task.CompletedTask;

    protected override Task<ConnectionState> ConnectNative()
    {
      NativeConnects++;
      // The state is updated before returning so the base's ConnectionState follows the link, as
      // the last test checks after disconnecting.
      UpdateConnectionState(ConnectionState.Connected);
      return Task.FromResult(ConnectionState.Connected);
    }

    protected override Task DisconnectNative()
    {
      NativeDisconnects++;
      UpdateConnectionState(ConnectionState.Disconnected);
      return Task.CompletedTask;
    }

    protected override void Dispose(bool disposing)
    {
      // Recorded before base disposal so tests can see whether the base disposed the device.
      Disposed = true;
      base.Dispose(disposing);
    }
  }

  public class BluetoothManagerTests
  {
    [Fact]
    public async Task DeviceIsSharedByNameAndDisposedOnTheWorkerWhenItsLastUserDestroysIt()
    {
      using var manager = new FakeBluetoothManager();
      var first = await manager.CreateBluetoothDevice("LOCK1", CancellationToken.None);
      var second = await manager.CreateBluetoothDevice("LOCK1", CancellationToken.None);

      // Asking twice for the same name yields one object and one native creation.
      Assert.Same(first, second);
      Assert.Equal(1, manager.NativeDevicesCreated);

      // The first destroy removes one of two users: it succeeds, but the device stays listed and
      // undisposed until the second destroy.
      Assert.True(await manager.DestroyBluetoothDevice(first));
      Assert.False(((FakeBluetoothDevice)first).Disposed);
      Assert.Single(manager.GetBluetoothDevices());

      Assert.True(await manager.DestroyBluetoothDevice(first));
      Assert.True(((FakeBluetoothDevice)first).Disposed);
      Assert.Empty(manager.GetBluetoothDevices());
    }

    [Fact]
    public async Task ConnectedDeviceCannotBeDestroyed()
    {
      using var manager = new FakeBluetoothManager();
      var device = await manager.CreateBluetoothDevice("LOCK2", CancellationToken.None);
      await device.Connect();

      // Destroy is refused with BluetoothException while the device is connected.
      await Assert.ThrowsAsync<BluetoothException>(() => manager.DestroyBluetoothDevice(device));
    }

    [Fact]
    public async Task NativeLinkIsDroppedOnlyWhenTheLastUserDisconnects()
    {
      using var manager = new FakeBluetoothManager();
      var device = (FakeBluetoothDevice)await manager.CreateBluetoothDevice("LOCK3", CancellationToken.None);

      // Two users connect: only the first reaches ConnectNative, and ActiveConnections counts
      // both.
      Assert.Equal(ConnectionState.Connected, await device.Connect());
      Assert.Equal(ConnectionState.Connected, await device.Connect());
      Assert.Equal(1, device.NativeConnects);
      Assert.Equal(2, device.ActiveConnections);

      // One user is still connected, so the native link stays up; only the second Disconnect drops
      // it.
      await device.Disconnect();
      Assert.Equal(0, device.NativeDisconnects);

      await device.Disconnect();
      Assert.Equal(1, device.NativeDisconnects);
      Assert.Equal(ConnectionState.Disconnected, device.ConnectionState);
    }
  }
}
