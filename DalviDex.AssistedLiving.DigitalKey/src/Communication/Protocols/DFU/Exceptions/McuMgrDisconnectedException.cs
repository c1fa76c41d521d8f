using System;

namespace DalviDex.AssistedLiving.DigitalKey.Communication.Protocols.DFU.Exceptions
{
    /// <summary>
    /// The connection to the device was lost or could not be made, so a request could not be sent.
    /// </summary>
    public class McuMgrDisconnectedException : McuMgrException
    {
        public McuMgrDisconnectedException() : base("Device has disconnected")
        {
        }

        public McuMgrDisconnectedException(Exception innerException) : base("Device has disconnected", innerException)
        {
        }
    }
}
