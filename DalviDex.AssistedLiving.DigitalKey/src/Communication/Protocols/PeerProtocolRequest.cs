namespace DalviDex.AssistedLiving.DigitalKey.Communication.Protocols
{
    /// <summary>
    /// CONNECTED_INQUIRY (0, the default) also marks that no request is pending.
    /// </summary>
    enum PeerProtocolRequest
    {
        CONNECTED_INQUIRY = 0,
        WHOAMI = 1
    }
}
