/*
 * Carries one discovery result: signal strength, the found object (nullable), its serial number
 * and address, settable only within this assembly.
 */
using System;
using DalviDex.AssistedLiving.DigitalKey.Model;

namespace DalviDex.AssistedLiving.DigitalKey.Request
{
    public class DiscoveredObjectEventArgs<T> : EventArgs
        where T : RenritoObject
    {
        public int RSSI { get; internal set; }

        public T? Object { get; internal set; }

        public string SerialNumber { get; internal set; } = string.Empty;

        public string Address { get; internal set; } = string.Empty;
    }
}
