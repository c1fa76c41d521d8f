namespace DalviDex.AssistedLiving.DigitalKey.Communication.Protocols.Tyra
{
    /// <summary>
    /// Gives a message's direction: REQUEST is 0 and RESPONSE is 1.
    /// </summary>
    enum TyraLockProtocolType
    {
        REQUEST = 0,
        RESPONSE = 1
    }
}
