/*
 * Holds the older discovery and transport types: discovery filter behaviours, event data for a
 * found device, a base class for discoverers and a factory interface for RFCOMM client and server
 * transports and a BLE peripheral transport.
 */
using System;
using System.Threading.Tasks;
using DalviDex.Bluetooth.Transport;

namespace DalviDex.Bluetooth.Legacy.Discovery
{
  public enum DiscovererFilterBehaviour
  {
    AcceptAll,
    MatchOneOrMore,
    MatchAll,
    MatchNone,
    MatchAllButNone
  }

  public class DiscovererDiscoveredDeviceEventArgs : EventArgs
  {
    public string DeviceAddress { get; set; } = string.Empty;

    public string Name { get; set; } = string.Empty;

    public int RSSI { get; set; }
  }

  /// <summary>
  /// Base for a discovery of nearby devices; each accepted device is reported through DiscoveredDevice.
  /// </summary>
  public abstract class AbstractDiscoverer
  {
    /// <summary>
    /// The base class neither sets nor reads this guard; subclasses create and check it for their
    /// own discovery.
    /// </summary>
    protected TimeoutGuard discoveryTimeoutGuard;

    public event EventHandler<DiscovererDiscoveredDeviceEventArgs> DiscoveredDevice;

    public abstract Task<bool> StartDiscovery(TimeSpan timeout);

    public abstract void CancelDiscovery();

    /// <summary>
    /// Cleanup reports success without doing anything unless a subclass overrides it.
    /// </summary>
    public virtual Task<bool> CleanupDiscoverer() => Task.FromResult(true);

    /// <summary>
    /// Subclasses call this for each device they accept; with no handler attached, the found device
    /// is not reported anywhere.
    /// </summary>
    protected void OnDiscoveredDevice(DiscovererDiscoveredDeviceEventArgs e) => DiscoveredDevice?.Invoke(this, e);
  }
}

namespace DalviDex.Bluetooth.Legacy.Sessions.Transports
{
  /// <summary>
  /// Hands out the platform's transports.
  /// </summary>
  public interface ISessionTransportFactory
  {
    /// <summary>
    /// By default no remote address is given and autoFindServer is true; both RFCOMM transports
    /// default waitForDisconnect to true.
    /// </summary>
    AbstractTransport GetRfcommClientTransport(string serviceUuid, string remoteMacAddress = null, bool autoFindServer = true, bool waitForDisconnect = true);

    AbstractTransport GetRfcommServerTransport(string serviceUuid, bool waitForDisconnect = true);

    /// <summary>
    /// Manufacturer data defaults to null and its id to 0.
    /// </summary>
    AbstractTransport GetBlePeripheralTransport(string serviceUuid, string protocolCharateristicUuid, byte[] manufacturerData = null, int manufacturerId = 0);
  }
}
