using DalviDex.AssistedLiving.DigitalKey.Communication.Protocols.DFU.Response;
using DalviDex.AssistedLiving.DigitalKey.Communication.Protocols.DFU.Transport;

namespace DalviDex.AssistedLiving.DigitalKey.Communication.Protocols.DFU.Managers
{
    /// <summary>
    /// Commands of the default (OS) group.
    /// </summary>
    public class DefaultManager : McuMgrManager
    {
        private const int ID_RESET = 5;

        public DefaultManager(IMcuMgrTransport transport) : base(GROUP_DEFAULT, transport)
        {
        }

        /// <summary>
        /// Resets (reboots) the device; the device disconnects after answering.
        /// </summary>
        public McuMgrResponse Reset()
        {
            return Send<McuMgrResponse>(OP_WRITE, ID_RESET, null);
        }

        public void Reset(IMcuMgrCallback<McuMgrResponse> callback)
        {
            Send(OP_WRITE, ID_RESET, null, callback);
        }
    }
}
