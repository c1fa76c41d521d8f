/*
 * Obtains the Bluetooth adapter from Android's Bluetooth system service and sets it as the
 * operation result.
 */
using Logging = SharedCore.Logging;
namespace DalviDex.Bluetooth.Android
{
    using global::Android.App;
    using global::Android.Bluetooth;

    internal class CreateBluetoothAdapterBleCentralOperationHandler : AbstractBluetoothOperationHandler<BluetoothAdapter>
    {
        private const string DEBUG_TAG = nameof(CreateBluetoothAdapterBleCentralOperationHandler);

        public override void HandleBluetoothOperation()
        {
            base.HandleBluetoothOperation();

            Logging.Logger.Info(DEBUG_TAG, "Creating BluetoothAdapter");

            // The global:: prefix selects Android's BluetoothManager rather than this namespace's
            // own class; if the service is missing or of another type, the result is null.
            if (Application.Context.GetSystemService(Application.BluetoothService) is not global::Android.Bluetooth.BluetoothManager manager)
            {
                this.SetResult(null);
                return;
            }

            this.SetResult(manager.Adapter);
        }
    }
}
