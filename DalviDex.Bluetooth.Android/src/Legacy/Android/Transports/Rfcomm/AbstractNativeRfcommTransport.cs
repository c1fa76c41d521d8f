/*
 * Shared base for Android RFCOMM transports: subclasses supply a connected BluetoothSocket through
 * WaitForValidConnection, and this class runs the session over it. SetupTransport obtains the
 * socket, records the peer's address and name, and starts a long-running receive loop. It returns
 * true only once that loop signals, within 5 seconds, that it has begun. The loop sets Connected,
 * reads the socket in chunks and posts each chunk to the main looper for ReceivedTransportData.
 * When the loop ends it clears Connected and signals DisconnectionFinished; Cleanup either waits
 * on that signal or cancels the loop, then closes the socket and clears the peer details.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using Android.App;
using Android.Bluetooth;
using Android.OS;
using Java.Util;
using SharedCore.Exceptions;
using SharedCore.Helpers;
using SharedCore.Logging;
using DalviDex.Bluetooth.Interfaces;
using DalviDex.Bluetooth.Transport;

namespace DalviDex.Bluetooth.Legacy.Android.Transports.Rfcomm
{
    public abstract class AbstractNativeRfcommTransport : AbstractTransport
    {
        private const string DEBUG_TAG = nameof(AbstractNativeRfcommTransport);

        /// <summary>
        /// Stays null when the system returns no BluetoothManager service. Subclasses check it
        /// before creating devices or listening.
        /// </summary>
        protected BluetoothAdapter BluetoothAdapter { get; set; }

        public UUID ServiceUUID { get; set; } = UUID.NameUUIDFromBytes(new byte[2]);
        public string RemoteDeviceAddress { get; set; } = string.Empty;
        public string RemoteDeviceName { get; set; } = string.Empty;
        public bool WaitForDisconnect { get; set; } = true;

        /// <summary>
        /// The receive loop signals this as soon as it starts, and SetupTransport waits on it for
        /// up to 5 seconds.
        /// </summary>
        private readonly AutoResetEvent ReceiverThreadStarted = new AutoResetEvent(false);
        /// <summary>
        /// The receive loop signals this when it exits. DisconnectTransport waits on it for up to
        /// 30 seconds when WaitForDisconnect is true.
        /// </summary>
        private readonly AutoResetEvent DisconnectionFinished = new AutoResetEvent(false);
        private BluetoothSocket RemoteSocket;
        private Task ReceiverThread;
        /// <summary>
        /// This is created inside the receive loop, so it stays null until a loop has started.
        /// Until then Cancel and DisconnectTransport skip it through the null-conditional call.
        /// </summary>
        private CancellationTokenSource ReceiverCancellationTokenSource;

        protected AbstractNativeRfcommTransport()
        {
            if (Application.Context.GetSystemService(global::Android.Content.Context.BluetoothService) is BluetoothManager btManager)
            {
                BluetoothAdapter = btManager.Adapter;
            }
        }

        #region AbstractTransport overrides

        public override TransportType TransportType => TransportType.Rfcomm;

        protected override async Task<bool> SetupTransport(TimeSpan timeout, CancellationToken cancellationToken)
        {
            Logger.Debug(DEBUG_TAG, "Setting up transport!");
            // Checked before any connection work, so a cleared UUID fails at once instead of
            // reaching socket creation.
            if (ServiceUUID == null)
            {
                throw new SharedCoreException(SharedCoreErrorCode.MissingDataElement, "Missing RFCOMM service UUID");
            }

            // One guard covers the whole wait, so every retry and discovery round a subclass runs
            // counts against the same deadline.
            var timeoutGuard = new TimeoutGuard(timeout);

            RemoteSocket = await WaitForValidConnection(timeoutGuard);

            if (!timeoutGuard.HasTimedout())
            {
                // Take second attempt into consideration. Timeout may be within the valid time.
                if (RemoteSocket is { RemoteDevice: { }, IsConnected: true })
                {
                    Logger.Debug(DEBUG_TAG, "Got connection -- starting receiver thread...!");

                    Logger.Debug(DEBUG_TAG, $"Connected to remote device: {RemoteSocket.RemoteDevice.Address}");
                    RemoteDeviceAddress = RemoteSocket.RemoteDevice.Address.GetValue();
                    RemoteDeviceName = RemoteSocket.RemoteDevice.Name.GetValue();

                    // Reset before starting the loop so a signal left from an earlier session
                    // cannot count as this loop's start or end.
                    ReceiverThreadStarted.Reset();
                    DisconnectionFinished.Reset();
                    // LongRunning asks the scheduler for a dedicated thread, because the loop
                    // blocks on socket reads for the whole session.
                    ReceiverThread = new Task(async () => await WaitForData(), TaskCreationOptions.LongRunning);
                    ReceiverThread.Start();

                    // The variable is true when the 5-second wait returned without the start
                    // signal. The negated value returned below is therefore true only when the
                    // loop reported that it started.
                    var didStartReceiverThread =
                        await Task.Run(() => ReceiverThreadStarted.WaitOne(TimeSpan.FromSeconds(5)) == false);

                    return !didStartReceiverThread;
                }
            }

            Logger.Debug(DEBUG_TAG, "Failed -- no valid connection :(");
            return false;
        }

        protected override async Task<bool> WriteTransportData(byte[] data)
        {
            // A write needs both Connected, which only the receive loop sets, and a live socket
            // with an output stream. If either is missing the write is refused and the three
            // values are logged.
            if (Connected)
            {
                if (RemoteSocket?.OutputStream != null && RemoteSocket.IsConnected)
                {
                    Logger.Debug(DEBUG_TAG, "Writing data: {0}, Length: {1}", () => new object[] { ByteHelper.ByteArrayToString(data).MaskWithStars(), data.Length });
                    await RemoteSocket.OutputStream.WriteAsync(data, 0, data.Length);
                    return true;
                }
            }

            Logger.Warn(DEBUG_TAG,
                $"Unable to write to Transport. Connected: {Connected}, RemoteSocket.IsConnected: {RemoteSocket?.IsConnected}, RemoteSocket OutputStream exists: {RemoteSocket?.OutputStream != null}");
            return false;
        }

        private async Task DisconnectTransport(bool waitForDisconnect)
        {
            // The graceful path relies on the peer closing the link, which ends the read loop and
            // sets DisconnectionFinished. The wait's result is ignored, so after 30 seconds
            // cleanup carries on regardless.
            if (waitForDisconnect)
            {
                Logger.Debug(DEBUG_TAG, "Waiting for disconnection...");
                await Task.Run(() =>
                {
                    return DisconnectionFinished.WaitOne(TimeSpan.FromSeconds(30));
                });
            }
            else
            {
                Logger.Debug(DEBUG_TAG, "Don't wait for disconnect -- brute-force DIE!");
                // Just give the ack some time to gooooo...
                await Task.Delay(3000);

                // After the 3-second grace period, this requests cancellation of the token the
                // receive loop passes to every read.
                if (ReceiverThread != null)
                {
                    ReceiverCancellationTokenSource?.Cancel();
                    Logger.Debug(DEBUG_TAG, $"CleanUp: ReceiveThread Status: {ReceiverThread.Status}");
                }
            }
        }

        public override async Task<bool> Cleanup(bool forced = false)
        {
            Logger.Debug(DEBUG_TAG, $"Cleaning up transport (forced = {forced})");
            try
            {
                // Connected is true only while the receive loop runs, so a transport that never
                // connected skips the disconnect step.
                if (Connected)
                {
                    await DisconnectTransport(WaitForDisconnect);
                }

                await base.Cleanup(forced);

                // The streams are closed before the socket itself. The reference is then dropped,
                // so a later setup starts with a fresh socket from WaitForValidConnection.
                if (RemoteSocket != null)
                {
                    RemoteSocket.InputStream?.Close();
                    RemoteSocket.OutputStream?.Close();
                    RemoteSocket.Close();
                    RemoteSocket.Dispose();
                    RemoteSocket = null;
                }

                ReceiverThread = null;
                RemoteSocket = null;
                RemoteDeviceAddress = string.Empty;
                RemoteDeviceName = string.Empty;
            }
            catch (Exception e)
            {
                // The exception is logged and rethrown, so the peer address and name stay set if
                // closing fails partway.
                Logger.Error(DEBUG_TAG, $"Exception during Cleanup... {e}", e);
                throw;
            }

            Logger.Debug(DEBUG_TAG, "CleanUp Completed");
            return true;
        }

        public override bool Cancel()
        {
            Logger.Debug(DEBUG_TAG, "Cancelling the receiver cancellation token");
            // Cancels the receive loop's token before passing on to the base cancel.
            ReceiverCancellationTokenSource?.Cancel();
            return base.Cancel();
        }

        public override string GetRemoteAddress()
        {
            return RemoteDeviceAddress;
        }

        public override string GetRemoteName()
        {
            return RemoteDeviceName;
        }

        #endregion

        protected abstract Task<BluetoothSocket> WaitForValidConnection(TimeoutGuard timeoutGuard);

        private async Task WaitForData()
        {
            // Each read takes at most 1024 bytes, so a longer message reaches
            // ReceivedTransportData over several callbacks.
            var data = new byte[1024];
            Logger.Debug(DEBUG_TAG, "Listening for data from device: " + GetRemoteAddress());
            // Connected and the start signal are set before the first read, so SetupTransport
            // returns as soon as the loop begins, not when data arrives.
            Connected = true;
            ReceiverThreadStarted.Set();
            ReceiverCancellationTokenSource = new CancellationTokenSource();
            try
            {
                do
                {
                    // A fresh stream on each pass means every read is delivered as its own chunk;
                    // nothing is carried over between reads.
                    var stream = new System.IO.MemoryStream();
                    var cancellationToken = ReceiverCancellationTokenSource.Token;

                    if (RemoteSocket?.InputStream == null)
                    {
                        throw new InvalidOperationException(
                            $"Remote socket is null = {RemoteSocket == null}; InputStream is null = {RemoteSocket?.InputStream == null}");
                    }

                    Logger.Debug(DEBUG_TAG, "Starting new read from device...");
                    var length = await RemoteSocket.InputStream.ReadAsync(data, 0, data.Length, cancellationToken);
                    if (!cancellationToken.IsCancellationRequested)
                    {
                        Logger.Debug(DEBUG_TAG, "Received " + length + " bytes");
                        stream.Write(data, 0, length);
                        // A zero-byte read leaves the stream empty, so nothing is posted.
                        if (stream.Length > 0)
                        {
                            var remoteData = stream.ToArray();
                            if (Looper.MainLooper is null)
                            {
                                throw new InvalidOperationException(
                                    $"{nameof(Looper.MainLooper)} can not be null!");
                            }

                            // ReceivedTransportData runs on the main thread rather than this
                            // reader thread. The posted array is a ToArray copy, so reusing the
                            // shared buffer for the next read cannot alter it.
                            var handler = new Handler(Looper.MainLooper);
                            handler.Post(() => { ReceivedTransportData(remoteData); });
                        }
                    }
                    else
                    {
                        Logger.Debug(DEBUG_TAG,
                            "Recevier thread cancelled by cancellation token --------------------");
                    }
                } while (!IsCancelled);
            }
            catch (Exception e)
            {
                // A read that throws, for example because cleanup closed the socket, also ends the
                // loop. In every case execution continues to the lines below, which clear
                // Connected and signal DisconnectionFinished.
                Logger.Debug(DEBUG_TAG, $"Exception while waiting for data. Exception: {e.Message}");
            }

            Logger.Debug(DEBUG_TAG, "Stopped listening to device: " + GetRemoteAddress());
            Connected = false;
            DisconnectionFinished.Set();
        }
    }
}
