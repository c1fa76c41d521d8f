/*
 * Extension that reports whether an McuMgrScheme is one of the two CoAP schemes, over BLE or UDP.
 */
namespace DalviDex.AssistedLiving.DigitalKey.Communication.Protocols.DFU
{
    public static class McyMgrSchemeExtension
    {
        public static bool IsCoap(this McuMgrScheme mcuMgrScheme)
        {
            return mcuMgrScheme == McuMgrScheme.COAP_BLE || mcuMgrScheme == McuMgrScheme.COAP_UDP;
        }
    }
}
