namespace DalviDex.AssistedLiving.DigitalKey.Communication.Protocols.DFU.Exceptions
{
    /// <summary>
    /// A packet is longer than the connection can carry in one write.
    /// </summary>
    public class InsufficientMtuException : McuMgrException
    {
        public InsufficientMtuException(int payloadLength, int mtu)
            : base($"Payload ({payloadLength} bytes) too long for MTU: {mtu}")
        {
            PayloadLength = payloadLength;
            Mtu = mtu;
        }

        public int PayloadLength { get; }

        /// <summary>
        /// The usable size of one write.
        /// </summary>
        public int Mtu { get; }
    }
}
