/*
 * Client side of RFCOMM: produces a socket connected to a peer that offers the configured service
 * UUID. If an address is given, it connects there first. If that fails, or no address was given,
 * and AutoFindServer is on, it runs classic discovery until a device not yet tried turns up, then
 * tries that device. The discovery event handler and the connect loop share FoundServerDevice and
 * the list of failed addresses, and that list is reset at the start of every connection wait.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Android.Bluetooth;
using SharedCore.Exceptions;
using SharedCore.Helpers;
using SharedCore.Logging;
using DalviDex.Bluetooth.Legacy.Android.Discovery;
using DalviDex.Bluetooth.Legacy.Discovery;

namespace DalviDex.Bluetooth.Legacy.Android.Transports.Rfcomm
{
    public class NativeRfcommClientTransport : AbstractNativeRfcommTransport
    {
        private const string DEBUG_TAG = nameof(NativeRfcommClientTransport);

        public bool AutoFindServer { get; set; } = true;
        /// <summary>
        /// Holds upper-cased addresses whose connect failed during the current wait. Discovered
        /// devices found in this list are skipped.
        /// </summary>
        private List<string> FailedServerAddresses = new List<string>();
        internal ClassicDiscoverer Discoverer { get; set; }
        private BluetoothDevice FoundServerDevice { get; set; }

        public NativeRfcommClientTransport() { }

        internal BluetoothDevice ValidateAndCreateRemoteDevice(string address)
        {
            BluetoothDevice device = null;
            // The address is first passed through CreateConnectableBluetoothAddress. A null or
            // empty result, or a missing adapter, yields null rather than an exception.
            address = address.CreateConnectableBluetoothAddress();
            if (!String.IsNullOrEmpty(address) && BluetoothAdapter != null)
                device = BluetoothAdapter.GetRemoteDevice(address);
            return device;
        }

        internal async Task<BluetoothDevice> FindRfcommServer(TimeoutGuard timeoutGuard)
        {
            Logger.Debug(DEBUG_TAG, "Trying to find a RFCOMM server in proximity!");

            Logger.Debug(DEBUG_TAG, "Create and setup classic discoverer...");

            // Each search creates a new discoverer with its own handler, and cleans it up before
            // returning.
            Discoverer = new ClassicDiscoverer
            {
                FilterBehaviour = DiscovererFilterBehaviour.MatchOneOrMore,
            };
            Discoverer.FilterMajorCoDs.Add(MajorDeviceClass.Uncategorized);
            Discoverer.DiscoveredDevice += async (object sender, DiscovererDiscoveredDeviceEventArgs e) =>
            {
                await DidDiscoveredDevice(e);
            };

            FoundServerDevice = null;
            // Runs 10-second discovery rounds until the shared deadline passes, the handler sets a
            // usable device, or the transport is cancelled. A round that throws is logged, and the
            // next round starts.
            while (!timeoutGuard.HasTimedout() && FoundServerDevice == null && !IsCancelled)
            {
                try
                {
                    await Discoverer.StartDiscovery(new TimeSpan(0, 0, 10));
                }
                catch (System.Exception e)
                {
                    Logger.Error(DEBUG_TAG, $"Exception discovering devices; {e}", e);
                }
            }

            Logger.Debug(DEBUG_TAG, "Cleaning up discoverer");
            await Discoverer.CleanupDiscoverer();
            return FoundServerDevice;
        }

        internal Task DidDiscoveredDevice(DiscovererDiscoveredDeviceEventArgs e)
        {
            Logger.Debug(DEBUG_TAG, "Did discover device: " + e.DeviceAddress + " (" + e.Name + ")");

            // The first usable device wins, and later discoveries are ignored until
            // FoundServerDevice is cleared.
            if (FoundServerDevice != null)
            {
                Logger.Debug(DEBUG_TAG, "Ignored discover -- already processing a found device: " + FoundServerDevice.Address);
                return Task.CompletedTask;
            }

            FoundServerDevice = ValidateAndCreateRemoteDevice(e.DeviceAddress);
            if (FoundServerDevice != null)
            {
                // The address is upper-cased because failed addresses are stored that way. A
                // device already in the list is disposed and cleared so the search keeps going.
                if (FailedServerAddresses.Contains(FoundServerDevice.Address.GetValue().ToUpper()))
                {
                    Logger.Debug(DEBUG_TAG,
                        "Ignored -- found server device already in attempt-list...");

                    FoundServerDevice.Dispose();
                    FoundServerDevice = null;
                    return Task.CompletedTask;
                }

                Logger.Debug(DEBUG_TAG, "Found new server device NOT in our failed-list! Attempt to connect!");
                // Discovery is cancelled once a usable device is held. FoundServerDevice no longer
                // being null is what ends the loop in FindRfcommServer.
                if (Discoverer != null)
                {
                    Discoverer.CancelDiscovery();
                }
                else
                {
                    Logger.Warn(DEBUG_TAG,
                        "Discoverer was null when trying to cancel discovery!");
                }
            }

            return Task.CompletedTask;
        }

        protected override async Task<BluetoothSocket> WaitForValidConnection(TimeoutGuard timeoutGuard)
        {
            Logger.Info(DEBUG_TAG, "Waiting for valid connection");

            BluetoothDevice serverDevice = null;
            // Reset on each wait, so an address that failed in an earlier session can be tried
            // again.
            FailedServerAddresses = new List<string>();

            if (!String.IsNullOrEmpty(RemoteDeviceAddress))
            {
                Logger.Info(DEBUG_TAG, "Trying to use the supplied remote device: " + RemoteDeviceAddress);
                serverDevice = ValidateAndCreateRemoteDevice(RemoteDeviceAddress);
                // An address that cannot be turned into a device is treated as a bad request and
                // throws; it does not fall back to discovery.
                if (serverDevice == null)
                {
                    throw new SharedCoreException(SharedCoreErrorCode.BadConnectionRequest);
                }
            }

            BluetoothSocket socket = null;
            // The loop repeats only while the transport is not cancelled, no socket has been made
            // and a device remains to try. With no address and AutoFindServer off, it ends after
            // one empty pass and returns null.
            do
            {
                if (serverDevice != null)
                {
                    var serverAddress = serverDevice.Address.GetValue();
                    Logger.Info(DEBUG_TAG, "Create RFCOMM server socket to the: " + serverAddress);
                    // The socket is insecure, so the RFCOMM link to the ServiceUUID record is not
                    // authenticated.
                    socket = serverDevice.CreateInsecureRfcommSocketToServiceRecord(ServiceUUID);
                    try
                    {
                        if (socket == null)
                        {
                            throw new InvalidOperationException("Socket can't be null");
                        }

                        Logger.Info(DEBUG_TAG, "Connecting to remote device: " + serverAddress);
                        await socket.ConnectAsync();
                        Logger.Info(DEBUG_TAG, "Connected to remote device: " + serverAddress);
                    }
                    catch (System.Exception e)
                    {
                        // On failure the socket and device are released and serverDevice becomes
                        // null. That lets the discovery branch below run in the same pass.
                        Logger.Debug(DEBUG_TAG, "Connect failed to remote device, Message: " + e.Message);
                        socket?.Dispose();
                        socket = null;
                        serverDevice.Dispose();
                        serverDevice = null;
                        // Blacklist in case we are in no-find-mode and DidDiscover never kicks in
                        Logger.Debug(DEBUG_TAG, "Adding server " + serverAddress + " to failed-list");
                        FailedServerAddresses.Add(serverAddress.ToUpper());
                    }
                }

                // Example: the given address fails, AutoFindServer is true and time remains, so
                // discovery runs here. A device it returns is tried on the next pass; a null
                // result ends the loop with no socket.
                if (serverDevice == null && AutoFindServer && !IsCancelled && !timeoutGuard.HasTimedout())
                {
                    Logger.Info(DEBUG_TAG, "Try to find a RFCOMM server then...");
                    serverDevice = await FindRfcommServer(timeoutGuard);
                }
            } while (!IsCancelled && socket == null && serverDevice != null);

            Logger.Info(DEBUG_TAG, "Finished attempting to find a RFCOMM server");

            return socket;
        }
    }
}
