/*
 * Enumerates how a lock is woken, with None at 0x00 and Unknown at 0xFF.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;

namespace DalviDex.AssistedLiving.DigitalKey.Model
{
    public enum LockWakeUpType
    {
        None = 0x00,
        Knock = 0x01,
        Push = 0x02,
        Unknown = 0xFF
    }
}
