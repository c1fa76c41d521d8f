using System;

namespace DalviDex.AssistedLiving.DigitalKey.Request
{
    /// <summary>
    /// Carries the transfer percentage and the estimated time left of an over-the-air firmware
    /// transfer for progress listeners.
    /// </summary>
    public class FotaTransferRequestProgressEventArgs : EventArgs
    {
        public int Progress { get; }
        public TimeSpan TotalETA { get; }
        public FotaTransferRequestProgressEventArgs(int progress, TimeSpan totalETA)
        {
            Progress = progress;
            TotalETA = totalETA;
        }
    }
}
