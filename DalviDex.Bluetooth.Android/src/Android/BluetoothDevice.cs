/*
 * Wraps one native Android Bluetooth device as a BLE central peer. Connect, disconnect, service
 * discovery and MTU requests each build an operation handler, queue it through the inherited
 * ProcessBluetoothOperation, then wait on a thread-pool thread for the handler's
 * OperationCompleted signal with a fixed timeout. If the wait times out, setting CancelWait tells
 * the handler to stop waiting. The GATT callback picked per SDK level is shared with every handler
 * through BleCentralHandlerCallback. The BluetoothGatt returned by the connect handler is stored
 * here, and handlers such as the MTU one read it. Disconnect clears that GATT reference and the
 * inherited services list.
 */
using Android.Bluetooth;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using DalviDex.Bluetooth.Android.BleCentralGattCallback;
using DalviDex.Bluetooth.Interfaces;



namespace DalviDex.Bluetooth.Android
{
    class BluetoothDevice : AbstractBluetoothDevice<BluetoothManager>, IBluetoothDevice
    {
        /// <summary>
        /// Built from Name so that log lines from several devices can be told apart.
        /// </summary>
        private readonly string DEBUG_TAG;

        private readonly global::Android.Bluetooth.BluetoothDevice bluetoothDevice;
        /// <summary>
        /// Chosen once in the constructor and reused for every connection; handlers subscribe to
        /// its events while they run.
        /// </summary>
        private readonly AbstractBleCentralGattCallback bleCentralGattCallback;

        /// <summary>
        /// Set only by ConnectNative and reset to null by DisconnectNative, so it is null whenever
        /// no connection has been made.
        /// </summary>
        private global::Android.Bluetooth.BluetoothGatt bluetoothGatt;

        internal BluetoothDevice(BluetoothManager bluetoothManager, global::Android.Bluetooth.BluetoothDevice bluetoothDevice, string name, bool createdByDiscovery) : base(bluetoothManager, name)
        {
            DEBUG_TAG = $"{Name} - {nameof(BluetoothDevice)}";

            CreatedByDiscovery = createdByDiscovery;
            this.bluetoothDevice = bluetoothDevice;
            // Tiramisu is API level 33, so devices on 33 or later get the Sdk33 callback and older
            // ones get the Sdk32 variant.
            if (global::Android.OS.Build.VERSION.SdkInt >= global::Android.OS.BuildVersionCodes.Tiramisu)
            {
                bleCentralGattCallback = new BleCentralGattCallbackSdk33(this);
            }
            else
            {
                bleCentralGattCallback = new BleCentralGattCallbackSdk32(this);
            }

            // When the native address is null, BluetoothAddress keeps whatever value the base
            // class gave it.
            if (bluetoothDevice.Address != null)
            {
                this.BluetoothAddress = bluetoothDevice.Address;
            }
        }

        internal global::Android.Bluetooth.BluetoothGatt BluetoothGatt => bluetoothGatt;

        internal AbstractBleCentralGattCallback BleCentralHandlerCallback => bleCentralGattCallback;

        internal global::Android.Bluetooth.BluetoothDevice NativeBluetoothDevice => bluetoothDevice;


        /// <summary>
        /// Waits up to 5 s for the handler. Only services whose Uuid is not already known are
        /// added, and the method returns the whole Services collection, not just the new ones.
        /// </summary>
        public override async Task<IReadOnlyCollection<IService>> DiscoverServices(Guid uuid)
        {
            SharedCore.Logging.Logger.Info(DEBUG_TAG, "Discovering its services!");

            DiscoverServicesBleCentralOperationHandler operationHandler = new DiscoverServicesBleCentralOperationHandler(this);

            // False means the operation queue never started the handler; callers see this as a
            // TimeoutException.
            var processStartedResult = await this.ProcessBluetoothOperation(operationHandler);
            if (!processStartedResult)
                throw new System.TimeoutException();

            // WaitOne blocks, so it runs on the thread pool to keep the awaiting caller free. The
            // lambda returns true when the 5 s elapse before the handler signals.
            var timedOut = await Task.Run(() =>
            {
                return !operationHandler.OperationCompleted.WaitOne(TimeSpan.FromSeconds(5));
            });
            SharedCore.Logging.Logger.Debug(DEBUG_TAG, $"Discovery of services finished. Timedout: {timedOut}");
            if (timedOut || operationHandler.Exception != null)
            {
                // Releases the handler from its own wait so the queued operation can end. The
                // handler's exception is rethrown in preference to a generic timeout.
                operationHandler.CancelWait.Set();
                throw operationHandler.Exception ?? new System.TimeoutException("Discovery of services timedout");
            }
            if (operationHandler.Result == null)
                throw new BluetoothException("Failed to discover services, result is null");

            var foundServices = operationHandler.Result;
            // This query is lazy, and each candidate is checked against services at the moment the
            // loop reaches it. So if one result holds two services with the same Uuid, the first
            // is added and the second is filtered out.
            var newServices = foundServices.Where(newService => !this.services.Any(service => service.Uuid == newService.Uuid));

            if (!newServices.Any())
            {
                SharedCore.Logging.Logger.Debug(DEBUG_TAG, "No new services discovered");
            }
            else
            {
                SharedCore.Logging.Logger.Debug(DEBUG_TAG, "New services and characteristics discovered:");

                foreach (var service in newServices)
                {
                    SharedCore.Logging.Logger.Debug(DEBUG_TAG, $" --> Service: {service.Uuid}");

                    foreach (var characteristic in service.Characteristics)
                    {
                        SharedCore.Logging.Logger.Debug(DEBUG_TAG, $" * --> {characteristic.Uuid} (Description: {characteristic.Description}) ");
                    }

                    // Reset the Service Changed notification state
                    if (service.Uuid == new Guid("00001801-0000-1000-8000-00805F9B34FB"))
                    {
                        // These are the standard Generic Attribute service (0x1801) and its
                        // Service Changed characteristic (0x2A05).
                        if (service.Characteristics.Any(c => c.Uuid == new Guid("00002A05-0000-1000-8000-00805F9B34FB")))
                        {
                            // Disable any notification for the Service Changed characteristic.
                            var serviceChangedCharacteristic = service.Characteristics.First(c => c.Uuid == new Guid("00002A05-0000-1000-8000-00805F9B34FB"));
                            // Awaited before services.Add. If it throws, this service is not
                            // recorded, but services added earlier in the loop stay.
                            await serviceChangedCharacteristic.SetNotificationEnabled(false, true);
                        }
                    }

                    services.Add(service);
                }
            }

            // Returns every known service, including those found by earlier calls.
            return this.Services;
        }

        /// <summary>
        /// Only a timeout or a handler exception makes this throw. The handler's boolean result is
        /// not read here, and the new Mtu is applied through OnMtuChanged while the handler runs.
        /// </summary>
        public override async Task RequestMTU(int mtu)
        {
            SharedCore.Logging.Logger.Debug(DEBUG_TAG, "Requesting MTU");
            RequestMtuBleCentralOperationHandler operationHandler = new RequestMtuBleCentralOperationHandler(mtu, this);

            if (!await this.ProcessBluetoothOperation(operationHandler))
                throw new System.TimeoutException();

            var timedOut = await Task.Run(() =>
            {
                return !operationHandler.OperationCompleted.WaitOne(TimeSpan.FromSeconds(5));
            });
            SharedCore.Logging.Logger.Debug(DEBUG_TAG, $"Request finished. Timedout: {timedOut}");
            if (timedOut || operationHandler.Exception != null)
            {
                operationHandler.CancelWait.Set();
                throw operationHandler.Exception ?? new System.TimeoutException("Timeout while changing mtu");
            }
        }

        /// <summary>
        /// Forwards to the base implementation so handlers and other code can queue operations on
        /// this device.
        /// </summary>
        public Task<bool> ProcessBluetoothOperation(IHandleBluetoothOperation bluetoothOperation)
        {
            return base.ProcessBluetoothOperation(bluetoothOperation);
        }

        /// <summary>
        /// Called by the MTU handler once the stack reports success with a value, for example Mtu
        /// 23 -&gt; 185.
        /// </summary>
        internal void OnMtuChanged(int mtu)
        {
            SharedCore.Logging.Logger.Info(DEBUG_TAG, $"Mtu changed: {this.Mtu} -> {mtu}");
            this.Mtu = mtu;
        }

        /// <summary>
        /// Pass-through that lets other code in this assembly report state changes through the base
        /// class.
        /// </summary>
        internal void UpdateConnectionState(ConnectionState newState)
        {
            base.UpdateConnectionState(newState);
        }

        internal void OnServiceChanged()
        {
            base.OnServiceChanged();
        }

        /// <summary>
        /// Waits up to 7 s. A handler exception marks the device Disconnected and is rethrown. A
        /// plain timeout also marks it Disconnected but returns that state instead of throwing.
        /// </summary>
        protected override async Task<ConnectionState> ConnectNative()
        {
            SharedCore.Logging.Logger.Info(DEBUG_TAG, "Trying to establish connection...");
            ConnectDeviceBleCentralOperationHandler operationHandler = new ConnectDeviceBleCentralOperationHandler(bluetoothDevice, this);

            var processStartedResult = await this.ProcessBluetoothOperation(operationHandler);
            if (!processStartedResult)
                throw new System.TimeoutException();

            var timedOut = await Task.Run(() =>
            {
                return !operationHandler.OperationCompleted.WaitOne(TimeSpan.FromSeconds(7));
            });
            SharedCore.Logging.Logger.Info(DEBUG_TAG, $"Connection attempt finished. Timedout: {timedOut}");
            // The exception is checked before the timeout, so a reported GATT error wins even if
            // the wait also ran out.
            if (operationHandler.Exception != null)
            {
                operationHandler.CancelWait.Set();
                UpdateConnectionState(ConnectionState.Disconnected);
                throw operationHandler.Exception;
            }
            if (timedOut)
            {
                operationHandler.CancelWait.Set();
                UpdateConnectionState(ConnectionState.Disconnected);
                return ConnectionState.Disconnected;
            }

            // The handler sets a null result when the link failed, so a null here maps to
            // Disconnected below.
            bluetoothGatt = operationHandler.Result;


            UpdateConnectionState(bluetoothGatt == null ? ConnectionState.Disconnected : ConnectionState.Connected);
            if (ConnectionState == ConnectionState.Connected)
                SharedCore.Logging.Logger.Info(DEBUG_TAG, "Success, connection established!");
            else
                SharedCore.Logging.Logger.Info(DEBUG_TAG, "Connection attempt failed");

            return ConnectionState;
        }

        /// <summary>
        /// Fails only when the operation could not be queued. A timeout or handler error is just
        /// logged, and local state is always cleared afterwards so the device ends up Disconnected.
        /// </summary>
        protected override async Task DisconnectNative()
        {
            SharedCore.Logging.Logger.Info(DEBUG_TAG, "Disconnecting...");
            DisconnectDeviceBleCentralOperationHandler operationHandler = new DisconnectDeviceBleCentralOperationHandler(this);

            if (!await this.ProcessBluetoothOperation(operationHandler))
                throw new System.TimeoutException();

            var timedOut = await Task.Run(() =>
            {
                return !operationHandler.OperationCompleted.WaitOne(TimeSpan.FromSeconds(5));
            });
            SharedCore.Logging.Logger.Debug(DEBUG_TAG, $"Disconnection attempt finished. Timedout: {timedOut}");
            if (timedOut)
            {
                operationHandler.CancelWait.Set();

                SharedCore.Logging.Logger.Warn(DEBUG_TAG, "Exception when disconnecting", new TimeoutException("Disconnection attempt timedout"));
            }
            if (operationHandler.Exception != null)
                SharedCore.Logging.Logger.Warn(DEBUG_TAG, "Exception when disconnecting", operationHandler.Exception);

            this.bluetoothGatt = null;
            // Emptied so that the next connection discovers services from scratch instead of
            // treating stale ones as already known.
            this.services.Clear();
            UpdateConnectionState(ConnectionState.Disconnected);
            SharedCore.Logging.Logger.Info(DEBUG_TAG, "Disconnection completed");
        }

        /// <summary>
        /// Disposes the base first, then the native device and the GATT callback, and only on an
        /// explicit dispose.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            base.Dispose(disposing);

            if (disposing)
            {
                SharedCore.Logging.Logger.Debug(DEBUG_TAG, "Disposing Bluetooth device");

                this.bluetoothDevice.Dispose();
                this.bleCentralGattCallback.Dispose();
            }
        }
    }
}
