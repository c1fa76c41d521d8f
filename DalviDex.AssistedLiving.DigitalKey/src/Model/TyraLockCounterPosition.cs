/*
 * Holds byte offsets into a counter buffer. A version byte sits at 0, then eight counters start
 * two bytes apart, from 1 to 15. The spacing leaves two bytes for each counter.
 */
using System;

namespace DalviDex.AssistedLiving.DigitalKey.Model
{
    struct TyraLockCounterPosition
    {
        internal const int Version = 0;
        internal const int UnlockCounter = 1;
        internal const int LockCounter = 3;
        internal const int StartCounter = 5;
        internal const int WatchdogCounter = 7;
        internal const int BLEConnectionCounter = 9;
        internal const int BTConnectionCounter = 11;
        internal const int KnockWakeupCounter = 13;
        internal const int BatteryMeasureCounter = 15;
    }
}
