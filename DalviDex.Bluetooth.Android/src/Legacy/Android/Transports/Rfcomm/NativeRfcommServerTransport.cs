/*
 * Server side of RFCOMM: listens for one incoming client on the configured service UUID and hands
 * the accepted socket to the base class. Before accepting, it makes the adapter discoverable, if
 * it is not already, for the time left before the deadline. Failures inside the wait, including a
 * refusal of discoverable mode, are logged and become a null socket, and the listening socket is
 * then released.
 */
using System;
using System.Threading.Tasks;
using Android.Bluetooth;
using SharedCore.Exceptions;
using SharedCore.Helpers;
using SharedCore.Logging;
using Xamarin.Forms;
using DalviDex.Bluetooth.Interfaces;

namespace DalviDex.Bluetooth.Legacy.Android.Transports.Rfcomm
{
    public class NativeRfcommServerTransport : AbstractNativeRfcommTransport
    {
        private const string DEBUG_TAG = nameof(NativeRfcommServerTransport);

        /// <summary>
        /// The listening socket stays open after a client is accepted. It is closed only by
        /// Cleanup, Cancel or a failed wait.
        /// </summary>
        private BluetoothServerSocket ServerSocket;

        #region AbstractTransport

        public override Task<bool> Cleanup(bool forced = false)
        {
            Logger.Info(DEBUG_TAG, "Cleaning up server-RFCOMM");

            // The listening socket is released before the base cleanup closes the connected
            // socket.
            if (ServerSocket != null)
            {
                ServerSocket.Close();
                ServerSocket.Dispose();
                ServerSocket = null;
            }

            return base.Cleanup(forced);
        }

        public override bool Cancel()
        {
            Logger.Info(DEBUG_TAG, "Cancelling server-RFCOMM");

            // Closing the listener makes a pending accept fail at once, and the catch in
            // WaitForValidConnection then returns null. The listener is not disposed here, so
            // Cleanup still does that.
            if (ServerSocket != null) ServerSocket.Close();

            return base.Cancel();
        }

        #endregion

        protected override async Task<BluetoothSocket> WaitForValidConnection(TimeoutGuard timeoutGuard)
        {
            Logger.Debug(DEBUG_TAG, "Waiting for valid connection as RFCOMM server using UUID: " + ServiceUUID);
            // Without an adapter nothing can listen; returning null makes SetupTransport report
            // failure.
            if (BluetoothAdapter == null)
            {
                Logger.Warn(DEBUG_TAG, "No Bt adapter... Aborting...");
                return null;
            }

            // Registers a service record under the fixed name and ServiceUUID so clients can
            // connect to it. The listener is insecure, so connections are not authenticated.
            ServerSocket =
                BluetoothAdapter.ListenUsingInsecureRfcommWithServiceRecord("DALVIDEX_RFCOMM_SERVICE", ServiceUUID);
            BluetoothSocket socket = null;

            try
            {
                // The remaining time is cut down to whole seconds and used both as the
                // discoverable duration and as the accept timeout. For example, 12.8 s left gives
                // 12 s of discoverability and an accept timeout of 12000 ms.
                var totalTimeoutSeconds = (int)Math.Truncate(timeoutGuard.RemainingUntilTimeout().TotalSeconds);
                Logger.Debug(DEBUG_TAG, "Current scan-mode: " + BluetoothAdapter.ScanMode);
                if (BluetoothAdapter.ScanMode != ScanMode.ConnectableDiscoverable)
                {
                    Logger.Info(DEBUG_TAG, "Attempt to enable discoverable mode...");

                    // The platform manager is looked up through the Xamarin.Forms
                    // DependencyService. A missing registration throws, and the catch below turns
                    // that into a null result.
                    var nativeDeviceResource = DependencyService.Get<IBluetoothManager>();
                    if (nativeDeviceResource == null)
                    {
                        Logger.Warn(DEBUG_TAG, "Native device resource instance NOT found!");
                        throw new SharedCoreException(SharedCoreErrorCode.ResourceNotFound,
                            "No device resource found to enable discoverable mode");
                    }

                    var didEnableDiscoverable =
                        await nativeDeviceResource.EnableClassicBluetoothDiscoverableMode(totalTimeoutSeconds);
                    // A false result is taken to mean the user refused the discoverable prompt.
                    if (!didEnableDiscoverable)
                    {
                        Logger.Info(DEBUG_TAG, "Discoverable mode rejected by user");
                        throw new SharedCoreException(SharedCoreErrorCode.ResourceNotFound,
                            "Discoverable mode denied by user");
                    }
                }

                Logger.Info(DEBUG_TAG, "Awaiting client connection for " + totalTimeoutSeconds + "s.");
                if (ServerSocket == null)
                {
                    throw new InvalidOperationException($"{nameof(ServerSocket)} can't be null");
                }

                socket = await ServerSocket.AcceptAsync(totalTimeoutSeconds * 1000);
                Logger.Info(DEBUG_TAG, "Connected to client device!");
            }
            catch (System.Exception e)
            {
                Logger.Error(DEBUG_TAG, $"Exception waiting for client to connect to us...: {e}", e);
                if (socket != null)
                {
                    socket.InputStream?.Close();
                    socket.OutputStream?.Close();
                    socket.Close();
                    socket.Dispose();
                    socket = null;
                }

                // Releasing the listener here leaves nothing for a later Cleanup or Cancel to
                // close.
                if (ServerSocket != null)
                {
                    ServerSocket.Close();
                    ServerSocket.Dispose();
                    ServerSocket = null;
                }
            }

            return socket;
        }
    }
}
