using DalviDex.AssistedLiving.DigitalKey.Communication.Protocols.DFU.Response;
using DalviDex.AssistedLiving.DigitalKey.Communication.Protocols.DFU.Transport;

namespace DalviDex.AssistedLiving.DigitalKey.Communication.Protocols.DFU.Managers
{
    /// <summary>
    /// Commands of the basic (Zephyr) group.
    /// </summary>
    public class BasicManager : McuMgrManager
    {
        private const int ID_ERASE_STORAGE = 0;

        public BasicManager(IMcuMgrTransport transport) : base(GROUP_BASIC, transport)
        {
        }

        /// <summary>
        /// Erases the settings storage of the device.
        /// </summary>
        public void EraseStorage(IMcuMgrCallback<McuMgrResponse> callback)
        {
            Send(OP_WRITE, ID_ERASE_STORAGE, null, callback);
        }
    }
}
