/*
 * Runs the device as a Bluetooth LE peripheral: it opens a GATT server with one primary service
 * holding a protocol characteristic, starts advertising through the subclass, and waits until a
 * central connects and turns on notifications or indications. Outgoing data is split into 20-byte
 * chunks and pushed as characteristic changes, and each chunk waits for the stack's sent callback.
 * Incoming writes go to ReceivedTransportData. The nested callback class posts each stack callback
 * onto the main looper, and the handlers it reaches signal AutoResetEvents that the setup, write
 * and cleanup paths block on from thread-pool tasks. Cleanup stops advertising, waits for or
 * forces disconnection, then tears down the server so the next setup starts fresh.
 */
using Android.Bluetooth;
using Android.OS;
using Java.Util;
using SharedCore.Helpers;
using SharedCore.Logging;
using System;
using System.Linq;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using DalviDex.Bluetooth.Transport;
using DalviDex.Bluetooth.Interfaces;
using static Android.Bluetooth.BluetoothGatt;

namespace DalviDex.Bluetooth.Legacy.Android.Transports.BlePeripheral
{
    public abstract class AbstractNativeBlePeripheralTransport : AbstractTransport
    {
        private const string DEBUG_TAG = nameof(AbstractNativeBlePeripheralTransport);

        #region Hacky Uuids

        /// <summary>
        /// Descriptor UUIDs built once from shared constants; DescriptorWriteRequest compares
        /// incoming descriptor UUIDs against the client configuration one to decide whether to
        /// validate the write.
        /// </summary>
        private static readonly UUID CLIENT_CHARACTERISTIC_CONFIG_UUID = UUID.FromString(BluetoothUuids.BLE_CLIENT_CONFIG_CHARACTERISTIC);
        private static readonly UUID CHARACTERISTIC_USER_DESCRIPTION_UUID = UUID.FromString(BluetoothUuids.BLE_USER_DESCRIPTION_CHARACTERISTIC);

        #endregion

        #region Properties

        /// <summary>
        /// Taken from the application context in the constructor; a null value makes SetupTransport
        /// fail at once.
        /// </summary>
        private readonly BluetoothManager BluetoothManager;
        /// <summary>
        /// May be null on hardware without Bluetooth, in which case the advertising wrappers only
        /// log and return.
        /// </summary>
        private readonly BluetoothAdapter BluetoothAdapter;

        /// <summary>
        /// Non-null only between SetupGattServerService and CleanupGattServerService;
        /// WriteTransportData and every response path check it first.
        /// </summary>
        private BluetoothGattServer GattServer;
        private BluetoothGattService GattService;
        /// <summary>
        /// Created only when ProtocolCharacteristicUUID is set; WriteTransportData refuses to send
        /// while it is null.
        /// </summary>
        private BluetoothGattCharacteristic ProtocolCharateristic;
        /// <summary>
        /// Set only on a successful connection and cleared on disconnection or cleanup; it is the
        /// target of every notification and forced cancel.
        /// </summary>
        private BluetoothDevice CurrentDevice;

        /// <summary>
        /// Guards the abstract advertising calls so each start is matched by one stop and repeated
        /// requests do nothing.
        /// </summary>
        private bool IsAdvertising;

        #endregion

        #region Events

        /// <summary>
        /// Each event is set by a handler running on the main looper and waited on inside Task.Run;
        /// being auto-reset, one Set releases one wait and then clears itself.
        /// </summary>
        private readonly AutoResetEvent ConnectionFinished = new AutoResetEvent(false);
        private readonly AutoResetEvent EnableNotificationsFinished = new AutoResetEvent(false);
        private readonly AutoResetEvent NotifyCharacteristicFinished = new AutoResetEvent(false);
        private readonly AutoResetEvent DisconnectionFinished = new AutoResetEvent(false);

        #endregion

        public override TransportType TransportType => TransportType.BluetoothLowEnergyAsPeripheral;

        /// <summary>
        /// Must be set before SetupTransport; when it is null, setup returns false.
        /// </summary>
        public UUID ServiceUUID { get; set; }

        /// <summary>
        /// Optional for setup itself, but without it the service has no client configuration
        /// descriptor, so the notification wait in WaitForValidConnection can only time out.
        /// </summary>
        public UUID ProtocolCharacteristicUUID { get; set; }

        public int ManufacturerId { get; set; } = ushort.MaxValue;

        public byte[] ManufacturerData { get; set; } = new byte[ 0 ];

        #region Implment these

        /// <summary>
        /// Called only through the private wrapper, and only when an adapter exists and advertising
        /// is not already flagged as running.
        /// </summary>
        protected abstract void StartAdvertising(BluetoothAdapter adapter);

        protected abstract void StopAdvertising(BluetoothAdapter adapter);

        #endregion

        #region Ctors

        /// <summary>
        /// Only gathers the system Bluetooth handles; no server is opened until SetupTransport
        /// runs.
        /// </summary>
        protected AbstractNativeBlePeripheralTransport()
        {
            Logger.Debug(DEBUG_TAG, "Init Bluetooth");

            this.BluetoothManager = (BluetoothManager) global::Android.App.Application.Context.GetSystemService(global::Android.Content.Context.BluetoothService);
            this.BluetoothAdapter = BluetoothAdapter.DefaultAdapter;
        }

        #endregion

        #region Xml configured characteristic

        /// <summary>
        /// Starts with the disable value so a central reading it before writing sees notifications
        /// off; a later write goes through ValidateDescriptor.
        /// </summary>
        private BluetoothGattDescriptor GetClientCharacteristicConfigurationDescriptor()
        {
            var descriptor = new BluetoothGattDescriptor(CLIENT_CHARACTERISTIC_CONFIG_UUID, GattDescriptorPermission.Read | GattDescriptorPermission.Write);
            descriptor.SetValue(BluetoothGattDescriptor.DisableNotificationValue.ToArray());

            return descriptor;
        }

        /// <summary>
        /// Returns a readable and writable descriptor whose value is the UTF-8 bytes of the text;
        /// writes to it are stored as-is by DescriptorWriteRequest.
        /// </summary>
        private BluetoothGattDescriptor GetCharacteristicUserDescriptionDescriptor(string description)
        {
            // https://developer.android.com/guide/topics/connectivity/bluetooth-le#descriptors
            var descriptor = new BluetoothGattDescriptor(CHARACTERISTIC_USER_DESCRIPTION_UUID, GattDescriptorPermission.Read | GattDescriptorPermission.Write);
            descriptor.SetValue(Encoding.UTF8.GetBytes(description));
            return descriptor;
        }

        /// <summary>
        /// The service is removed before the server is closed, and each field is nulled afterwards,
        /// so later writes and responses see null and back off instead of using a closed server.
        /// </summary>
        private void CleanupGattServerService()
        {
            Logger.Debug(DEBUG_TAG, "Cleaning up GATT server service");

            if (GattServer != null)
            {
                if (GattService != null)
                {
                    Logger.Debug(DEBUG_TAG, "Remove old/existing GATT service...");

                    GattServer.RemoveService(GattService);
                    GattService.Dispose();

                    GattService = null;
                }

                GattServer.Close();
                GattServer.Dispose();

                GattServer = null;
            }

            ProtocolCharateristic = null;
        }

        /// <summary>
        /// Always tears down any previous server first, so repeated setups never leave two servers
        /// open. Returns false only for a missing service UUID or a failed server open.
        /// </summary>
        private bool SetupGattServerService(BluetoothManager bluetoothManager)
        {
            Logger.Debug(DEBUG_TAG, "Setting up GATT server service");

            CleanupGattServerService();

            // The server is opened before the checks below, so on a false return it stays in
            // GattServer until the next CleanupGattServerService.
            GattServer = bluetoothManager.OpenGattServer(global::Android.App.Application.Context, new RenritoGattServerCallback(this));

            if (ServiceUUID == null)
            {
                Logger.Warn(DEBUG_TAG, "Invalid or missing Service UUID");

                return false;
            }

            if (GattServer == null)
            {
                Logger.Warn(DEBUG_TAG, "Missing GattServer!");

                return false;
            }

            Logger.Warn(DEBUG_TAG, "Setting up Service UUID: " + ServiceUUID);

            // The characteristic is attached before AddService because adding the service
            // publishes its current contents to the server.
            GattService = new BluetoothGattService(ServiceUUID, GattServiceType.Primary);

            if (ProtocolCharacteristicUUID != null)
            {
                Logger.Warn(DEBUG_TAG, "Setting up Protocol UUID: " + ProtocolCharacteristicUUID);

                // Both Notify and Indicate are declared, so ValidateDescriptor accepts either
                // enable value; Write lets the central send data that reaches
                // CharacteristicWriteRequest.
                ProtocolCharateristic = new BluetoothGattCharacteristic(ProtocolCharacteristicUUID, GattProperty.Notify | GattProperty.Indicate | GattProperty.Write, GattPermission.Read | GattPermission.Write);

                // The client configuration descriptor is what a central writes to enable updates,
                // and setup waits for that write.
                ProtocolCharateristic.AddDescriptor(GetClientCharacteristicConfigurationDescriptor());
                ProtocolCharateristic.AddDescriptor(GetCharacteristicUserDescriptionDescriptor("Hello world"));

                GattService.AddCharacteristic(ProtocolCharateristic);
            }
            else
            {
                // With no characteristic the service is still added and setup returns true here,
                // but the later wait for notifications cannot be satisfied.
                Logger.Info(DEBUG_TAG, "Missing Protocol characteristic UUID! No serial protocol will ever be able to run on this one...");
            }

            // Publishing the service happens only after all characteristics and descriptors are in
            // place.
            GattServer.AddService(GattService);

            return true;
        }

        #endregion

        #region Overrides

        /// <summary>
        /// Two waits in sequence, each up to the full timeout, so the call can take about twice the
        /// timeout. The returned value comes from the second wait alone, and becomes true once
        /// ValidateDescriptor has accepted an enable write.
        /// </summary>
        private async Task<bool> WaitForValidConnection(TimeSpan timeout)
        {
            Logger.Debug(DEBUG_TAG, "Waiting for central to find and connect...");

            // Advertise and let a central find us
            Logger.Debug(DEBUG_TAG, "Advertise and let a central find us...");
            ConnectionFinished.Reset();
            EnableNotificationsFinished.Reset();
            // A no-op if advertising is already flagged as running or no adapter exists.
            StartAdvertising();

            // Wait for connection/timeout
            Logger.Debug(DEBUG_TAG, "Awaiting connection from central... timeout = " + timeout);
            await Task.Run(() =>
            {
                // WaitOne returns false on timeout, so the negation yields true when the wait
                // timed out. The event is reset before advertising starts so a Set left over from
                // an earlier session cannot satisfy this wait.
                return !ConnectionFinished.WaitOne(timeout);
            });

            // Wait for customer to enable notifications/indications (protocol charateristic)
            Logger.Debug(DEBUG_TAG, "Awaiting notif/indicate enabled on protocol charateristic");
            // The event is reset before advertising starts, so an enable written by the central
            // right after connecting still completes this wait.
            var notificationsTimedOut = await Task.Run(() =>
            {
                return !EnableNotificationsFinished.WaitOne(timeout);
            });

            Logger.Debug(DEBUG_TAG, "Setup of transport complete!");

            // True means the central enabled notifications or indications within the timeout.
            return !notificationsTimedOut;
        }

        /// <summary>
        /// Fails fast with a completed false task when the manager is missing or the GATT service
        /// cannot be built; otherwise the result is the connection wait.
        /// </summary>
        protected override Task<bool> SetupTransport(TimeSpan timeout, CancellationToken cancellationToken)
        {
            Logger.Debug(DEBUG_TAG, "Setting up transport!");

            if (BluetoothManager == null)
            {
                Logger.Warn(DEBUG_TAG, "No bluetooth manager, unable to do anything!");

                return Task.FromResult(false);
            }

            // Setup GATT server service
            if (!SetupGattServerService(BluetoothManager))
            {
                Logger.Warn(DEBUG_TAG, "Failed setting up GATT server service!");

                return Task.FromResult(false);
            }

            return WaitForValidConnection(timeout);
        }

        protected override async Task<bool> WriteTransportData(byte[] data)
        {
            // The payload is masked with stars before logging, and the argument array is produced
            // by a lambda.
            Logger.Debug(DEBUG_TAG, "Writing data: {0}, Length: {1}", () => new object[] { StringExtensions.MaskWithStars(ByteHelper.ByteArrayToString(data)), data.Length });

            // All three must hold; CurrentDevice is not checked here and is used as the
            // notification target.
            if (!Connected || ProtocolCharateristic == null || GattServer == null)
            {
                Logger.Warn(DEBUG_TAG, $"Unable to write to Transport. Connected: {Connected}, ProtocolCharateristic exists: {ProtocolCharateristic != null}, Gattserver exists: {GattServer != null}");

                return false;
            }

            var offset = 0;
            var totalBytesWritten = 0;

            // Check if we can tell the remote device directly
            var supportsIndicateNotifications = ProtocolCharateristic.Properties.HasFlag(GattProperty.Indicate);

            // Because the protocol characteristic always declares Indicate, this is true for it,
            // and each chunk is sent as an indication that the central must acknowledge.
            Logger.Debug(DEBUG_TAG, "supportsIndicateNotifications: " + supportsIndicateNotifications);

            // Chunk into 20 byte parts, since we have an hardcoded limit on Android
            while (totalBytesWritten < data.Length)
            {
                // Example with 45 bytes: the passes send 20, 20 and then 5 bytes, with offset
                // going 0, 20, 40 and totalBytesWritten reaching 45 only after the third
                // confirmation.
                var bytesToWrite = data.Length - offset;
                if (bytesToWrite > 20)
                {
                    bytesToWrite = 20;
                }

                var dataToBeWritten = new byte[ bytesToWrite ];
                // Each chunk gets a fresh array so SetValue receives exactly bytesToWrite bytes.
                Array.Copy(data, offset, dataToBeWritten, 0, bytesToWrite);

                // Where should we start copying next chunk
                offset += bytesToWrite;

                // Set the characteristic data
                if (!ProtocolCharateristic.SetValue(dataToBeWritten))
                {
                    // A failed SetValue is only logged; the notify and the wait below still run.
                    Logger.Warn(DEBUG_TAG, "FAILED writing chunk of data to charatersitic");
                }

                // Notify the remote central that our characteristic has changed
                NotifyCharacteristicFinished.Reset();
                // The last argument asks for confirmation, which makes the stack send an
                // indication rather than a plain notification.
                if (!GattServer.NotifyCharacteristicChanged(CurrentDevice, ProtocolCharateristic, supportsIndicateNotifications))
                {
                    Logger.Warn(DEBUG_TAG, "FAILED notifying change to remote device");
                }

                // The event is set by NotificationSent after the stack reports the chunk sent. A 3
                // second timeout on any chunk ends the write with false, even though earlier
                // chunks have already been delivered.
                if (await Task.Run(() =>
                {
                    return !NotifyCharacteristicFinished.WaitOne(TimeSpan.FromSeconds(3));
                }))
                {
                    Logger.Debug(DEBUG_TAG, "Notify characteristic finished (timeout)!");

                    return false;
                }

                // Counted only after confirmation, so totalBytesWritten reflects acknowledged
                // bytes while offset has already moved on.
                totalBytesWritten += bytesToWrite;

                Logger.Debug(DEBUG_TAG, "Notify characteristic finished (signalled) BytesNotified: " + totalBytesWritten + "/" + data.Length);
            }

            // An empty array skips the loop and also reports success.
            return true;
        }

        /// <summary>
        /// The order matters: stop advertising, settle the connection, cancel and release the
        /// device, then close the server and clear events. The method reports true in every path
        /// shown.
        /// </summary>
        public override async Task<bool> Cleanup(bool forced = false)
        {
            Logger.Debug(DEBUG_TAG, "Cleaning up transport (force disco = " + forced + ")");

            await base.Cleanup(forced);

            // Stopping first keeps a new central from connecting while the session is being torn
            // down.
            StopAdvertising();

            // A snapshot taken before any forced cancel, so the wait below still runs after a
            // forced disconnect.
            var Disconnected = !Connected;
            if (!Disconnected)
            {
                // Without force, a connected central is left to disconnect by itself within the 40
                // second wait.
                if (forced && GattServer != null)
                {
                    Logger.Debug(DEBUG_TAG, "Doing a forced disconnection");

                    // Lets force the closing of the connection
                    GattServer.CancelConnection(CurrentDevice);
                }
            }

            if (!Disconnected && await Task.Run(() =>
            {
                Logger.Debug(DEBUG_TAG, "Waiting for disconnection...");
                // Set by DisconnectedCentral once the main looper handles the state change.
                return DisconnectionFinished.WaitOne(TimeSpan.FromSeconds(40));
            }))
            {
                Logger.Debug(DEBUG_TAG, "Disconnected (signalled)!");

                // All ok!
            }
            else if (Disconnected)
            {
                Logger.Debug(DEBUG_TAG, "Disconnection was already performed");
            }
            else
            {
                Logger.Debug(DEBUG_TAG, "Disconnected timeout");
            }

            // Copied to a local because DisconnectedCentral can null the field on the main thread
            // while this method is running.
            var device = CurrentDevice;
            if (device != null && GattServer != null)
            {
                // Issued again even after a signalled disconnect whenever the device reference is
                // still set, followed by a one second pause before the device object is disposed.
                GattServer.CancelConnection(device);

                // Magic wait...
                await Task.Delay(1000);

                device.Dispose();
            }

            // Cleanup service
            CleanupGattServerService();

            // Cleanup class
            CurrentDevice = null;

            // Clearing these events keeps signals from this session out of the next one.
            // EnableNotificationsFinished is instead reset right before advertising starts.
            ConnectionFinished.Reset();
            // NotifyCharacteristicFinished and DisconnectionFinished are reset here, so a late
            // notification or disconnect signal cannot end a wait in the next session early.
            NotifyCharacteristicFinished.Reset();
            DisconnectionFinished.Reset();

            return true;
        }

        #endregion

        #region Overrides

        /// <summary>
        /// Returns an empty string when no central is connected; otherwise the device address as
        /// returned by GetValue.
        /// </summary>
        public override string GetRemoteAddress()
        {
            return CurrentDevice == null ? string.Empty : CurrentDevice.Address.GetValue();
        }

        #endregion

        #region Scan utility methods

        /// <summary>
        /// Sets the flag before calling the subclass, so a second request does nothing until
        /// StopAdvertising clears it.
        /// </summary>
        private void StartAdvertising()
        {
            Logger.Debug(DEBUG_TAG, "Start advertise request!");

            if (BluetoothAdapter == null)
            {
                Logger.Warn(DEBUG_TAG, "Unable to start scan, since we have no BT-adapter!");
                return;
            }

            if (!IsAdvertising)
            {
                IsAdvertising = true;

                Logger.Debug(DEBUG_TAG, "Kicking advertise as peripheral!");

                StartAdvertising(BluetoothAdapter);
            }
        }

        /// <summary>
        /// Only calls the subclass when the flag says advertising is running, so Cleanup can call
        /// this safely after a setup that never advertised.
        /// </summary>
        private void StopAdvertising()
        {
            Logger.Debug(DEBUG_TAG, "Stop advertise requested!");

            if (BluetoothAdapter == null)
            {
                Logger.Warn(DEBUG_TAG, "Unable to stop scan, since we have no BT-adapter!");
                return;
            }

            if (IsAdvertising)
            {
                IsAdvertising = false;

                StopAdvertising(BluetoothAdapter);
            }
        }

        #endregion

        #region Gatt server callbacks

        /// <summary>
        /// Holds the owning transport and forwards each server callback to it. Every handler is
        /// posted to the main looper, so the transport's handlers run one at a time on that thread
        /// rather than on the stack's callback thread.
        /// </summary>
        class RenritoGattServerCallback : BluetoothGattServerCallback
        {
            private readonly AbstractNativeBlePeripheralTransport Transport;

            public RenritoGattServerCallback(AbstractNativeBlePeripheralTransport transport)
            {
                Transport = transport;
            }

            /// <summary>
            /// A null main looper drops the event. Any state other than Connected, including
            /// intermediate states, is passed on as a disconnection.
            /// </summary>
            public override void OnConnectionStateChange(BluetoothDevice device, ProfileState status, ProfileState newState)
            {
                Logger.Debug(DEBUG_TAG, "OnConnectionStateChange");

                base.OnConnectionStateChange(device, status, newState);

                // The status argument arrives typed as a profile state and is reinterpreted as a
                // GATT status for the success check in ConnectedCentral.
                var gattStatus = (GattStatus) status;

                // Ensure we post event onto main thread
                if (Looper.MainLooper == null)
                {
                    Logger.Warn(DEBUG_TAG, "Unable to process OnConnectionStateChange since main looper was null!");

                    return;
                }

                var handler = new Handler(Looper.MainLooper);
                handler.Post(() =>
                {
                    // Connected
                    if (newState == ProfileState.Connected)
                    {
                        if (device == null)
                        {
                            Logger.Warn(DEBUG_TAG, "Unable to set connection state to connected due to device being null!");

                            return;
                        }

                        // Passes a null device through only on the disconnect side; a connect
                        // without a device is ignored, so the connection wait keeps waiting.
                        Transport.ConnectedCentral(device, gattStatus);
                    }
                    else
                    {
                        Transport.DisconnectedCentral(device, gattStatus);
                    }
                });
            }

            /// <summary>
            /// The null checks run on the callback thread before posting, so a request with a
            /// missing device or characteristic gets no response at all.
            /// </summary>
            public override void OnCharacteristicReadRequest(BluetoothDevice device, int requestId, int offset, BluetoothGattCharacteristic characteristic)
            {
                base.OnCharacteristicReadRequest(device, requestId, offset, characteristic);

                if (Looper.MainLooper == null)
                {
                    Logger.Warn(DEBUG_TAG, "Unable to process OnCharacteristicReadRequest since main looper was null!");

                    return;
                }

                if (characteristic == null || device == null)
                {
                    Logger.Warn(DEBUG_TAG, $"Unable to process OnCharacteristicReadRequest since Device is null = {device == null} - Characteristic is null = {characteristic == null}");

                    return;
                }

                Logger.Debug(DEBUG_TAG, "OnCharacteristicReadRequest: " + characteristic.Uuid);
                Logger.Debug(DEBUG_TAG, "Charateristic current value: " + Arrays.ToString(characteristic.GetValue()));

                var handler = new Handler(Looper.MainLooper);
                handler.Post(() =>
                {
                    Transport.CharacteristicReadRequest(device, requestId, offset, characteristic);
                });
            }

            /// <summary>
            /// There is no device or status filtering here; any sent notification releases the
            /// chunk wait in WriteTransportData.
            /// </summary>
            public override void OnNotificationSent(BluetoothDevice device, GattStatus status)
            {
                Logger.Debug(DEBUG_TAG, "OnNotificationSent");

                base.OnNotificationSent(device, status);

                if (Looper.MainLooper == null)
                {
                    Logger.Warn(DEBUG_TAG, "Unable to process OnNotificationSent since main looper was null!");

                    return;
                }

                var handler = new Handler(Looper.MainLooper);
                handler.Post(() =>
                {
                    Transport.NotificationSent(device, status);
                });
            }

            /// <summary>
            /// A null value is replaced with an empty array before posting, so the handler and
            /// ReceivedTransportData never see null.
            /// </summary>
            public override void OnCharacteristicWriteRequest(BluetoothDevice device, int requestId, BluetoothGattCharacteristic characteristic, bool preparedWrite, bool responseNeeded, int offset, byte[] value)
            {
                Logger.Debug(DEBUG_TAG, "OnCharacteristicWriteRequest");

                base.OnCharacteristicWriteRequest(device, requestId, characteristic, preparedWrite, responseNeeded, offset, value);

                if (Looper.MainLooper == null)
                {
                    Logger.Warn(DEBUG_TAG, "Unable to process OnCharacteristicWriteRequest since main looper was null!");

                    return;
                }

                if (characteristic == null || device == null)
                {
                    Logger.Warn(DEBUG_TAG, $"Unable to process OnCharacteristicWriteRequest since Device is null = {device == null} - Characteristic is null = {characteristic == null}");

                    return;
                }

                var handler = new Handler(Looper.MainLooper);
                handler.Post(() =>
                {
                    Transport.CharacteristicWriteRequest(device, requestId, characteristic, preparedWrite, responseNeeded, offset, value ?? new byte[ 0 ]);
                });
            }

            /// <summary>
            /// As with characteristic reads, a missing device or descriptor gets no response from
            /// this side.
            /// </summary>
            public override void OnDescriptorReadRequest(BluetoothDevice device, int requestId, int offset, BluetoothGattDescriptor descriptor)
            {
                Logger.Debug(DEBUG_TAG, "OnDescriptorReadRequest");

                base.OnDescriptorReadRequest(device, requestId, offset, descriptor);

                if (Looper.MainLooper == null)
                {
                    Logger.Warn(DEBUG_TAG, "Unable to process OnDescriptorReadRequest since main looper was null!");

                    return;
                }

                if (descriptor == null || device == null)
                {
                    Logger.Warn(DEBUG_TAG, $"Unable to process OnDescriptorReadRequest since Device is null = {device == null} - Descriptor is null = {descriptor == null}");

                    return;
                }

                var handler = new Handler(Looper.MainLooper);
                handler.Post(() =>
                {
                    Transport.DescriptorReadRequest(device, requestId, offset, descriptor);
                });
            }

            /// <summary>
            /// The value is normalised to an empty array, which ValidateDescriptor then rejects by
            /// length if it targets the client configuration descriptor.
            /// </summary>
            public override void OnDescriptorWriteRequest(BluetoothDevice device, int requestId, BluetoothGattDescriptor descriptor, bool preparedWrite, bool responseNeeded, int offset, byte[] value)
            {
                Logger.Debug(DEBUG_TAG, "OnDescriptorWriteRequest");

                base.OnDescriptorWriteRequest(device, requestId, descriptor, preparedWrite, responseNeeded, offset, value);

                if (Looper.MainLooper == null)
                {
                    Logger.Warn(DEBUG_TAG, "Unable to process OnDescriptorWriteRequest since main looper was null!");

                    return;
                }

                if (descriptor == null || device == null)
                {
                    Logger.Warn(DEBUG_TAG, $"Unable to process OnDescriptorWriteRequest since Device is null = {device == null} - Descriptor is null = {descriptor == null}");

                    return;
                }

                var handler = new Handler(Looper.MainLooper);
                handler.Post(() =>
                {
                    Transport.DescriptorWriteRequest(device, requestId, descriptor, preparedWrite, responseNeeded, offset, value ?? new byte[ 0 ]);
                });
            }
        }

        /// <summary>
        /// Only a success status records the device, marks the transport connected and releases the
        /// connection wait; any other status just logs.
        /// </summary>
        internal void ConnectedCentral(BluetoothDevice device, GattStatus status)
        {
            Logger.Debug(DEBUG_TAG, "ConnectedCentral: " + device.Name + "(Status = " + status + ")");

            if (status == GattStatus.Success)
            {
                CurrentDevice = device;

                Logger.Debug(DEBUG_TAG, "--> Successfully connected device: " + device.Name + ", addr: " + device.Address);

                Connected = true;

                ConnectionFinished.Set();
            }
            else
            {
                Logger.Warn(DEBUG_TAG, "Failed connect; " + status);
            }
        }

        /// <summary>
        /// The event is set before the state is cleared, and the device may be null because the
        /// callback forwards null devices here.
        /// </summary>
        private void DisconnectedCentral(BluetoothDevice device, GattStatus status)
        {
            Logger.Debug(DEBUG_TAG, "DisconnectedCentral: " + device?.Name + "(Status = " + status + ")");

            DisconnectionFinished.Set();

            Connected = false;

            CurrentDevice = null;
        }

        /// <summary>
        /// Answers only reads at offset zero with the full current value, or an empty array when it
        /// is null; a follow-up read at a nonzero offset gets InvalidOffset.
        /// </summary>
        private void CharacteristicReadRequest(BluetoothDevice device, int requestId, int offset, BluetoothGattCharacteristic characteristic)
        {
            Logger.Debug(DEBUG_TAG, "CharacteristicReadRequest (dev:" + device + ", offset:" + offset + ")");

            if (GattServer == null)
            {
                Logger.Warn(DEBUG_TAG, "Unable to send response since GattServer is null!");

                return;
            }

            if (offset != 0)
            {
                GattServer.SendResponse(device, requestId, GattStatus.InvalidOffset, offset, new byte[ 0 ]);

                return;
            }

            GattServer.SendResponse(device, requestId, GattStatus.Success, offset, characteristic.GetValue() ?? new byte[ 0 ]);
        }

        private void NotificationSent(BluetoothDevice device, GattStatus status)
        {
            Logger.Debug(DEBUG_TAG, "NotificationSent (dev:" + device + ", status:" + status + ")");

            NotifyCharacteristicFinished.Set();
        }

        /// <summary>
        /// Every write is treated as protocol data, whichever characteristic it targets and
        /// whatever its offset or prepared flag, and is handed on before any response is sent.
        /// </summary>
        private void CharacteristicWriteRequest(BluetoothDevice device, int requestId, BluetoothGattCharacteristic characteristic, bool preparedWrite, bool responseNeeded, int offset, byte[] value)
        {
            Logger.Debug(DEBUG_TAG, $"CharacteristicWriteRequest for device '{device}'. \n characteristic : {characteristic} preparedWrite : {preparedWrite} offset : {offset}");
            Logger.Debug(DEBUG_TAG, "Extracted value/data ({0}) data: {1}, which is feed to my event-handle right now...", () => new object[] { value.Length, StringExtensions.MaskWithStars(ByteHelper.ByteArrayToString(value)) });

            ReceivedTransportData(value);

            if (responseNeeded)
            {
                if (GattServer == null)
                {
                    Logger.Warn(DEBUG_TAG, "Unable to send response since GattServer is null!");

                    return;
                }

                // The success response carries no data and always reports offset zero.
                GattServer.SendResponse(device, requestId, GattStatus.Success, 0, new byte[ 0 ]);
            }
        }

        /// <summary>
        /// Same offset rule as CharacteristicReadRequest: only reads at offset zero return the
        /// stored value.
        /// </summary>
        private void DescriptorReadRequest(BluetoothDevice device, int requestId, int offset, BluetoothGattDescriptor descriptor)
        {
            Logger.Debug(DEBUG_TAG, "DescriptorReadRequest (dev:" + device + ")");

            if (GattServer == null)
            {
                Logger.Warn(DEBUG_TAG, "Unable to send response since GattServer is null!");

                return;
            }

            if (offset != 0)
            {
                GattServer.SendResponse(device, requestId, GattStatus.InvalidOffset, offset, new byte[ 0 ]);

                return;
            }

            GattServer.SendResponse(device, requestId, GattStatus.Success, offset, descriptor.GetValue() ?? new byte[ 0 ]);
        }

        /// <summary>
        /// Writes to the client configuration descriptor go through ValidateDescriptor, and any
        /// other descriptor simply stores the value; the chosen status is returned only when the
        /// central asked for a response.
        /// </summary>
        private void DescriptorWriteRequest(BluetoothDevice device, int requestId, BluetoothGattDescriptor descriptor, bool preparedWrite, bool responseNeeded, int offset, byte[] value)
        {
            Logger.Debug(DEBUG_TAG, $"DescriptorWriteRequest for device '{device}'. \n preparedWrite : {preparedWrite} offset : {offset}");

            if (descriptor == null)
            {
                Logger.Warn(DEBUG_TAG, "Unable to write request since Descriptor is null!");

                return;
            }

            // Default status ok
            var status = GattStatus.Success;

            // User wants to enable notif/indications
            if (CLIENT_CHARACTERISTIC_CONFIG_UUID != null && CLIENT_CHARACTERISTIC_CONFIG_UUID.Equals(descriptor.Uuid))
            {
                // The owning characteristic supplies the Notify and Indicate flags that decide
                // which enable values are allowed.
                var characteristic = descriptor.Characteristic;
                if (characteristic == null)
                {
                    Logger.Warn(DEBUG_TAG, "Unable to write request since characteristic is null!");

                    return;
                }

                // A rejected value leaves the stored descriptor value unchanged and sends the
                // error status in the response.
                status = ValidateDescriptor(descriptor, characteristic, value);
            }
            else
            {
                // Simply write the changed value
                descriptor.SetValue(value);
            }

            // If the central did not ask for a response, a rejected write is dropped silently.
            if (responseNeeded)
            {
                if (GattServer == null)
                {
                    Logger.Warn(DEBUG_TAG, "Unable to send response since GattServer is null!");

                    return;
                }

                GattServer.SendResponse(device, requestId, status, 0, new byte[ 0 ]);
            }
        }

        /// <summary>
        /// The value must be exactly two bytes and match one of the platform constants. Disable is
        /// always accepted, while each enable value needs its matching flag on the characteristic.
        /// </summary>
        private GattStatus ValidateDescriptor(BluetoothGattDescriptor descriptor, BluetoothGattCharacteristic characteristic, byte[] value)
        {
            var hasFlagNotif = characteristic.Properties.HasFlag(GattProperty.Notify);
            var hasFlagIndicate = characteristic.Properties.HasFlag(GattProperty.Indicate);

            Logger.Debug(DEBUG_TAG, $"Support detected: notif = {hasFlagNotif}, indicate = {hasFlagIndicate}");

            // A characteristic with neither flag cannot hold this descriptor in a meaningful way,
            // so any write is refused.
            if (!(hasFlagNotif || hasFlagIndicate))
            {
                Logger.Debug(DEBUG_TAG, "Characteristic doesn't support notif or indications...");

                return GattStatus.WriteNotPermitted;
            }

            // Example: a three-byte or an empty write returns RequestNotSupported before any
            // comparison.
            if (value.Length != 2)
            {
                Logger.Debug(DEBUG_TAG, "Wrong length of descriptor value");

                return GattStatus.RequestNotSupported;
            }

            // Disabling stores the value but does not signal, so a central that only disables
            // never completes setup.
            if (Arrays.Equals(BluetoothGattDescriptor.DisableNotificationValue.ToArray(), value))
            {
                Logger.Debug(DEBUG_TAG, "Disabling notifications!");

                descriptor.SetValue(value);
            }
            else if (hasFlagNotif && Arrays.Equals(BluetoothGattDescriptor.EnableNotificationValue.ToArray(), value))
            {
                Logger.Debug(DEBUG_TAG, "Enabling notifications!");

                descriptor.SetValue(value);
                // Releases the second wait in WaitForValidConnection.
                EnableNotificationsFinished.Set();
            }
            else if (hasFlagIndicate && Arrays.Equals(BluetoothGattDescriptor.EnableIndicationValue.ToArray(), value))
            {
                Logger.Debug(DEBUG_TAG, "Enabling indication!");

                descriptor.SetValue(value);
                // Indication enable releases the same wait; WriteTransportData sends with
                // confirmation in either case.
                EnableNotificationsFinished.Set();
            }
            else
            {
                // Reached for a two-byte value that matches no constant, or an enable value whose
                // flag is missing.
                return GattStatus.WriteNotPermitted;
            }

            return GattStatus.Success;
        }

        #endregion
    }
}
