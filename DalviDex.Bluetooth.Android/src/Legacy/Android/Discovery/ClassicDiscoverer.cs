/*
 * Runs classic Bluetooth discovery for a time window, restarting adapter discovery each time the
 * adapter reports a scan finished. Each new address that passes a major class-of-device filter
 * raises a discovered-device event. StartDiscovery clears the found list and makes a fresh
 * cancellation source. WaitForDiscovery then registers the nested receiver and loops on the
 * Discovering event. The receiver forwards found devices to DidFindDevice and finish broadcasts to
 * DidFinishDiscovery, while CancelDiscovery and CleanupDiscoverer end the loop and release the
 * scan and the receiver.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Android.App;
using Android.Bluetooth;
using Android.Content;
using SharedCore.Helpers;
using SharedCore.Logging;
using DalviDex.Bluetooth.Legacy.Android;
using DalviDex.Bluetooth.Legacy.Android.Discovery;
using DalviDex.Bluetooth.Legacy.Discovery;

namespace DalviDex.Bluetooth.Legacy.Android.Discovery
{
    internal class ClassicDiscoverer : AbstractDiscoverer
    {
        const string DEBUG_TAG = nameof(ClassicDiscoverer);

        public List<MajorDeviceClass> FilterMajorCoDs { get; }

        public DiscovererFilterBehaviour FilterBehaviour { get; set; }

        /// <summary>
        /// Ensures the adapter's StartDiscovery and CancelDiscovery are only issued on a state
        /// change. DidFinishDiscovery also clears it, so the next loop pass can restart the scan.
        /// </summary>
        bool IsScanning = false;

        /// <summary>
        /// Devices seen in the current session, matched by address; cleared on every start and on
        /// cleanup.
        /// </summary>
        private readonly List<BluetoothDevice> foundBluetoothDevices = new ();

        private CancellationTokenSource DiscoveryCancellationSource = new CancellationTokenSource();
        /// <summary>
        /// Auto-reset event signalled when a scan finishes or discovery is cancelled, which wakes
        /// the waiting loop in WaitForDiscovery.
        /// </summary>
        private readonly AutoResetEvent Discovering = new AutoResetEvent(false);

        private readonly BluetoothAdapter BluetoothAdapter;
        private ClassicDiscovererReceiver Receiver;

        internal ClassicDiscoverer() : base()
        {
            FilterMajorCoDs = new ();

            if (BluetoothAdapter.DefaultAdapter == null) {
                throw new InvalidOperationException("BluetoothAdapter not found");
            }

            BluetoothAdapter = BluetoothAdapter.DefaultAdapter;
        }

        /// <summary>
        /// Registers only once; later calls reuse the existing receiver until RemoveCallback sets
        /// it back to null.
        /// </summary>
        void SetupCallback()
        {
            if (Receiver == null)
            {
                Receiver = new ClassicDiscovererReceiver(this);

                var filter = new IntentFilter(BluetoothDevice.ActionFound);
                global::Android.App.Application.Context.RegisterReceiver(Receiver, filter);

                // add fetch UUID
                filter = new IntentFilter(BluetoothDevice.ActionUuid);
                global::Android.App.Application.Context.RegisterReceiver(Receiver, filter);
                
                filter = new IntentFilter(BluetoothAdapter.ActionDiscoveryFinished);
                global::Android.App.Application.Context.RegisterReceiver(Receiver, filter);
            }
        }

        void RemoveCallback()
        {
            global::Android.App.Application.Context.UnregisterReceiver(Receiver);
            Receiver = null;
        }

        void StartScanning()
        {
            Logger.Debug(DEBUG_TAG, "Start scan requested!");
            if (!IsScanning) {
                IsScanning = true;
                Logger.Debug(DEBUG_TAG, "Kicking scan for peripherals!");
                BluetoothAdapter.StartDiscovery();
            }
        }

        void StopScanning()
        {
            Logger.Debug(DEBUG_TAG, "Stop scan requested!");

            if (IsScanning) {
                IsScanning = false;
                BluetoothAdapter.CancelDiscovery();
            }
        }

        /// <summary>
        /// Loops until the guard's time runs out or cancellation is requested. Each pass starts
        /// scanning if idle, then waits for a finish or cancel signal for the time that is left.
        /// </summary>
        async Task<bool> WaitForDiscovery(TimeSpan timespan, CancellationToken cancellationToken)
        {
            Logger.Debug(DEBUG_TAG, "Waiting for discovery");

            discoveryTimeoutGuard = new TimeoutGuard(timespan);

            SetupCallback();

            bool Timedout = false;

            // blocking operation, so if it is still running then that's great
            while (!discoveryTimeoutGuard.HasTimedout() && !cancellationToken.IsCancellationRequested)
            {
                // start the scanning
                StartScanning();
                Timedout = await Task.Run(() =>
                {
                    // Reset clears any earlier signal, so this wait ends only on a new finish, a
                    // cancel, or the remaining time running out.
                    Discovering.Reset();
                    // For example, with a 30 s window and a scan that finishes after 12 s, the
                    // wait returns false, and the next pass restarts discovery with about 18 s
                    // left.
                    return !Discovering.WaitOne(discoveryTimeoutGuard.RemainingUntilTimeout());
                });
            }

            // Timedout starts false, so the result is true when the loop body never runs or when
            // the last wait was signalled (such as by a cancel), and false when the last wait ran
            // out of time.
            return !Timedout;
        }

        public override Task<bool> StartDiscovery(TimeSpan timeout)
        {
            Logger.Debug(DEBUG_TAG, "Discovering objects");

            foundBluetoothDevices.Clear();

            // A fresh source is needed for each run because a cancelled source stays cancelled.
            DiscoveryCancellationSource = new CancellationTokenSource();
            return WaitForDiscovery(timeout, DiscoveryCancellationSource.Token);
        }

        public override async Task<bool> CleanupDiscoverer()
        {
            Logger.Debug(DEBUG_TAG, "Cleaning up discoverer");

            await base.CleanupDiscoverer();

            // stop the scanning
            StopScanning();

            // remove the callbacks
            RemoveCallback();

            foundBluetoothDevices.Clear();

            return true;
        }

        public override void CancelDiscovery()
        {
            Logger.Debug(DEBUG_TAG, "Cancelling discoverer!");

            // Cancels first and then signals the event, so the blocked wait wakes right away and
            // the loop condition sees the cancellation.
            DiscoveryCancellationSource.Cancel();
            Discovering.Set();
        }

        private void DidFinishDiscovery()
        {
            Logger.Debug(DEBUG_TAG, "Did Finish discovery!");

            // Signals only while this discoverer has a scan running; a finish broadcast after
            // StopScanning has cleared IsScanning is ignored.
            if (IsScanning) {
                IsScanning = false;
                Discovering.Set();
            }
        }

        private void DidFindDevice(BluetoothDevice device, short rssi)
        {
            if (foundBluetoothDevices.Any(existingDevice => existingDevice.Address == device.Address)) {
                Logger.Debug(DEBUG_TAG, $"Classic device found again, skipping it this time, Name: {device.Name}, Address: {device.Address}, CoD {device.BluetoothClass}, RSSI {rssi}");
                return;
            } else {
                Logger.Debug(DEBUG_TAG, $"Classic device found, Name: {device.Name}, Address: {device.Address}, CoD {device.BluetoothClass}, RSSI {rssi}");

                // The device is recorded before filtering, so a rejected device is also skipped
                // when it is seen again in this session.
                foundBluetoothDevices.Add(device);

                // An empty filter list overwrites FilterBehaviour with AcceptAll, and the property
                // keeps that value afterwards.
                if (!FilterMajorCoDs.Any()) {
                    Logger.Debug(DEBUG_TAG, "No CoD to filter on, overiding and accepting everything...");
                    FilterBehaviour = DiscovererFilterBehaviour.AcceptAll;
                }

                Logger.Debug(DEBUG_TAG, $"Applying behaviour {FilterBehaviour} on CoD Major for found device: {device.BluetoothClass.MajorDeviceClass}");

                var matches = 0;
                foreach (var filterMajor in FilterMajorCoDs) {
                    // A match is counted when the device class equals the filter value.
                    if (device.BluetoothClass.MajorDeviceClass == filterMajor) {
                        matches++;
                    }
                }

                switch (FilterBehaviour) {
                    case DiscovererFilterBehaviour.MatchOneOrMore:
                        if (matches == 0) {
                            Logger.Debug(DEBUG_TAG, $"Ignored device {device.Address}; no matches");
                            return;
                        }
                        break;
                    case DiscovererFilterBehaviour.MatchAll:
                        if (matches != FilterMajorCoDs.Count) {
                            Logger.Debug(DEBUG_TAG, $"Ignored device {device.Address}; too few matches");
                            return;
                        }
                        break;
                    case DiscovererFilterBehaviour.MatchNone:
                        if (matches > 0) {
                            Logger.Debug(DEBUG_TAG, $"Ignored device {device.Address}; at least one match");
                            return;
                        }
                        break;
                    // With filter [Phone, Computer] a phone gives 1 of 2 matches and is accepted
                    // here, while MatchAll would reject it.
                    case DiscovererFilterBehaviour.MatchAllButNone:
                        if (matches == FilterMajorCoDs.Count) {
                            Logger.Debug(DEBUG_TAG, $"Ignored device {device.Address}; matching all filter CoDs");
                            return;
                        }
                        break;
                }

                Logger.Debug(DEBUG_TAG, $"Accepted found device {device.Address}");

                // Null names or addresses are reported as empty strings.
                OnDiscoveredDevice(new DiscovererDiscoveredDeviceEventArgs
                {
                    DeviceAddress = device.Address ?? string.Empty,
                    Name = device.Name ?? string.Empty,
                    RSSI = rssi,
                });
            }
        }

        private class ClassicDiscovererReceiver : BroadcastReceiver
        {
            private readonly ClassicDiscoverer discoverer;

            public ClassicDiscovererReceiver(ClassicDiscoverer discoverer) : base()
            {
                this.discoverer = discoverer;
            }

            /// <summary>
            /// Only found-device and discovery-finished broadcasts are acted on; a broadcast whose
            /// intent has no device extra is dropped.
            /// </summary>
            public override void OnReceive(Context context, Intent intent)
            {
                if (intent != null)
                {
                    var action = intent.Action;

                    if (action == BluetoothDevice.ActionFound)
                    {
                        var foundDevice = intent.GetParcelableExtra(BluetoothDevice.ExtraDevice) as BluetoothDevice;
                        var rssi = intent.GetShortExtra(BluetoothDevice.ExtraRssi, 0);

                        // check if we have found a device
                        if (foundDevice != null)
                        {
                            discoverer.DidFindDevice(foundDevice, rssi);
                            return;
                        }
                    } else if (action == BluetoothAdapter.ActionDiscoveryFinished)
                    {
                        discoverer.DidFinishDiscovery();
                    }
                }
            }
        }
    }
}
