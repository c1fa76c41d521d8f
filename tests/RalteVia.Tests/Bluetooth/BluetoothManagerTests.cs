using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using DalviDex.Bluetooth;
using DalviDex.Bluetooth.Interfaces;
using Xunit;

namespace RalteVia.Tests.Bluetooth
{
  public class BluetoothManagerTests
  {
    /// <summary>
    /// A manager with no radio: it makes FakeDevices and counts them, so a test can see when the
    /// base class reuses a device instead of creating one.
    /// </summary>
    private sealed class FakeManager : AbstractBluetoothManager
    {
      public int NativeDevicesCreated;
      public override bool IsBluetoothClassicSupported => true;
      public override bool IsBluetoothLESupported => true;
      public override bool IsBluetoothEnabled => true;
      public override Task<bool> EnableClassicBluetoothDiscoverableMode(int nbrOfSeconds) => Task.FromResult(true);
      protected override Task StopDiscoverNativeBluetoothDevices() => Task.CompletedTask;
      /// <summary>
      /// Scanning finds nothing; devices come only from CreateNativeBluetoothDevice.
      /// </summary>
      protected override Task DiscoverNativeBluetoothDevicesAsync(IList<Guid> filterForServices) => Task.CompletedTask;

      protected override Task<IBluetoothDevice> CreateNativeBluetoothDevice(string name, string bluetoothAddress, string identifier, CancellationToken cancellationToken)
      {
        NativeDevicesCreated++;
        return Task.FromResult<IBluetoothDevice>(new FakeDevice(this, name));
      }
    }

    private sealed class FakeDevice : AbstractBluetoothDevice<FakeManager>
    {
      public int NativeConnects, NativeDisconnects;
      public bool Disposed;
      public FakeDevice(FakeManager manager, string name) : base(manager, name) { }
      public override Task<IReadOnlyCollection<IService>> DiscoverServices(Guid uuid) => Task.FromResult<IReadOnlyCollection<IService>>(services);
      public override Task RequestMTU(int mtu) => Task.CompletedTask;

      protected override Task<ConnectionState> ConnectNative()
      {
        NativeConnects++;
        // The state is set before returning, as a native connect would set it, so the base class
        // sees Connected.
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
        Disposed = true;
        base.Dispose(disposing);
      }
    }

    [Fact]
    public async Task DeviceIsSharedByNameAndDisposedOnTheWorkerWhenItsLastUserDestroysIt()
    {
      using var manager = new FakeManager();
      var first = await manager.CreateBluetoothDevice("LOCK1", CancellationToken.None);
      // Same name twice: one native device with two users.
      var second = await manager.CreateBluetoothDevice("LOCK1", CancellationToken.None);

      Assert.Same(first, second);
      Assert.Equal(1, manager.NativeDevicesCreated);

      // The first destroy only drops one user, so the device stays listed and is not disposed.
      Assert.True(await manager.DestroyBluetoothDevice(first));
      Assert.False(((FakeDevice)first).Disposed);
      Assert.Single(manager.GetBluetoothDevices());

      // The second destroy removes the last user: the device is disposed and no longer listed.
      Assert.True(await manager.DestroyBluetoothDevice(first));
      Assert.True(((FakeDevice)first).Disposed);
      Assert.Empty(manager.GetBluetoothDevices());
    }

    [Fact]
    public async Task ConnectedDeviceCannotBeDestroyed()
    {
      using var manager = new FakeManager();
      var device = await manager.CreateBluetoothDevice("LOCK2", CancellationToken.None);
      await device.Connect();

      await Assert.ThrowsAsync<BluetoothException>(() => manager.DestroyBluetoothDevice(device));
    }

    [Fact]
    public async Task NativeLinkIsDroppedOnlyWhenTheLastUserDisconnects()
    {
      using var manager = new FakeManager();
      var device = (FakeDevice)await manager.CreateBluetoothDevice("LOCK3", CancellationToken.None);

      // Two connects share one native link: ConnectNative runs once while ActiveConnections counts
      // 2.
      Assert.Equal(ConnectionState.Connected, await device.Connect());
      Assert.Equal(ConnectionState.Connected, await device.Connect());
      Assert.Equal(1, device.NativeConnects);
      Assert.Equal(2, device.ActiveConnections);

      // One user remains, so the native link stays up.
      await device.Disconnect();
      Assert.Equal(0, device.NativeDisconnects);

      await device.Disconnect();
      Assert.Equal(1, device.NativeDisconnects);
      Assert.Equal(ConnectionState.Disconnected, device.ConnectionState);
    }
  }
}
