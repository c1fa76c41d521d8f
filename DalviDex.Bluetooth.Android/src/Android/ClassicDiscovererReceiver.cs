/*
 * Broadcast receiver for classic Bluetooth discovery that filters found devices by major class of
 * device and forwards accepted ones to the manager. Register subscribes it on the application
 * context to found-device, UUID and discovery-finished broadcasts, and Unregister removes it. For
 * each found device it counts how many filter classes equal the device's major class. It then
 * applies the manager's filter behaviour before calling OnClassicDiscoveredDevice.
 */
using System;
using System.Linq;
using Android.Bluetooth;
using Android.Content;
using SharedCore.Logging;
using AndroidBluetoothDevice = Android.Bluetooth.BluetoothDevice;

namespace DalviDex.Bluetooth.Android
{
    internal class ClassicDiscovererReceiver : BroadcastReceiver
    {
        const string DEBUG_TAG = "ClassicDiscovererReceiver";

        private readonly BluetoothManager bluetoothManager;
        
        public ClassicDiscovererReceiver(BluetoothManager bluetoothManager) : base()
        {
            this.bluetoothManager = bluetoothManager;
        }

        internal bool IsRegistered { get; private set; }

        /// <summary>
        /// A second call while registered returns true without registering again. If any
        /// registration throws, IsRegistered stays false and false is returned.
        /// </summary>
        public bool Register()
        {
            if (!IsRegistered) {
                try {
                    var filter = new IntentFilter(AndroidBluetoothDevice.ActionFound);
                    // The same receiver instance is registered under three filters, so the single
                    // UnregisterReceiver call in Unregister removes all of them.
                    global::Android.App.Application.Context.RegisterReceiver(this, filter);

                    // add fetch UUID
                    filter = new IntentFilter(AndroidBluetoothDevice.ActionUuid);
                    global::Android.App.Application.Context.RegisterReceiver(this, filter);

                    filter = new IntentFilter(BluetoothAdapter.ActionDiscoveryFinished);
                    global::Android.App.Application.Context.RegisterReceiver(this, filter);

                    IsRegistered = true;
                } catch (Exception e) {
                    Logger.Error(DEBUG_TAG, "Failed to register Classic Discovery Receiver", e);
                }
            }

            return IsRegistered;
        }

        /// <summary>
        /// Returns true once the receiver is unregistered. IsRegistered is not checked first, and
        /// if the context call throws, the flag keeps its value and only a warning is logged.
        /// </summary>
        internal bool Unregister()
        {
            try {
                global::Android.App.Application.Context.UnregisterReceiver(this);

                IsRegistered = false;
            } catch (Exception e) {
                Logger.Warn(DEBUG_TAG, "Failed to unregister Classic Discovery Receiver", e);
            }

            return !IsRegistered;
        }

        public override void OnReceive(Context context, Intent intent)
        {
            if (intent != null)
            {
                var action = intent.Action;

                if (action == AndroidBluetoothDevice.ActionFound)
                {
                    var foundDevice = intent.GetParcelableExtra(AndroidBluetoothDevice.ExtraDevice) as AndroidBluetoothDevice;
                    // RSSI defaults to 0 when the broadcast carries no RSSI extra.
                    var rssi = intent.GetShortExtra(AndroidBluetoothDevice.ExtraRssi, 0);

                    // check if we have found a device
                    if (foundDevice != null)
                    {
                        // An empty filter list overwrites the manager's behaviour with AcceptAll,
                        // and that setting stays on the manager for later devices.
                        if (!bluetoothManager.ClassicMajorClassOfDeviceFilter.Any()) {
                            Logger.Debug(DEBUG_TAG, "No CoD to filter on, overiding and accepting everything...");
                            bluetoothManager.ClassicMajorClassOfDeviceFilterBehaviour = ClassicDiscovereyFilterBehaviour.AcceptAll;
                        }

                        Logger.Debug(DEBUG_TAG, $"Applying behaviour {bluetoothManager.ClassicMajorClassOfDeviceFilterBehaviour} on CoD Major for found device: {foundDevice.BluetoothClass.MajorDeviceClass}");

                        // Counts the filter entries equal to the device's major class, so the
                        // count can exceed 1 only when the filter holds duplicates.
                        var matches = 0;
                        foreach (var filterMajor in bluetoothManager.ClassicMajorClassOfDeviceFilter) {
                            if (foundDevice.BluetoothClass.MajorDeviceClass == filterMajor) {
                                matches++;
                            }
                        }

                        // AcceptAll, and any behaviour not listed here, falls through to
                        // acceptance.
                        switch (bluetoothManager.ClassicMajorClassOfDeviceFilterBehaviour) {
                            case ClassicDiscovereyFilterBehaviour.MatchOneOrMore:
                                if (matches == 0) {
                                    Logger.Debug(DEBUG_TAG, $"Ignored device {foundDevice.Address}; no matches");
                                    return;
                                }
                                break;
                            case ClassicDiscovereyFilterBehaviour.MatchAll:
                                if (matches != bluetoothManager.ClassicMajorClassOfDeviceFilter.Count) {
                                    Logger.Debug(DEBUG_TAG, $"Ignored device {foundDevice.Address}; too few matches");
                                    return;
                                }
                                break;
                            case ClassicDiscovereyFilterBehaviour.MatchNone:
                                if (matches > 0) {
                                    Logger.Debug(DEBUG_TAG, $"Ignored device {foundDevice.Address}; at least one match");
                                    return;
                                }
                                break;
                            // Rejects only when every filter entry matched. With filter [Phone,
                            // Computer] a phone gives 1 match out of 2 and is accepted, while with
                            // filter [Phone, Phone] it gives 2 out of 2 and is ignored.
                            case ClassicDiscovereyFilterBehaviour.MatchAllButNone:
                                if (matches == bluetoothManager.ClassicMajorClassOfDeviceFilter.Count) {
                                    Logger.Debug(DEBUG_TAG, $"Ignored device {foundDevice.Address}; matching all filter CoDs");
                                    return;
                                }
                                break;
                        }

                        Logger.Debug(DEBUG_TAG, $"Accepted found device {foundDevice.Address}");

                        bluetoothManager.OnClassicDiscoveredDevice(foundDevice, rssi);
                        return;
                    }
                } else if (action == BluetoothAdapter.ActionDiscoveryFinished)
                {
                    Logger.Debug(DEBUG_TAG, "Classic discovery reported finnished");
                }
            }
        }
    }
}
