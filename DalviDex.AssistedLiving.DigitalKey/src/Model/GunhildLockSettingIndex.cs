/*
 * Setting indexes stored as ushort; the values 7, 19 and 100 are not sequential.
 */
namespace DalviDex.AssistedLiving.DigitalKey.Model
{
    enum GunhildLockSettingIndex : ushort
    {
        ReleaseRotationPercentIndex = 100, // 0~90
        BLETransmitStrength = 7,
        LatchBoltHoldTime = 19
    }
}
