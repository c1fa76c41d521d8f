/*
 * Event data carrying a battery value and a count measured against a maximum count.
 */
using System;

namespace DalviDex.AssistedLiving.DigitalKey.Sessions.Tyra
{
    public class DepassivationProgressEventArgs : EventArgs
    {
        public int CurrentBatteryValue { get; set; }
        public int Count { get; set; }
        public int MaxCount { get; set; }
    }
}
