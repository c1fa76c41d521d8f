/*
 * What a firmware file contains. The unnumbered members get 1 and 2, and Unknown is 3.
 */
namespace DalviDex.AssistedLiving.DigitalKey.Model
{
    public enum FirmwareContentType
    {
        Firmware = 0,
        BootloaderBundledFirmware,
        BootloaderOnly,
        Unknown = 3
    }
}
