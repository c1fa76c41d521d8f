namespace DalviDex.AssistedLiving.DigitalKey.Communication.Protocols.DFU.Exceptions
{
    /// <summary>
    /// The device answered a request with a return code other than OK.
    /// </summary>
    public class McuMgrErrorException : McuMgrException
    {
        public McuMgrErrorException(McuMgrErrorCode code) : base($"Mcu Mgr Error: {code} ({code.Value()})")
        {
            Code = code;
        }

        /// <summary>
        /// The return code (rc) the device answered with.
        /// </summary>
        public McuMgrErrorCode Code { get; }
    }
}
