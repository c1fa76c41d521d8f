/*
 * Holds absolute byte offsets into a parameter buffer. Most fields take one byte, and wider fields
 * show up as gaps. BLEAdvertiseInterval at 9 and ReversePulseLength at 18 each span two bytes, and
 * EngineGearing at 24 spans two bytes before CRC at 26.
 */
using System;

namespace DalviDex.AssistedLiving.DigitalKey.Model
{
    struct TyraParameterPositions
    {
        internal const int Version = 0;
        internal const int LockSmithVersion = 1;
        internal const int BrakePWMValue = 2;
        internal const int BrakePWMLimit = 3;
        internal const int SaveCurves = 4;
        internal const int EcoMode = 5;
        internal const int MotorCurrentMax = 6;
        internal const int MotorCurrentCnt = 7;
        internal const int SnappHoldTime = 8;
        internal const int BLEAdvertiseInterval = 9;
        internal const int MicSensitivity = 11;
        internal const int NumberOfKnocks = 12;
        internal const int KnockOnOff = 13;
        internal const int BatteryPowered = 14;
        internal const int BatteryType = 15;
        internal const int BLERange = 16;
        internal const int MaxReleasePWM = 17;
        internal const int ReversePulseLength = 18;
        internal const int ReverseBeforeLocking = 20;
        internal const int Assa2500 = 21;
        internal const int PWMValue = 22;
        internal const int BatteryPassivation = 23;
        internal const int EngineGearing = 24;
        /// <summary>
        /// Offsets are plain constants, so adding a field before CRC also means moving CRC and
        /// every later offset by hand.
        /// </summary>
        internal const int CRC = 26;
    }
}
