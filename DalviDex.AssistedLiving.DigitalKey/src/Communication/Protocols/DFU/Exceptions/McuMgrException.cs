using System;

namespace DalviDex.AssistedLiving.DigitalKey.Communication.Protocols.DFU.Exceptions
{
    /// <summary>
    /// Failure of an McuMgr (SMP) request or transfer. A failure of the layer below (Bluetooth,
    /// timeout) is kept as the inner exception.
    /// </summary>
    public class McuMgrException : Exception
    {
        public McuMgrException()
        {
        }

        public McuMgrException(string message) : base(message)
        {
        }

        public McuMgrException(Exception innerException) : base(innerException?.Message, innerException)
        {
        }

        public McuMgrException(string message, Exception innerException) : base(message, innerException)
        {
        }
    }
}
