/*
 * Runs a device's disposal as a queued operation whose bool result becomes true once the device's
 * Dispose returns.
 */
using DalviDex.Bluetooth.Interfaces;

namespace DalviDex.Bluetooth
{
  /// <summary>
  /// Disposes a device on the manager's worker thread.
  /// </summary>
  public class DisposeDeviceOperationHandler : AbstractBluetoothOperationHandler<bool>
  {
    private readonly IBluetoothDevice device;

    public DisposeDeviceOperationHandler(IBluetoothDevice device)
    {
      this.device = device;
    }

    public override void HandleBluetoothOperation()
    {
      base.HandleBluetoothOperation();
      // The result is set only after Dispose returns, so an exception from Dispose leaves it
      // unset.
      device.Dispose();
      SetResult(true);
    }
  }
}
