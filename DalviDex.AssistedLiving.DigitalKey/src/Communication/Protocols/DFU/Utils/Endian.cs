/*
 * Byte-order selector: little-endian or big-endian.
 */
namespace DalviDex.AssistedLiving.DigitalKey.Communication.Protocols.DFU.Utils
{
    public enum Endian
    {
        LITTLE,
        BIG
    }
}
