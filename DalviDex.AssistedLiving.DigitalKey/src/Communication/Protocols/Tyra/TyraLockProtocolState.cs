namespace DalviDex.AssistedLiving.DigitalKey.Communication.Protocols.Tyra
{
    /// <summary>
    /// IDLE is 0, the value when unset; values match GunhildLockProtocolState.
    /// </summary>
    enum TyraLockProtocolState
    {
        IDLE = 0,
        PENDING_RESPONSE = 1,
        SUCCESS = 2,
        FAILED = 3,
        TIMEOUT = 4
    }
}
