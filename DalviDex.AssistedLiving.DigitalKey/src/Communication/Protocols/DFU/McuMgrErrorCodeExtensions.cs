/*
 * Exposes an McuMgrErrorCode as its underlying integer value through an extension method.
 */
namespace DalviDex.AssistedLiving.DigitalKey.Communication.Protocols.DFU
{
    public static class McuMgrErrorCodeExtensions
    {
        public static int Value(this McuMgrErrorCode mcuMgrErrorCode)
        {
            return (int)mcuMgrErrorCode;
        }
    }
}
