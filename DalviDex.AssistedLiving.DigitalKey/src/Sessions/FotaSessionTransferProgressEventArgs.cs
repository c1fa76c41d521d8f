using System;

namespace DalviDex.AssistedLiving.DigitalKey.Sessions
{
    /// <summary>
    /// Event args containing information about task progress.
    /// </summary>
    internal class FotaSessionTransferProgressEventArgs : EventArgs
    {
        /// <summary>
        /// Create a new instance of the task progress event arguments.
        /// </summary>
        internal FotaSessionTransferProgressEventArgs(int bytesTotal, int bytesTransfered, int percentComplete, TimeSpan estimatedTimeRemaining)
        {
            // The values are stored without checking, so percentComplete is not checked against
            // the byte counts.
            BytesTotal = bytesTotal;
            BytesTransfered = bytesTransfered;
            PercentComplete = percentComplete;
            EstimatedTimeRemaining = estimatedTimeRemaining;
        }

        public int BytesTotal { get; }
        public int BytesTransfered { get; }
        public int PercentComplete { get; }
        /// <summary>
        /// Set by the sender; this class does not compute it.
        /// </summary>
        public TimeSpan EstimatedTimeRemaining { get; }
    }
}
