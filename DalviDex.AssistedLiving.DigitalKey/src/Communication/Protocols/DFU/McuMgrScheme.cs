/*
 * Transport schemes returned by GetScheme: plain BLE, CoAP over BLE, or CoAP over UDP.
 */
namespace DalviDex.AssistedLiving.DigitalKey.Communication.Protocols.DFU
{
    public enum McuMgrScheme
    {
        BLE,
        COAP_BLE,
        COAP_UDP
    }
}
