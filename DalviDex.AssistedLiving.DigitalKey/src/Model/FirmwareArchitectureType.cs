/*
 * Firmware target architecture. Numbering starts at 1, so 0 names no member.
 */
namespace DalviDex.AssistedLiving.DigitalKey.Model
{
    public enum FirmwareArchitectureType
    {
        Arm = 1,
        Pic = 2
    }
}
