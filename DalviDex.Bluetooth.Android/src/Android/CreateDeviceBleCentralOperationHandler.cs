using System;
using System.Collections.Generic;
using System.Threading;
using Android.Bluetooth;
using Android.Bluetooth.LE;
using Android.OS;
using Java.Util;

using SharedCore.Helpers;
using SharedCore.Logging;

using DalviDex.Bluetooth.Interfaces;

namespace DalviDex.Bluetooth.Android
{
    /// <summary>
    ///     This handles the creation of a device using the Bluetooth LE Central manager.
    /// </summary>
    internal class CreateDeviceBleCentralOperationHandler : AbstractBluetoothOperationHandler<BluetoothDevice>
    {
        #region Members

        /// <summary>
        ///     The debug tag.
        /// </summary>
        private readonly string DEBUG_TAG;

        /// <summary>
        ///     The <see cref="BluetoothManager" />.
        /// </summary>
        private readonly BluetoothManager manager;

        /// <summary>
        ///     The visible name.
        /// </summary>
        private readonly string name;

        /// <summary>
        ///     The cancellation token used to create this task.
        /// </summary>
        private readonly CancellationToken cancellationToken;

        /// <summary>
        ///     This is a wait which will be signalled when device discovery is finished.
        /// </summary>
        private readonly AutoResetEvent DeviceDiscoveryFinished = new AutoResetEvent(false);

        /// <summary>
        ///     The <see cref="BleConnectionScanCallback" />.
        /// </summary>
        private readonly BleConnectionScanCallback bleScanCallback;

        /// <summary>
        ///     The found device which is set if we found a device during the scan.
        /// </summary>
        private global::Android.Bluetooth.BluetoothDevice foundDevice;

        #endregion

        #region Properties

        /// <summary>
        ///     The address of the <see cref="BluetoothDevice" />.
        /// </summary>
        internal string DeviceAddress { get; private set; }

        #endregion

        #region Constructors

        /// <summary>
        ///     Constructor for <see cref="CreateDeviceBleCentralOperationHandler" />.
        /// </summary>
        /// <param name="bluetoothManager">The <see cref="BluetoothManager" />.</param>
        /// <param name="name">The visible name.</param>
        /// <param name="address">The address of the bluetooth device.</param>
        /// <param name="cancellationToken">The cancellation token to support task cancellation.</param>
        internal CreateDeviceBleCentralOperationHandler(
            BluetoothManager bluetoothManager,
            string name,
            string address,
            CancellationToken cancellationToken)
        {
            // The tag carries the visible name so log lines from several devices can be told
            // apart.
            DEBUG_TAG = name + " - CreateDeviceBleCentralOperationHandler";

            manager = bluetoothManager;
            this.name = name;
            this.cancellationToken = cancellationToken;
            // The address is normalised once here; the scan callback receives this same normalised
            // form, so matching and later lookup use one spelling.
            DeviceAddress = BluetoothHelpers.CreateConnectableBluetoothAddress(address);
            // The callback holds a reference back to this handler and reports a match through
            // OnDeviceFound.
            bleScanCallback = new BleConnectionScanCallback(name, DeviceAddress, this);
        }

        #endregion

        #region Methods

        /// <inheritdoc />
        public override void HandleBluetoothOperation()
        {
            base.HandleBluetoothOperation();

            StartDiscovery();

            // The scan runs until the device is found, the caller cancels, or the manager stops
            // waiting (CancelWait).
            WaitHandle[] waitHandles = { DeviceDiscoveryFinished, CancelWait, cancellationToken.WaitHandle };
            int waitResult = WaitHandle.WaitAny(waitHandles);

            StopDiscovery();

            if (waitResult != 0 || foundDevice == null)
            {
                Logger.Warn(DEBUG_TAG, "Device not found");
                SetResult(null);
                return;
            }

            // The device found by name or address gives the address the device is created with.
            DeviceAddress = foundDevice.Address;
            SetResult(CreateBluetoothDevice());
        }

        /// <summary>
        ///     Starts the device discovery service.
        /// </summary>
        private void StartDiscovery()
        {
            // The scanner is fetched fresh on each call because the adapter can hand back null,
            // for example while Bluetooth is off.
            BluetoothLeScanner leScanner = manager.BluetoothAdapter.BluetoothLeScanner;
            if (leScanner == null)
            {
                throw new InvalidOperationException("BluetoothLeScanner not found");
            }

            // The following UUID should match that which the device is advertising
            List<Guid> Services = new List<Guid>
            {
                Guid.Parse("1fc73f30-3c4c-4867-ab73-8c4f8363e873"),
                Guid.Parse("0877ABA4-806F-4067-98D5-07419D2CF010"),
            };

            // Each service UUID gets its own filter; Android treats a list of filters as
            // alternatives, so a device advertising either service passes.
            IList<ScanFilter> filters = new List<ScanFilter>();
            foreach (Guid serviceUuid in Services)
            {
                ScanFilter.Builder builder = new ScanFilter.Builder();
                // The Guid is converted via its string form because ParcelUuid needs a Java UUID,
                // not a .NET Guid.
                builder.SetServiceUuid(new ParcelUuid(UUID.FromString(serviceUuid.ToString())));
                ScanFilter filter = builder.Build();
                // Only built filters are added; an empty list would make the scan report every
                // nearby device.
                if (filter != null)
                {
                    filters.Add(filter);
                }
            }

            ScanSettings.Builder settingsBuilder = new ScanSettings.Builder();
            // Low latency scans most aggressively, trading battery for a quicker find of the
            // device.
            settingsBuilder.SetScanMode(global::Android.Bluetooth.LE.ScanMode.LowLatency);
            ScanSettings settings = settingsBuilder.Build();

            Logger.Info(DEBUG_TAG, "Starting discovery for device...", "StartDiscovery");
#pragma warning disable CA2259 // Code threw an exception, check stacktrace
            // The same callback instance must be passed to StopScan, since Android identifies the
            // scan by that callback object.
            leScanner.StartScan(filters, settings, bleScanCallback);
#pragma warning restore CA2259 // Code threw an exception, check stacktrace
        }

        /// <summary>
        ///     Stops the device discovery service.
        /// </summary>
        private void StopDiscovery()
        {
            // StopDiscovery throws like StartDiscovery when no scanner is available, so a stop
            // after Bluetooth is switched off raises rather than returning quietly.
            BluetoothLeScanner leScanner = manager.BluetoothAdapter.BluetoothLeScanner;
            if (leScanner == null)
            {
                throw new InvalidOperationException("BluetoothLeScanner not found");
            }

            Logger.Info(DEBUG_TAG, "Stopping discovery for device", "StopDiscovery");

            leScanner.StopScan(
                bleScanCallback
            );
        }

        /// <summary>
        ///     This is called when the device is found.
        /// </summary>
        /// <param name="device"></param>
        internal void OnDeviceFound(global::Android.Bluetooth.BluetoothDevice device)
        {
            // The device is stored before the event is set so a thread woken by the signal always
            // sees it.
            foundDevice = device;

            // Device found, signal
            DeviceDiscoveryFinished.Set();
        }

        /// <summary>
        ///     This creates a new <see cref="BluetoothDevice" />
        /// </summary>
        /// <returns>The new <see cref="BluetoothDevice" /> or null.</returns>
        private BluetoothDevice CreateBluetoothDevice()
        {
            // DeviceAddress is normalised again, so the value must stay stable under a second
            // pass.
            string bluetoothAddress = BluetoothHelpers.CreateConnectableBluetoothAddress(DeviceAddress);
            // GetRemoteDevice throws on a malformed address, so the format is checked first.
            if (BluetoothAdapter.CheckBluetoothAddress(bluetoothAddress))
            {
                global::Android.Bluetooth.BluetoothDevice device = manager.BluetoothAdapter
                                                .GetRemoteDevice(bluetoothAddress);

                if (device is null)
                {
                    return null;
                }

                // The final false is passed through unchanged to the BluetoothDevice constructor.
                return new BluetoothDevice(manager, device, name, false);
            }

            // An invalid address yields null rather than an exception; callers must handle null.
            Logger.Warn(DEBUG_TAG, "Invalid bluetooth address: " + bluetoothAddress);

            return null;
        }

        #endregion
    }
}
