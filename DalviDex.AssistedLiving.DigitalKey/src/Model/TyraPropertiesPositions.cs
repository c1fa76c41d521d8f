/*
 * Unlike the other position types, this is an enum. Each member needs a cast to int before it can
 * index a buffer. The members run contiguously from 0 to 21, one index each.
 */
using System;

namespace DalviDex.AssistedLiving.DigitalKey.Model
{
    enum TyraPropertiesPositions
    {
        Version = 0,
        Protocols = 1,
        Transport = 2,
        SWMajor = 3,
        SWMinor = 4,
        SWRevision1 = 5,
        SWRevision2 = 6,
        BLERangeSupported = 7,
        /// <summary>
        /// A single index covers both MaxReleasePWM and ReversePulseLength.
        /// </summary>
        MaxReleasePWMAndReversePulseLength = 8,
        ReverseBeforeLockingSupported = 9,
        Assa2500Supported = 10,
        PWMValueSupported = 11,
        B3fotaSupported = 12,
        BootloaderMajor = 13,
        BootloaderMinor = 14,
        BootloaderRevision = 15,
        BatteryPassivation = 16,
        EngineGear = 17,
        ParamControlBytes = 18,
        EcoModeMax = 19,
        BatteyResistance = 20,
        MotorEffect = 21
    }
}
