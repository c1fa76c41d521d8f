namespace DalviDex.AssistedLiving.DigitalKey.Communication.Protocols.Gunhild
{
    /// <summary>
    /// Upstreamed packet from BLE Device.
    /// </summary>
    internal class GunhildLockProtocolReceivedAsyncEventArgs : GunhildLockProtocolReceivedRequestEventArgs
    {
        /// <summary>
        /// Gets or sets the upstream packet payload error code.
        /// </summary>
        public GunhildLockProtocolErrorCode ErrorCode { get; set; }
    }
}
