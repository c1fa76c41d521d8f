/*
 * Byte offsets into the Gunhild lock information. Most are two apart, LockType and DoorType are
 * one apart, and Distance, TSServer and PowerConsumption are four apart.
 */
namespace DalviDex.AssistedLiving.DigitalKey.Model
{
    enum GunhildLockInformationPositions
    {
        Version = 0,
        Voltage = 2,
        VoltageWithLoad = 4,
        BatteryRun = 6,
        CurrentRun = 8,
        LockType = 10,
        DoorType = 11,
        Distance = 12,
        TSServer = 16,
        PowerConsumption = 20,
        Temperature = 24,
        PulseCounterFailed = 26
    }
}
