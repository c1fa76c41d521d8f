/*
 * Enumerates lock transport kinds with explicit byte-range values and uses 0xFF for Unknown.
 */
using System;
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;

namespace DalviDex.AssistedLiving.DigitalKey.Model
{
    public enum LockTransportType
    {
        Classic = 0x00, 
        BLE = 0x01,
        /// <summary>
        /// Obsolete makes any use raise a warning, while the 0x02 value stays taken.
        /// </summary>
        [Obsolete("DualMode dont exists and should not be used")]
        DualMode = 0x02,
        MixedMode = 0x03,
        BT5 = 0x04, 
        Unknown = 0xFF
    }
}
