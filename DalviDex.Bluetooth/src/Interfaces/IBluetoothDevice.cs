/*
 * Describes a remote device as the manager creates it: its identity, discovered services, MTU and
 * connection state, with calls to connect, disconnect, discover services by UUID and request an
 * MTU, and events for changes to services or connection state.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace DalviDex.Bluetooth.Interfaces
{
  /// <summary>
  /// One remote device, as AbstractBluetoothDevice implements it.
  /// </summary>
  public interface IBluetoothDevice : IDisposable
  {
    IReadOnlyCollection<IService> Services { get; }

    int Mtu { get; }

    event EventHandler ServicesChanged;

    event EventHandler<ConnectionStateChangedEventArgs> ConnectionStateChanged;

    ConnectionState ConnectionState { get; }

    string Name { get; }

    string Id { get; }

    string BluetoothAddress { get; }

    string Identifier { get; }

    int ActiveConnections { get; }

    bool CreatedByDiscovery { get; }

    Task<ConnectionState> Connect();

    Task Disconnect();

    Task<IReadOnlyCollection<IService>> DiscoverServices(Guid uuid);

    Task RequestMTU(int mtu);
  }
}
