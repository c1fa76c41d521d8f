using System.Threading;
using System.Threading.Tasks;

namespace DalviDex.Bluetooth.Interfaces
{
  /// <summary>
  /// One queued operation run by a worker thread, as AbstractBluetoothOperationHandler implements it.
  /// </summary>
  public interface IHandleBluetoothOperation
  {
    void HandleBluetoothOperation();

    void SetException(BluetoothException exception);

    Task<bool> WaitForStart(CancellationToken cancellationToken);
  }
}
