/*
 * Base for per-device operation handlers: it gives the device's GATT callback to the base class
 * and exposes the device to subclasses.
 */
namespace DalviDex.Bluetooth.Android
{
	abstract class AbstractDeviceBleCentralOperationHandler<T> : AbstractGattCallbackBleCentralOperationHandler<T>
	{
		protected AbstractDeviceBleCentralOperationHandler(BluetoothDevice device) : base(device.BleCentralHandlerCallback)
		{
			BluetoothDevice = device;
		}

		internal BluetoothDevice BluetoothDevice { get; }
	}
}
