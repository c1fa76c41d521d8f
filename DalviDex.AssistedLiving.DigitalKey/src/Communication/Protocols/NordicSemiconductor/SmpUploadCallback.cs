/*
 * Turns callback-style firmware upload notifications into an awaitable result. Each final callback
 * sets one of three AutoResetEvents, and WaitForUpload waits on a pool thread for the first of
 * them. Progress callbacks are passed on to the SmpProtocol given at construction.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using SharedCore.Logging;
using DalviDex.AssistedLiving.DigitalKey.Communication.Protocols.DFU;
using DalviDex.AssistedLiving.DigitalKey.Communication.Protocols.DFU.Exceptions;
using DalviDex.AssistedLiving.DigitalKey.Communication.Protocols.DFU.Transfer;
using DalviDex.Bluetooth;

namespace DalviDex.AssistedLiving.DigitalKey.Communication.Protocols.NordicSemiconductor
{
    /// <summary>
    /// Callback for SMP (Simple Management Protocol) image upload.
    /// </summary>
    internal class SmpUploadCallback : IUploadCallback
    {
        private readonly SmpProtocol protocol;
        private readonly string DEBUG_TAG = "SmpUploadCallback";
        /// <summary>
        /// An AutoResetEvent keeps its signal until a wait consumes it, so a callback that fires
        /// before WaitForUpload starts is not lost.
        /// </summary>
        private readonly AutoResetEvent WaitForCompletetion = new AutoResetEvent(false);
        private readonly AutoResetEvent WaitForCancel = new AutoResetEvent(false);
        private readonly AutoResetEvent WaitForFail = new AutoResetEvent(false);
        /// <summary>
        /// OnUploadFailed sets this before signalling WaitForFail, so WaitForUpload can read it
        /// after waking.
        /// </summary>
        private McuMgrException failException = null;

        internal SmpUploadCallback(SmpProtocol protocol)
        {
            this.protocol = protocol;
        }


        internal async Task<bool> WaitForUpload()
        {
            var transferWaitHandles = new WaitHandle[] { WaitForCompletetion, WaitForCancel, WaitForFail };

            // WaitAny has no timeout and returns the index of the signalled handle in the array
            // above, or the lowest index if several are set.
            switch (await Task.Run(() => WaitHandle.WaitAny(transferWaitHandles)))
            {
                case 0:
                    Logger.Info(DEBUG_TAG, "Firmware transfer completed");
                    return true;

                case 1:
                    Logger.Info(DEBUG_TAG, "Firmware transfer cancelled");
                    return false;

                case 2:
                    // If the failure has an inner exception, that inner exception is rethrown so
                    // callers see the underlying error; a null failure leads to a generic
                    // BluetoothException whose message says NoException.
                    if(failException != null)
                    {
                        if(failException.InnerException != null)
                            throw failException.InnerException;
                        else
                            throw failException;
                    }
                    else
                    {
                        string msg = failException != null ? failException.Message : "NoException";
                        throw new BluetoothException("Unhandled bluetooth error during firmware upload. Message: " + msg);
                    }
            }

            return false;
        }


        public void OnUploadProgressChanged(int current, int total, long timestamp)
        {
            // The division is done in double, so a total of 0 gives infinity or NaN rather than an
            // exception.
            double percent = (current * 100.0D) / total;
            Logger.Debug(DEBUG_TAG, $"onUploadProgressChanged Percent: {percent}% bytesSent: {current} / {total} timestamp: {timestamp}");
            protocol.OnFirmwareUpgradeProgressChanged(new FirmwareUpgradeProgressChangedEventArgs(current, total, DFU.DFU.State.UPLOAD));
        }

        public void OnUploadFailed(McuMgrException error)
        {
            Logger.Error(DEBUG_TAG, "Firmware upload failed due to: " + error.Message, error);
            failException = error;
            WaitForFail.Set();
        }

        public void OnUploadCanceled()
        {
            Logger.Info(DEBUG_TAG, "Firmware upload canceled");
            WaitForCancel.Set();
        }

        public void OnUploadCompleted()
        {
            Logger.Info(DEBUG_TAG, "Firmware upload COMPLETED");
            WaitForCompletetion.Set();
        }
    }
}
