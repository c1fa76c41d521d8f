using System;

namespace DalviDex.AssistedLiving.DigitalKey.Communication.Protocols.Gunhild
{
    /// <summary>
    /// Base for the upstream event arguments, which carry the status byte separately from Payload.
    /// </summary>
    internal class GunhildLockProtocolReceivedRequestEventArgs : EventArgs
    {
        /// <summary>
        /// Gets or sets the request or response initiate command. (in response will the 8th bit be toggled).
        /// </summary>
        public GunhildLockProtocolCommand Command { get; set; }

        /// <summary>
        /// Gets or sets the request or response data. (1 byte error code + payload if present).
        /// </summary>
        public byte[] Payload { get; set; } = new byte[0];
    }
}
