/*
 * Holds absolute byte offsets into a lock information buffer. The gap to the next offset gives
 * each field's width. For example, BackendTimeStamp at 8 leaves four bytes before Temperature at
 * 12, and Temperature leaves two bytes before LockCurrentMaxValue at 14.
 */
using System;

namespace DalviDex.AssistedLiving.DigitalKey.Model
{
    struct TyraLockInformationPosition {
        internal const int Version = 0;
        internal const int BatteryBefore = 1;
        internal const int BatteryAfter = 2;
        internal const int BatteryManual = 3;
        internal const int LockType = 4;
        internal const int DoorType = 5;
        internal const int Distance = 6;
        internal const int PulseCountErrrors = 7;
        internal const int BackendTimeStamp = 8;
        internal const int Temperature = 12;
        internal const int LockCurrentMaxValue = 14;
        /// <summary>
        /// The three B3Fota values at 15, 19 and 23 are four bytes apart. The status that follows
        /// at 27 takes one byte before MtrEffect at 28.
        /// </summary>
        internal const int B3FotaSyncId = 15;
        internal const int B3FotaFirmwareOffset = 19;
        internal const int B3FotaFirmwareLength = 23;
        internal const int B3FotaStatus = 27;
        internal const int MtrEffect = 28;
        internal const int BattResistance = 32;
        internal const int CRC = 34;
    }
}
