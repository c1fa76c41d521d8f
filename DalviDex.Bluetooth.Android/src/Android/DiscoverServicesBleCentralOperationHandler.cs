/*
 * Runs GATT service discovery on a connected device and returns one Service wrapper for each GATT
 * service it finds. The operation subscribes to the device callback's ServiceDiscoveryFinished
 * event and starts discovery. It then blocks until the event handler signals the AutoResetEvent or
 * CancelWait is set, and afterwards unsubscribes and reads the Gatt's service list. A failed
 * status from the callback is passed on through SetException, while the handler still releases the
 * wait. The list is always set as the result, and it is empty when there is no Gatt, discovery
 * fails to start, or no services are listed.
 */
using System.Collections.Generic;
using System.Threading;

using Android.Bluetooth;

using SharedCore.Logging;

namespace DalviDex.Bluetooth.Android
{
    /// <summary>
    ///     This handles the discovery of services using the Bluetooth LE Central manager.
    /// </summary>
    internal class DiscoverServicesBleCentralOperationHandler : AbstractDeviceBleCentralOperationHandler<IList<Service>>
    {
        #region Members

        /// <summary>
        ///     The debug tag.
        /// </summary>
        private readonly string DEBUG_TAG;

        /// <summary>
        ///     This is a wait which will be signalled when the service discovery has finished.
        /// </summary>
        private readonly AutoResetEvent serviceDiscoveryFinished = new AutoResetEvent(false);

        #endregion

        #region Constructors

        /// <summary>
        ///     Constructor for <see cref="DiscoverServicesBleCentralOperationHandler" />.
        /// </summary>
        /// <param name="bluetoothDevice">The <see cref="BluetoothDevice" /> to work with.</param>
        internal DiscoverServicesBleCentralOperationHandler(BluetoothDevice bluetoothDevice)
            : base(bluetoothDevice)
        {
            DEBUG_TAG = BluetoothDevice.Name + " - DiscoverServicesBleCentralOperationHandler";
        }

        #endregion

        #region Methods

        /// <inheritdoc />
        public override void HandleBluetoothOperation()
        {
            base.HandleBluetoothOperation();

            Logger.Info(DEBUG_TAG, "Discovering services...", "HandleBluetoothOperation");
            List<Service> services = new List<Service>();
            if (BluetoothDevice.BluetoothGatt is not null)
            {
                // Subscribing before DiscoverServices is called means a callback that arrives
                // quickly is not missed.
                BluetoothDevice.BleCentralHandlerCallback.ServiceDiscoveryFinished += BleCentralHandlerCallback_ServiceDiscoveryFinished;

                // Reset clears any leftover signal, so the wait below only returns on this
                // discovery's callback.
                serviceDiscoveryFinished.Reset();
                // A false return means the discovery request was not started, so no callback is
                // awaited and the empty list is returned.
                bool status = BluetoothDevice.BluetoothGatt.DiscoverServices();

                if (status)
                {
                    WaitHandle[] waitHandles = { serviceDiscoveryFinished, CancelWait };
                    // If CancelWait wins, the Gatt's current service list is still read below.
                    WaitHandle.WaitAny(waitHandles);

                    if (BluetoothDevice.BluetoothGatt.Services is not null)
                    {
                        Logger.Info(DEBUG_TAG, $"Found {BluetoothDevice.BluetoothGatt.Services.Count} services", "HandleBluetoothOperation");
                        foreach (BluetoothGattService service in BluetoothDevice.BluetoothGatt.Services)
                        {
                            services.Add(new Service(BluetoothDevice, service));
                        }
                    }
                    else
                    {
                        Logger.Warn(DEBUG_TAG, "No discovered services!");
                    }
                }
                else
                {
                    Logger.Warn(DEBUG_TAG, "Discover services failed!");
                }

                // Unsubscribing stops a later discovery callback on the same device from
                // signalling this finished operation.
                BluetoothDevice.BleCentralHandlerCallback.ServiceDiscoveryFinished -= BleCentralHandlerCallback_ServiceDiscoveryFinished;
            }
            else
            {
                Logger.Warn(DEBUG_TAG, "No Gatt availale, unable to perform service discovery");
            }

            SetResult(services);
        }

        /// <summary>
        ///     Called when the service discovery has finished.
        /// </summary>
        /// <param name="sender">The sender of the event.</param>
        /// <param name="e">The <see cref="GattCentralEventArgs" />.</param>
        private void BleCentralHandlerCallback_ServiceDiscoveryFinished(object sender, GattCentralEventArgs e)
        {
            // A failed status is reported as a BleException, and the wait is still set afterwards
            // so HandleBluetoothOperation does not hang.
            if (e.Status != GattStatus.Success)
            {
                SetException(new BleException(e.Status.FromNative()));
            }

            serviceDiscoveryFinished.Set();
        }
        #endregion
    }
}
