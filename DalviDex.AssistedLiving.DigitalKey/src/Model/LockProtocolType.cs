/*
 * Enumerates lock protocols with explicit byte-sized values, 0x00 to 0x03, and keeps Unknown at
 * 0xFF.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;

namespace DalviDex.AssistedLiving.DigitalKey.Model
{
    public enum LockProtocolType
    {
        Harald = 0x00,
        Tyra = 0x01,
        August = 0x02, 
        Gunhild = 0x03,
        Unknown = 0xFF
    }

}
