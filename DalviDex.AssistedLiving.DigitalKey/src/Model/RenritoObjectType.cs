/*
 * Enumerates object kinds, with None at 0 and Unknown at 255.
 */
namespace DalviDex.AssistedLiving.DigitalKey.Model
{
    public enum RenritoObjectType
    {
        None = 0,
        Lock = 1,
        NFC = 2,
        QRCode = 3,
        BluetoothTag = 4,
        Unknown = 255
    }
}
