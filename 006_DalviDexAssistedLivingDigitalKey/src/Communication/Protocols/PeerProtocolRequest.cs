namespace DalviDex.AssistedLiving.DigitalKey.Communication.Protocols
{
    /// <summary>
    /// No member has value 0, so default(PeerProtocolRequest) is not a named request.
    /// </summary>
    enum PeerProtocolRequest
    {
        WHOAMI = 1
    }
}
