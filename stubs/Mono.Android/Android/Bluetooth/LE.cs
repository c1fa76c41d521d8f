// Stand-in for Android (Mono.Android): Android.Bluetooth.LE scanner and advertiser.
using System;
using System.Collections.Generic;
using System.Linq;
using Android.OS;

namespace Android.Bluetooth.LE
{
    public enum ScanMode
    {
        Opportunistic = -1,
        LowPower = 0,
        Balanced = 1,
        LowLatency = 2
    }

    [Flags]
    public enum ScanCallbackType
    {
        AllMatches = 1,
        FirstMatch = 2,
        MatchLost = 4
    }

    public enum ScanFailure
    {
        AlreadyStarted = 1,
        ApplicationRegistrationFailed = 2,
        InternalError = 3,
        FeatureUnsupported = 4
    }

    public enum ScanSettingsPhy
    {
        Le1m = 1,
        Le2m = 2,
        LeCoded = 3,
        AllSupported = 255
    }

    public enum AdvertiseMode
    {
        LowPower = 0,
        Balanced = 1,
        LowLatency = 2
    }

    public enum AdvertiseFailure
    {
        DataTooLarge = 1,
        TooManyAdvertisers = 2,
        AlreadyStarted = 3,
        InternalError = 4,
        FeatureUnsupported = 5
    }

    public abstract class ScanCallback : Java.Lang.Object
    {
        public virtual void OnScanResult([Android.Runtime.GeneratedEnum] ScanCallbackType callbackType, ScanResult result)
        {
        }

        public virtual void OnBatchScanResults(IList<ScanResult> results)
        {
        }

        public virtual void OnScanFailed([Android.Runtime.GeneratedEnum] ScanFailure errorCode)
        {
        }
    }

    public sealed class ScanRecord : Java.Lang.Object
    {
        private readonly Dictionary<int, byte[]> manufacturerData;

        internal ScanRecord(string deviceName, IList<ParcelUuid> serviceUuids, Dictionary<int, byte[]> manufacturerData)
        {
            this.DeviceName = deviceName;
            this.ServiceUuids = serviceUuids;
            this.manufacturerData = manufacturerData;
        }

        public string DeviceName { get; }

        public IList<ParcelUuid> ServiceUuids { get; }

        public byte[] GetManufacturerSpecificData(int manufacturerId)
        {
            return this.manufacturerData.TryGetValue(manufacturerId, out byte[] data) ? data : null;
        }
    }

    public sealed class ScanResult : Java.Lang.Object, IParcelable
    {
        internal ScanResult(BluetoothDevice device, int rssi, ScanRecord scanRecord)
        {
            this.Device = device;
            this.Rssi = rssi;
            this.ScanRecord = scanRecord;
        }

        public BluetoothDevice Device { get; }

        public int Rssi { get; }

        public ScanRecord ScanRecord { get; }
    }

    public sealed class ScanFilter : Java.Lang.Object, IParcelable
    {
        private ScanFilter()
        {
        }

        public ParcelUuid ServiceUuid { get; private set; }

        internal bool Matches(SimulatedBluetoothDevice device)
        {
            // Only the service UUID is checked here, with no mask, unlike Android, whose filters
            // can also match name, address, manufacturer data and service data.
            if (this.ServiceUuid != null && !device.AdvertisedServiceUuids.Any(u => Equals(u, this.ServiceUuid.Uuid)))
                return false;
            return true;
        }

        public sealed class Builder : Java.Lang.Object
        {
            private readonly ScanFilter filter = new ScanFilter();

            public Builder SetServiceUuid(ParcelUuid serviceUuid)
            {
                this.filter.ServiceUuid = serviceUuid;
                return this;
            }

            public ScanFilter Build()
            {
                return new ScanFilter { ServiceUuid = this.filter.ServiceUuid };
            }
        }
    }

    public sealed class ScanSettings : Java.Lang.Object, IParcelable
    {
        private ScanSettings(ScanMode scanMode)
        {
            this.ScanMode = scanMode;
        }

        public ScanMode ScanMode { get; }

        public sealed class Builder : Java.Lang.Object
        {
            private ScanMode scanMode = ScanMode.LowPower;

            public Builder SetScanMode(ScanMode scanMode)
            {
                this.scanMode = scanMode;
                return this;
            }

            public ScanSettings Build()
            {
                return new ScanSettings(this.scanMode);
            }
        }
    }

    /// <summary>
    /// Scans for advertising registered devices. A scan reports each matching device once when it
    /// starts, and a device registered while it runs when it is registered; filters are
    /// alternatives, and no filter matches every device.
    /// </summary>
    public sealed class BluetoothLeScanner : Java.Lang.Object
    {
        private readonly object gate = new object();
        private readonly Dictionary<ScanCallback, IList<ScanFilter>> scans = new Dictionary<ScanCallback, IList<ScanFilter>>();
        private readonly Handler binder = new Handler(Looper.BinderLooper);

        internal BluetoothLeScanner()
        {
        }

        /// <summary>
        /// The settings argument is ignored in this stub, unlike Android, which applies its scan
        /// mode, callback type and report delay; here every match is posted at once, one result per
        /// device.
        /// </summary>
        public void StartScan(IList<ScanFilter> filters, ScanSettings settings, ScanCallback callback)
        {
            List<ScanFilter> kept = filters?.Where(f => f != null).ToList() ?? new List<ScanFilter>();
            lock (this.gate)
            {
                if (this.scans.ContainsKey(callback))
                {
                    this.binder.Post(() => callback.OnScanFailed(ScanFailure.AlreadyStarted));
                    return;
                }
                this.scans[callback] = kept;
            }
            foreach (SimulatedBluetoothDevice device in BluetoothAdapter.RegisteredDevices)
                this.Report(callback, kept, device);
        }

        public void StopScan(ScanCallback callback)
        {
            lock (this.gate)
                this.scans.Remove(callback);
        }

        internal void OnDeviceRegistered(SimulatedBluetoothDevice device)
        {
            List<KeyValuePair<ScanCallback, IList<ScanFilter>>> active;
            lock (this.gate)
                active = this.scans.ToList();
            foreach (KeyValuePair<ScanCallback, IList<ScanFilter>> scan in active)
                this.Report(scan.Key, scan.Value, device);
        }

        private void Report(ScanCallback callback, IList<ScanFilter> filters, SimulatedBluetoothDevice device)
        {
            if (!device.Advertises || (filters.Count > 0 && !filters.Any(f => f.Matches(device))))
                return;
            this.binder.Post(() =>
            {
                lock (this.gate)
                {
                    if (!this.scans.ContainsKey(callback))
                        return;
                }
                ScanRecord record = new ScanRecord(device.Name, device.AdvertisedServiceUuids.Select(u => new ParcelUuid(u)).ToList(), new Dictionary<int, byte[]>(device.ManufacturerData));
                // Results always come with AllMatches, and OnBatchScanResults is never called;
                // Android reports the callback type the settings ask for and can batch results.
                callback.OnScanResult(ScanCallbackType.AllMatches, new ScanResult(new BluetoothDevice(device.Address), device.Rssi, record));
            });
        }
    }

    public sealed class AdvertiseSettings : Java.Lang.Object, IParcelable
    {
        private AdvertiseSettings()
        {
        }

        public AdvertiseMode Mode { get; private set; }

        public int Timeout { get; private set; }

        public sealed class Builder : Java.Lang.Object
        {
            private AdvertiseMode mode = AdvertiseMode.LowPower;
            private int timeout;

            public Builder SetAdvertiseMode(AdvertiseMode advertiseMode)
            {
                this.mode = advertiseMode;
                return this;
            }

            /// <summary>
            /// No range check here, unlike Android, which throws IllegalArgumentException when
            /// timeoutMillis is negative or above 180000.
            /// </summary>
            public Builder SetTimeout(int timeoutMillis)
            {
                this.timeout = timeoutMillis;
                return this;
            }

            public AdvertiseSettings Build()
            {
                return new AdvertiseSettings { Mode = this.mode, Timeout = this.timeout };
            }
        }
    }

    public sealed class AdvertiseData : Java.Lang.Object, IParcelable
    {
        private AdvertiseData()
        {
        }

        public IList<ParcelUuid> ServiceUuids { get; private set; }

        public IDictionary<int, byte[]> ManufacturerSpecificData { get; private set; }

        public bool IncludeDeviceName { get; private set; }

        public bool IncludeTxPowerLevel { get; private set; }

        public sealed class Builder : Java.Lang.Object
        {
            private readonly List<ParcelUuid> serviceUuids = new List<ParcelUuid>();
            private readonly Dictionary<int, byte[]> manufacturerData = new Dictionary<int, byte[]>();
            private bool includeDeviceName;
            private bool includeTxPowerLevel;

            public Builder SetIncludeDeviceName(bool includeDeviceName)
            {
                this.includeDeviceName = includeDeviceName;
                return this;
            }

            public Builder SetIncludeTxPowerLevel(bool includeTxPowerLevel)
            {
                this.includeTxPowerLevel = includeTxPowerLevel;
                return this;
            }

            public Builder AddServiceUuid(ParcelUuid serviceUuid)
            {
                this.serviceUuids.Add(serviceUuid);
                return this;
            }

            public Builder AddManufacturerData(int manufacturerId, byte[] manufacturerSpecificData)
            {
                this.manufacturerData[manufacturerId] = (byte[])manufacturerSpecificData.Clone();
                return this;
            }

            public AdvertiseData Build()
            {
                return new AdvertiseData
                {
                    ServiceUuids = this.serviceUuids.ToList(),
                    ManufacturerSpecificData = new Dictionary<int, byte[]>(this.manufacturerData),
                    IncludeDeviceName = this.includeDeviceName,
                    IncludeTxPowerLevel = this.includeTxPowerLevel
                };
            }
        }
    }

    public abstract class AdvertiseCallback : Java.Lang.Object
    {
        public virtual void OnStartFailure([Android.Runtime.GeneratedEnum] AdvertiseFailure errorCode)
        {
        }

        public virtual void OnStartSuccess(AdvertiseSettings settingsInEffect)
        {
        }
    }

    /// <summary>Advertises the local device; the advertisements running now can be read through <see cref="ActiveAdvertisements"/>.</summary>
    public sealed class BluetoothLeAdvertiser : Java.Lang.Object
    {
        private readonly object gate = new object();
        private readonly Dictionary<AdvertiseCallback, AdvertiseData> active = new Dictionary<AdvertiseCallback, AdvertiseData>();
        private readonly Handler binder = new Handler(Looper.BinderLooper);

        internal BluetoothLeAdvertiser()
        {
        }

        /// <summary>Stand-in: what is being advertised now.</summary>
        public IReadOnlyList<AdvertiseData> ActiveAdvertisements
        {
            get
            {
                lock (this.gate)
                    return this.active.Values.ToList();
            }
        }

        /// <summary>
        /// The size of the data is never checked and the timeout is not applied, so DataTooLarge is
        /// never reported and advertising runs until it is stopped; Android enforces both.
        /// </summary>
        public void StartAdvertising(AdvertiseSettings settings, AdvertiseData advertiseData, AdvertiseCallback callback)
        {
            bool started;
            lock (this.gate)
            {
                started = !this.active.ContainsKey(callback);
                if (started)
                    this.active[callback] = advertiseData;
            }
            if (started)
                this.binder.Post(() => callback.OnStartSuccess(settings));
            else
                this.binder.Post(() => callback.OnStartFailure(AdvertiseFailure.AlreadyStarted));
        }

        public void StopAdvertising(AdvertiseCallback callback)
        {
            lock (this.gate)
                this.active.Remove(callback);
        }
    }
}
