using System;

namespace DalviDex.AssistedLiving.DigitalKey.Sessions
{
    /// <summary>
    /// Event args containing the result of a completed firmware transfer.
    /// </summary>
    internal class FotaSessionTransferCompleteEventArgs : EventArgs
    {
        /// <summary>
        /// Create a new instance of the transfer complete event arguments.
        /// </summary>
        public FotaSessionTransferCompleteEventArgs()
        {
        }

        /// <summary>
        /// Defaults to empty rather than null, so readers never see null unless a caller sets it.
        /// </summary>
        public string Firmware { get; set; } = string.Empty;
        /// <summary>
        /// Stays false unless it is set explicitly.
        /// </summary>
        public bool Result { get; set; }
    }
}
