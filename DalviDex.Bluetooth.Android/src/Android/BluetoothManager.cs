/*
 * Android implementation of the Bluetooth manager. It reports platform support, gets the native
 * adapter in Init through a queued operation, asks the user for classic discoverable mode, and
 * runs BLE scanning, classic discovery or both depending on DiscoveryType. Scan results come in
 * through the scan callback and the classic receiver, which call OnBleDiscoveredDevice or
 * OnClassicDiscoveredDevice; both forward to the base OnDeviceDiscovered. Init must finish before
 * discovery, because BluetoothAdapter and bleScanner are only set there. Device wrappers are built
 * by another queued operation with a 10 s timeout.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Xamarin.Forms;
using DalviDex.Bluetooth.Interfaces;
using DalviDex.Bluetooth.Legacy.Android.Transports;
using DalviDex.Bluetooth.Legacy.Sessions.Transports;
using AndroidBluetoothAdapter = Android.Bluetooth.BluetoothAdapter;
using AndroidBluetoothDevice = Android.Bluetooth.BluetoothDevice;
using Android.Bluetooth;
using Android.Bluetooth.LE;
using Android.Content.PM;
using Android.OS;
using Environment = Android.OS.Environment;
using static Android.Bluetooth.BluetoothAdapter;
using Xamarin.Essentials.Interfaces;
using SharedCore.Helpers;
using SharedCore.Logging;

namespace DalviDex.Bluetooth.Android
{

    public class BluetoothManager : AbstractBluetoothManager
    {
        private const string DEBUG_TAG = nameof(BluetoothManager);
        /// <summary>
        /// One callback instance per manager is used for both StartScan and StopScan; Android stops
        /// a scan only when given the same callback object that started it.
        /// </summary>
        private readonly BleScanCallback bleScanCallback;
        private readonly ClassicDiscovererReceiver classicDiscoveryReceiver;

        /// <summary>
        /// Null until Init runs, and it can stay null if the adapter offers no LE scanner;
        /// discovery then throws InvalidOperationException.
        /// </summary>
        private global::Android.Bluetooth.LE.BluetoothLeScanner bleScanner;
        /// <summary>
        /// Static, so only one discoverable request is pending across all managers; a new request
        /// cancels the old one.
        /// </summary>
        public static TaskCompletionSource<bool> WaitForEnableBluetoothDiscoverableResponse { get; private set; }

        public BluetoothManager()
        {
            SharedCore.Logging.Logger.Debug(DEBUG_TAG, "Setting up adapter");

            bleScanCallback = new BleScanCallback(this);
            classicDiscoveryReceiver = new ClassicDiscovererReceiver(this);
        }

        /// <summary>
        /// Reports false on virtual devices or when no PackageManager is available; otherwise the
        /// system feature flag decides.
        /// </summary>
        public override bool IsBluetoothClassicSupported
        {
            get
            {
                if (SharedCore.Device.SharedEssentials.GetDeviceInfo.DeviceType == Xamarin.Essentials.DeviceType.Virtual)
                {
                    return false;
                }

                PackageManager packageManager = global::Android.App.Application.Context.PackageManager;
                if (packageManager == null)
                {
                    return false;
                }

                return packageManager.HasSystemFeature(PackageManager.FeatureBluetooth);
            }
        }

        public override bool IsBluetoothLESupported
        {
            get
            {
                if (SharedCore.Device.SharedEssentials.GetDeviceInfo.DeviceType == Xamarin.Essentials.DeviceType.Virtual)
                {
                    return false;
                }

                PackageManager packageManager = global::Android.App.Application.Context.PackageManager;
                if (packageManager == null)
                {
                    return false;
                }
                return packageManager.HasSystemFeature(PackageManager.FeatureBluetoothLe);
            }
        }

        public override bool IsBluetoothEnabled
        {
            get
            {
                if (SharedCore.Device.SharedEssentials.GetDeviceInfo.DeviceType == Xamarin.Essentials.DeviceType.Virtual)
                {
                    return false;
                }

                // Emulator always returns true
                if (Build.Device.GetValue().Contains("generic"))
                {
                    return true;
                }
                // Returns false before Init has set the adapter, instead of throwing on a null
                // adapter.
                return this.BluetoothAdapter != null && BluetoothAdapter.IsEnabled;
            }
        }

        /// <summary>
        /// Set once by Init from the handler's result; it stays null if Init was never called.
        /// </summary>
        internal AndroidBluetoothAdapter BluetoothAdapter { get; private set; }

        internal List<MajorDeviceClass> ClassicMajorClassOfDeviceFilter { get; } = new List<MajorDeviceClass>();

        /// <summary>
        /// Starts with an empty class list and Exclude behaviour.
        /// </summary>
        internal ClassicDiscovereyFilterBehaviour ClassicMajorClassOfDeviceFilterBehaviour { get; set; } = ClassicDiscovereyFilterBehaviour.Exclude;

        /// <summary>
        /// Must run before IBluetoothManager is resolved through DependencyService, since the
        /// registrations made here are what resolution uses.
        /// </summary>
        public static void Register()
        {
            DependencyService.Register<IBluetoothManager, BluetoothManager>();
            // The digital key module fetches its RFCOMM and peripheral transports from here.
            DependencyService.Register<ISessionTransportFactory, NativeTransportFactory>();
        }

        /// <summary>
        /// Runs the base initialisation first, then fetches the adapter on the operation queue with
        /// a 2 s timeout. A null adapter is raised as BluetoothException rather than stored.
        /// </summary>
        public override async Task Init()
        {
            await base.Init();

            CreateBluetoothAdapterBleCentralOperationHandler operationHandler = new CreateBluetoothAdapterBleCentralOperationHandler();

            var processStartedResult = await ProcessBluetoothOperation(operationHandler);
            if (!processStartedResult)
                throw new System.TimeoutException();

            var timedOut = await Task.Run(() =>
            {
                return !operationHandler.OperationCompleted.WaitOne(TimeSpan.FromSeconds(2));
            });
            SharedCore.Logging.Logger.Debug(DEBUG_TAG, $"Create BluetoothAdapter attempt finished. Timedout: {timedOut}");
            if (timedOut || operationHandler.Exception != null)
            {
                operationHandler.CancelWait.Set();
                throw operationHandler.Exception ?? new System.TimeoutException("Timeout while creating BluetoothAdapter");
            }
            if (operationHandler.Result == null)
                throw new BluetoothException("Unable to get Android BluetoothAdapter");

            this.BluetoothAdapter = operationHandler.Result;

            // Android returns no LE scanner while Bluetooth is off, so this can be null even after
            // a successful Init.
            this.bleScanner = this.BluetoothAdapter.BluetoothLeScanner;
        }

        public Task<bool> ProcessBluetoothOperation(IHandleBluetoothOperation bluetoothOperation)
        {
            return base.ProcessBluetoothOperation(bluetoothOperation);
        }

        /// <summary>
        /// Returns a task that completes when the user answers the system prompt; for example,
        /// nbrOfSeconds 120 is passed as the DISCOVERABLE_DURATION extra. Virtual devices and any
        /// exception while starting the activity give false immediately.
        /// </summary>
        public override Task<bool> EnableClassicBluetoothDiscoverableMode(int nbrOfSeconds)
        {
            if (SharedCore.Device.SharedEssentials.GetDeviceInfo.DeviceType == Xamarin.Essentials.DeviceType.Virtual)
            {
                return Task.FromResult(false);
            }

            try
            {
                if (WaitForEnableBluetoothDiscoverableResponse != null && !WaitForEnableBluetoothDiscoverableResponse.Task.IsCompleted)
                {
                    // Cancelling the earlier TaskCompletionSource makes anyone awaiting the older
                    // request get a TaskCanceledException instead of hanging.
                    WaitForEnableBluetoothDiscoverableResponse.SetCanceled();
                    WaitForEnableBluetoothDiscoverableResponse = null;
                }

                global::Android.Content.Intent discoverableIntent = new global::Android.Content.Intent("android.bluetooth.adapter.action.REQUEST_DISCOVERABLE");
                discoverableIntent.PutExtra("android.bluetooth.adapter.extra.DISCOVERABLE_DURATION", nbrOfSeconds);
                WaitForEnableBluetoothDiscoverableResponse = new TaskCompletionSource<bool>();
                // The request code lets the activity result be matched to this request; the stored
                // TaskCompletionSource is the only path back to the caller.
                Plugin.CurrentActivity.CrossCurrentActivity.Current.Activity.StartActivityForResult(discoverableIntent, (int)BluetoothIntentRequestCodes.EnableBluetoothDiscoverable);
                return WaitForEnableBluetoothDiscoverableResponse.Task;
            }
            catch (Exception e)
            {
                SharedCore.Logging.Logger.Error(DEBUG_TAG, $"Failed to enabled Bluetooth discoverable. Message: {e} ", e, "EnableClassicBluetoothDiscoverableMode", 163);
                return Task.FromResult(false);
            }
        }

        /// <summary>
        /// Scan results without a device or with an empty address are dropped, so every reported
        /// device has an address that can be used to identify it.
        /// </summary>
        internal void OnBleDiscoveredDevice(ScanResult scanResult)
        {
            if (scanResult.Device != null && !string.IsNullOrEmpty(scanResult.Device.Address))
            {
                SharedCore.Logging.Logger.Debug(DEBUG_TAG, "Discovered ble device named: " + scanResult.Device.Name + " With Address: " + scanResult.Device.Address + ". Adding to list...", nameof(OnBleDiscoveredDevice));
                base.OnDeviceDiscovered(new DiscoveredDeviceEventArgs(scanResult.Device.Address, scanResult.Device.Name, scanResult.Rssi));
            }
        }

        /// <summary>
        /// Unlike the BLE path, device is not null-checked; only an empty address is filtered out.
        /// </summary>
        internal void OnClassicDiscoveredDevice(AndroidBluetoothDevice device, int rssi)
        {
            if (!string.IsNullOrEmpty(device.Address))
            {
                SharedCore.Logging.Logger.Debug(DEBUG_TAG, "Discovered classic device named: " + device.Name + " With Address: " + device.Address + ". Adding to list...", nameof(OnClassicDiscoveredDevice));
                base.OnDeviceDiscovered(new DiscoveredDeviceEventArgs(device.Address, device.Name, rssi));
            }
        }

        /// <summary>
        /// Starts BLE scanning and/or classic discovery and returns immediately; results arrive
        /// asynchronously through the callbacks.
        /// </summary>
        protected override Task DiscoverNativeBluetoothDevicesAsync(IList<Guid> filterForServices)
        {
            SharedCore.Logging.Logger.Info(DEBUG_TAG, "Starting async Device Discovery");

            if (DiscoveryType == BluetoothDiscoveryType.Ble || DiscoveryType == BluetoothDiscoveryType.BleAndClassic)
            {
                if (bleScanner == null) throw new InvalidOperationException("BluetoothLeScanner not found");
                // An empty filter list makes Android report every advertising device, so passing
                // no service Guids means an unfiltered scan.
                List<ScanFilter> scanFilters = new List<ScanFilter>();
                foreach (Guid filter in filterForServices)
                {
                    ScanFilter.Builder builder = new ScanFilter.Builder();
                    // Guid.ToString gives the hyphenated form, for example
                    // 0000180d-0000-1000-8000-00805f9b34fb, which Java UUID.FromString parses
                    // directly.
                    builder.SetServiceUuid(new ParcelUuid(Java.Util.UUID.FromString(filter.ToString())));
                    ScanFilter newFilter = builder.Build();
                    if (newFilter != null)
                    {
                        scanFilters.Add(newFilter);
                    }
                }

                ScanSettings.Builder settingsBuilder = new ScanSettings.Builder();
                // Low-latency mode scans continuously, trading power for faster results.
                settingsBuilder.SetScanMode(global::Android.Bluetooth.LE.ScanMode.LowLatency);
                ScanSettings scanSettings = settingsBuilder.Build();

                this.bleScanner.StartScan(scanFilters, scanSettings, this.bleScanCallback);
            }

            if (DiscoveryType == BluetoothDiscoveryType.Classic || DiscoveryType == BluetoothDiscoveryType.BleAndClassic)
            {
                // The receiver is registered before StartDiscovery so that no discovery broadcasts
                // are missed.
                classicDiscoveryReceiver.Register();
                BluetoothAdapter.StartDiscovery();
            }

            return Task.CompletedTask;
        }

        /// <summary>
        /// Undoes the start steps for the same DiscoveryType branches, then sets DiscoveryFinished
        /// so that waiters in the base class are released.
        /// </summary>
        protected override Task StopDiscoverNativeBluetoothDevices()
        {
            SharedCore.Logging.Logger.Debug(DEBUG_TAG, "Stop scan");

            if (DiscoveryType == BluetoothDiscoveryType.Ble || DiscoveryType == BluetoothDiscoveryType.BleAndClassic)
            {
                if (bleScanner == null) throw new InvalidOperationException("BluetoothLeScanner not found");
                this.bleScanner.StopScan(this.bleScanCallback);
            }

            if (DiscoveryType == BluetoothDiscoveryType.Classic || DiscoveryType == BluetoothDiscoveryType.BleAndClassic)
            {
                // Discovery is cancelled before the receiver is unregistered, the reverse of the
                // start order.
                BluetoothAdapter.CancelDiscovery();
                classicDiscoveryReceiver.Unregister();
            }

            this.DiscoveryFinished.Set();

            return Task.CompletedTask;
        }

        /// <summary>
        /// Builds the device wrapper on the operation queue and waits up to 10 s. The handler's
        /// result is returned as is, without a null check.
        /// </summary>
        protected override async Task<IBluetoothDevice> CreateNativeBluetoothDevice(string name, String bluetoothAddress, String identifier, System.Threading.CancellationToken cancellationToken)
        {
            CreateDeviceBleCentralOperationHandler operationHandler = new CreateDeviceBleCentralOperationHandler(this, name, bluetoothAddress, cancellationToken);

            var processStartedResult = await ProcessBluetoothOperation(operationHandler);
            if (!processStartedResult)
                throw new System.TimeoutException();

            var timedOut = await Task.Run(() =>
            {
                return !operationHandler.OperationCompleted.WaitOne(TimeSpan.FromSeconds(10));
            });
            SharedCore.Logging.Logger.Debug(DEBUG_TAG, $"Creation attempt finished. Timedout: {timedOut}");
            if (timedOut || operationHandler.Exception != null)
            {
                operationHandler.CancelWait.Set();
                throw operationHandler.Exception ?? new System.TimeoutException("Creation attempt timedout");
            }
            return operationHandler.Result;
        }
    }
}
