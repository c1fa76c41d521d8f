namespace DalviDex.AssistedLiving.DigitalKey.Communication.Protocols.DFU.DFU
{
    /// <summary>
    /// States are listed in step order; NONE is 0, the state before any step.
    /// </summary>
    public enum State
    {
        NONE,
        VALIDATE, //erase secondary sp
        UPLOAD, //write image to secondary slot
        TEST, //request device testing on next reset
        RESET, //reset device
        CONFIRM
    }
}
