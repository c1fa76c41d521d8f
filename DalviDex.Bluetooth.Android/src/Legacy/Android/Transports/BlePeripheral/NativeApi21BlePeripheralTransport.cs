/*
 * Makes the device a BLE peripheral, using API 21 LE advertising to advertise the transport's
 * service UUID and optional manufacturer data. The settings and a single callback instance are
 * built once in the constructor and reused for every start and stop. The callback only logs
 * outcomes.
 */
using System;
using Android.App;
using Android.Bluetooth;
using Android.Bluetooth.LE;
using Android.Content;
using Android.OS;
using Android.Runtime;
using SharedCore.Logging;

namespace DalviDex.Bluetooth.Legacy.Android.Transports.BlePeripheral
{
    [global::Android.Annotation.TargetApi(Value = 21)]
    public class NativeApi21BlePeripheralTransport : AbstractNativeBlePeripheralTransport
    {
        private const String DEBUG_TAG = "NativeApi21BlePeripheralTransport";

        private readonly AdvertiseSettings Settings;

        private readonly RenritoAdvertiseCallback AdvertiseCallback;

        private class RenritoAdvertiseCallback : AdvertiseCallback
        {
            public override void OnStartFailure(AdvertiseFailure errorCode)
            {
                Logger.Warn(DEBUG_TAG, $"Start failed. Reason {errorCode}");
                base.OnStartFailure(errorCode);
            }

            public override void OnStartSuccess(AdvertiseSettings settingsInEffect)
            {
                Logger.Debug(DEBUG_TAG, "Start success");
                base.OnStartSuccess(settingsInEffect);
            }
        }

        internal NativeApi21BlePeripheralTransport() : base()
        {
            Logger.Debug(DEBUG_TAG, "Setting up adapter");
            var settingsBuilder = new AdvertiseSettings.Builder();
            settingsBuilder.SetAdvertiseMode(AdvertiseMode.LowLatency);
            // LowLatency advertises at the shortest interval, and a timeout of 0 keeps advertising
            // running until it is stopped.
            settingsBuilder.SetTimeout(0);
            Settings = settingsBuilder.Build();
            AdvertiseCallback = new RenritoAdvertiseCallback();
        }

        protected override void StartAdvertising(BluetoothAdapter adapter)
        {
            Logger.Debug(DEBUG_TAG, "Start adv");

            var dataBuilder = new AdvertiseData.Builder();
            // Leaving out the device name and TX power keeps the legacy 31-byte advertising
            // payload for the service UUID and manufacturer data.
            dataBuilder.SetIncludeDeviceName(false);
            dataBuilder.SetIncludeTxPowerLevel(false);
            dataBuilder.AddServiceUuid(new ParcelUuid(ServiceUUID));

            if (Settings == null)
            {
                Logger.Warn(DEBUG_TAG, "Settings are null, defaulting...");
            }

            // An empty manufacturer array adds no manufacturer field at all.
            if (ManufacturerData.Length > 0) {
                Logger.Debug(DEBUG_TAG, $"Adding Manufacturing data using Company ID: {ManufacturerId}");
                dataBuilder.AddManufacturerData(ManufacturerId, ManufacturerData);
            }

            var data = dataBuilder.Build();
            var advertiser = adapter.BluetoothLeAdvertiser;
            // Android returns no advertiser when Bluetooth is off or LE advertising is not
            // supported, in which case this only logs and returns.
            if (advertiser == null)
            {
                Logger.Warn(DEBUG_TAG, "Unable to start advertising due to no advertiser.");

                return;
            }

            advertiser.StartAdvertising(Settings, data, AdvertiseCallback);
        }

        protected override void StopAdvertising(BluetoothAdapter adapter)
        {
            Logger.Debug(DEBUG_TAG, "Stop scan");

            BluetoothLeAdvertiser advertiser = adapter.BluetoothLeAdvertiser;
            if (advertiser == null)
            {
                Logger.Warn(DEBUG_TAG, "Unable to start advertising due to no advertiser.");

                return;
            }

            // Android identifies which advertisement to stop by its callback object, so the same
            // instance passed at start must be given here.
            advertiser.StopAdvertising(callback: AdvertiseCallback);
        }
    }
}
