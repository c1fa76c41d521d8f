/*
 * Exercises the Android Bluetooth manager against simulated locks that RegisterTyraLock builds and
 * registers on the static BluetoothAdapter. A registered lock advertises the TyraService UUID.
 * Once connected, it offers one primary service with one characteristic that takes writes without
 * response and sends indications. Each test that registers a lock removes it by address in a
 * finally block, so a failed assertion does not leave it registered. The tests cover lookup by
 * serial number, connect, discovery, disconnect and destroy, a lookup that finds nothing, stopping
 * classic discovery, and the order in which indications reach a listener.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using Android.Bluetooth;
using DalviDex.Bluetooth;
using DalviDex.Bluetooth.Interfaces;
using Java.Util;
using Xunit;
using AndroidBluetoothManager = DalviDex.Bluetooth.Android.BluetoothManager;

namespace RalteVia.Tests.Bluetooth
{
  /// <summary>
  /// 010's Android manager on the Mono.Android stand-in: a lock is created only when a scan sees it.
  /// </summary>
  public class AndroidBluetoothTests
  {
    private const string TyraService = "0877aba4-806f-4067-98d5-07419d2cf010";
    private const string TyraCharacteristic = "e4b264d7-4e56-424f-8b5c-d4089ea216ef";

    /// <summary>A Tyra lock in range: it advertises the Tyra service, whose characteristic indicates.</summary>
    private static SimulatedBluetoothDevice RegisterTyraLock(string address, string serialNumber)
    {
      // Asking the manager for this serial number finds this device, which then reports this
      // address as its BluetoothAddress.
      var lockDevice = new SimulatedBluetoothDevice(address, serialNumber);
      lockDevice.AdvertisedServiceUuids.Add(UUID.FromString(TyraService));
      var service = new BluetoothGattService(UUID.FromString(TyraService), GattServiceType.Primary);
      // These two properties come back from discovery as
      // CharacteristicProperties.WriteWithoutResponse | Indicate, which the first test asserts.
      var characteristic = new BluetoothGattCharacteristic(UUID.FromString(TyraCharacteristic), GattProperty.WriteNoResponse | GattProperty.Indicate, GattPermission.Write);
      // BLE switches indications on by writing the client characteristic configuration descriptor,
      // which is why the characteristic carries one.
      characteristic.AddDescriptor(new BluetoothGattDescriptor(UUID.FromString(BluetoothUuids.BLE_CLIENT_CONFIG_CHARACTERISTIC), GattDescriptorPermission.Read | GattDescriptorPermission.Write));
      service.AddCharacteristic(characteristic);
      lockDevice.GattServices.Add(service);
      BluetoothAdapter.RegisterDevice(lockDevice);
      return lockDevice;
    }

    [Fact]
    public async Task LockInRangeIsFoundBySerialConnectedAndDiscoveredAndALockOutOfRangeIsNotCreated()
    {
      var lockDevice = RegisterTyraLock("C0:FF:EE:00:10:01", "TY0100001");

      using var manager = new AndroidBluetoothManager();
      try
      {
        await manager.Init();

        // Asked for by serial number only: the scan finds it by its advertised name and gives its address.
        IBluetoothDevice device = await manager.CreateBluetoothDevice("TY0100001", CancellationToken.None);
        Assert.Equal("C0:FF:EE:00:10:01", device.BluetoothAddress);

        Assert.Equal(ConnectionState.Connected, await device.Connect());
        // ConnectedClientCount is kept by the simulated lock itself, so it shows the connection
        // reached the device and not only the manager's state.
        Assert.Equal(1, lockDevice.ConnectedClientCount);
        // Discovery may return other services too; the predicate form of Assert.Single requires
        // exactly one with the TyraService UUID.
        var tyra = Assert.Single(await device.DiscoverServices(Guid.NewGuid()), s => s.Uuid == new Guid(TyraService));
        var found = Assert.Single(tyra.Characteristics);
        Assert.Equal(new Guid(TyraCharacteristic), found.Uuid);
        Assert.Equal(CharacteristicProperties.WriteWithoutResponse | CharacteristicProperties.Indicate, found.Properties);

        await device.Disconnect();
        Assert.Equal(0, lockDevice.ConnectedClientCount);
        Assert.True(await manager.DestroyBluetoothDevice(device));

        // Neither its name nor its address is seen (only the other lock advertises): no device,
        // and the scan ends when the caller gives up.
        using var giveUp = new CancellationTokenSource(TimeSpan.FromSeconds(1));
        // Neither the serial number nor the extra address argument matches a registered device, so
        // the scan runs until the one-second token is cancelled; the test expects that to surface
        // as BluetoothException, not OperationCanceledException.
        await Assert.ThrowsAsync<BluetoothException>(() => manager.CreateBluetoothDevice("TY0199999", giveUp.Token, "C0:FF:EE:00:19:99"));
      }
      finally
      {
        BluetoothAdapter.UnregisterDevice(lockDevice.Address);
      }
    }

    [Fact]
    public async Task StoppingAClassicDiscoveryStopsTheAdaptersDiscovery()
    {
      using var manager = new AndroidBluetoothManager();
      await manager.Init();
      await manager.DiscoverBluetoothDevicesAsync(BluetoothDiscoveryType.Classic);
      // IsDiscovering on the default adapter shows the classic discovery reached the adapter,
      // which the stop call must then end.
      Assert.True(BluetoothAdapter.DefaultAdapter.IsDiscovering);

      await manager.StopDiscoverBluetoothDevices();
      Assert.False(BluetoothAdapter.DefaultAdapter.IsDiscovering);
    }

    [Fact]
    public async Task PacketsOfAResponseReachTheListenerInTheOrderTheLockSentThem()
    {
      var lockDevice = RegisterTyraLock("C0:FF:EE:00:10:02", "TY0100002");

      using var manager = new AndroidBluetoothManager();
      try
      {
        await manager.Init();
        IBluetoothDevice device = await manager.CreateBluetoothDevice("TY0100002", CancellationToken.None);
        Assert.Equal(ConnectionState.Connected, await device.Connect());
        var tyra = Assert.Single(await device.DiscoverServices(Guid.NewGuid()), s => s.Uuid == new Guid(TyraService));
        var found = Assert.Single(tyra.Characteristics);
        // The arguments leave notifications off and turn indications on, matching the Indicate
        // property the lock offers.
        await found.SetNotificationEnabled(false, true);

        // The listener is slow on the first packet, as a protocol parsing a header may be.
        var received = new List<byte>();
        // Completes once both packets are recorded; WaitAsync's five-second limit turns a lost
        // packet into a TimeoutException instead of a hung test.
        var both = new TaskCompletionSource();
        // Sleeping 300 ms on packet 1 lets packet 2 arrive while the first is still being handled;
        // if handlers ran concurrently, 2 would be added first and the list would read {2, 1}. The
        // lock keeps the list consistent if handlers run on different threads.
        found.CharacteristicDataRead += (sender, e) =>
        {
          if (e.Data[0] == 1)
            Thread.Sleep(300);
          lock (received)
          {
            received.Add(e.Data[0]);
            if (received.Count == 2)
              both.TrySetResult();
          }
        };
        // Each call sends one single-byte indication whose value tells the handler which packet it
        // is.
        lockDevice.Notify(UUID.FromString(TyraService), UUID.FromString(TyraCharacteristic), new byte[] { 1 });
        lockDevice.Notify(UUID.FromString(TyraService), UUID.FromString(TyraCharacteristic), new byte[] { 2 });

        await both.Task.WaitAsync(TimeSpan.FromSeconds(5));
        Assert.Equal(new byte[] { 1, 2 }, received);

        await device.Disconnect();
        Assert.True(await manager.DestroyBluetoothDevice(device));
      }
      finally
      {
        BluetoothAdapter.UnregisterDevice(lockDevice.Address);
      }
    }
  }
}
