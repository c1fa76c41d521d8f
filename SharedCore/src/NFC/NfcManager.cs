using System;
using System.Threading;
using System.Threading.Tasks;
using SharedCore.Logging;
using Xamarin.Forms;

namespace SharedCore.NFC
{
    /// <summary>
    /// An NFC tag that was read.
    /// </summary>
    public class NfcScannedTag
    {
        /// <summary>
        /// The tag's id as hex digits.
        /// </summary>
        public string Id { get; set; } = string.Empty;

        /// <summary>
        /// The URI the tag holds (NDEF), if any.
        /// </summary>
        public Uri Uri { get; set; }
    }

    /// <summary>
    /// The platform's NFC reader; it reports every tag it reads.
    /// </summary>
    public interface INativeNfcManager
    {
        bool IsAvailable { get; }

        bool IsEnabled { get; }

        event EventHandler<NfcScannedTag> TagScanned;
    }

    /// <summary>
    /// Hands read tags on: to a waiting precision scan when there is one, otherwise (when
    /// background scanning is on) to the MainNFCScan listeners.
    /// </summary>
    public class NfcManager
    {
        private const string DEBUG_TAG = nameof(NfcManager);

        private readonly object scanLock = new object();
        private INativeNfcManager nativeNfcManager;
        private TaskCompletionSource<NfcScannedTag> precisionScan;
        private int backgroundScansRunning;

        public delegate Task NfcScanHandler(NfcScannedTag tag);

        /// <summary>
        /// A tag read while background scanning is on.
        /// </summary>
        public event NfcScanHandler MainNFCScan;

        /// <summary>
        /// A tag was read while the previous one was still being handled.
        /// </summary>
        public event EventHandler NfcScanOngoingRequest;

        private INativeNfcManager Native
        {
            get
            {
                if (nativeNfcManager == null)
                {
                    nativeNfcManager = DependencyService.Get<INativeNfcManager>();
                    if (nativeNfcManager != null)
                    {
                        nativeNfcManager.TagScanned += (sender, tag) => OnTagScanned(tag).ContinueWith(
                            t => Logger.Error(DEBUG_TAG, $"Handling of NFC tag failed: {t.Exception}", t.Exception),
                            TaskContinuationOptions.OnlyOnFaulted);
                    }
                }
                return nativeNfcManager;
            }
        }

        /// <summary>
        /// The device has an NFC reader.
        /// </summary>
        public bool IsAvailable => Native?.IsAvailable ?? false;

        /// <summary>
        /// The NFC reader is switched on.
        /// </summary>
        public bool IsEnabled => Native?.IsEnabled ?? false;

        /// <summary>
        /// The app wants tags at all.
        /// </summary>
        public bool IsActivated { get; set; }

        /// <summary>
        /// Tags read outside a precision scan go to MainNFCScan; switching it on connects to the
        /// native reader, so a tag can come before any precision scan has run.
        /// </summary>
        public bool IsBackgroundNFCScanActivated
        {
            get => isBackgroundNFCScanActivated;
            set
            {
                isBackgroundNFCScanActivated = value;
                if (value)
                {
                    _ = Native;
                }
            }
        }

        private bool isBackgroundNFCScanActivated;

        /// <summary>
        /// Waits for the next tag (for a precision scan) until the timeout or cancellation; null
        /// when none came.
        /// </summary>
        public async Task<NfcScannedTag> WaitForTag(TimeSpan timeout, CancellationToken cancellationToken)
        {
            _ = Native;
            TaskCompletionSource<NfcScannedTag> scan = new TaskCompletionSource<NfcScannedTag>(TaskCreationOptions.RunContinuationsAsynchronously);
            lock (scanLock)
            {
                precisionScan?.TrySetResult(null);
                precisionScan = scan;
            }

            using (cancellationToken.Register(() => scan.TrySetResult(null)))
            {
                Task finished = await Task.WhenAny(scan.Task, Task.Delay(timeout, CancellationToken.None));
                lock (scanLock)
                {
                    if (precisionScan == scan)
                    {
                        precisionScan = null;
                    }
                }
                return finished == scan.Task ? scan.Task.Result : null;
            }
        }

        /// <summary>
        /// Handles a tag the platform read.
        /// </summary>
        public async Task OnTagScanned(NfcScannedTag tag)
        {
            Logger.Debug(DEBUG_TAG, $"Tag scanned: {tag?.Id}");

            TaskCompletionSource<NfcScannedTag> scan;
            lock (scanLock)
            {
                scan = precisionScan;
                precisionScan = null;
            }

            if (scan != null)
            {
                scan.TrySetResult(tag);
                return;
            }

            if (!IsActivated || !IsBackgroundNFCScanActivated || MainNFCScan == null)
            {
                Logger.Debug(DEBUG_TAG, "Tag ignored, background scanning is off");
                return;
            }

            if (Interlocked.Increment(ref backgroundScansRunning) > 1)
            {
                Interlocked.Decrement(ref backgroundScansRunning);
                NfcScanOngoingRequest?.Invoke(this, EventArgs.Empty);
                return;
            }

            try
            {
                foreach (NfcScanHandler handler in MainNFCScan.GetInvocationList())
                {
                    await handler(tag);
                }
            }
            finally
            {
                Interlocked.Decrement(ref backgroundScansRunning);
            }
        }
    }
}
