/*
 * Describes the platform Bluetooth manager: capability and enabled flags, creating, listing and
 * destroying device objects, and discovery of nearby devices by type, with each found device
 * reported through BluetoothDeviceFound.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;

namespace DalviDex.Bluetooth.Interfaces
{
  /// <summary>
  /// The platform Bluetooth manager, as AbstractBluetoothManager implements it.
  /// </summary>
  public interface IBluetoothManager : IDisposable
  {
    bool IsBluetoothClassicSupported { get; }

    bool IsBluetoothLESupported { get; }

    bool IsBluetoothEnabled { get; }

    bool IsDiscoveryOngoing { get; }

    BluetoothDiscoveryType DiscoveryType { get; }

    event EventHandler<DiscoveredDeviceEventArgs> BluetoothDeviceFound;

    Task Init();

    Task<bool> EnableClassicBluetoothDiscoverableMode(int nbrOfSeconds);

    IReadOnlyList<IBluetoothDevice> GetBluetoothDevices();

    /// <summary>
    /// Address and identifier default to empty strings, so a device can be requested by name alone;
    /// the token lets the caller cancel the creation.
    /// </summary>
    Task<IBluetoothDevice> CreateBluetoothDevice(string name, CancellationToken cancellationToken, string bluetoothAddress = "", string identifier = "");

    Task<bool> DestroyBluetoothDevice(IBluetoothDevice deviceToDestroy);

    /// <summary>
    /// These overloads bound discovery by a maximum time, one of them also filtering on service
    /// UUIDs; the Async overloads take no time limit.
    /// </summary>
    Task DiscoverBluetoothDevice(BluetoothDiscoveryType discoveryType, TimeSpan maxDiscoveryTime, IList<Guid> filterForServices);

    Task DiscoverBluetoothDevice(BluetoothDiscoveryType discoveryType, TimeSpan maxDiscoveryTime);

    Task StopDiscoverBluetoothDevices();

    Task DiscoverBluetoothDevicesAsync(BluetoothDiscoveryType discoveryType);

    Task DiscoverBluetoothDevicesAsync(BluetoothDiscoveryType discoveryType, IList<Guid> filterForServices);
  }
}
