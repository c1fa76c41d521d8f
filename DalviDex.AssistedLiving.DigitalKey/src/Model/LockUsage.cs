/*
 * Enumerates what a lock is fitted to, with fixed values 0 to 2.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;

namespace DalviDex.AssistedLiving.DigitalKey.Model
{
    public enum LockUsage
    {
        Door = 0,
        MedicineCabinet = 1,
        KeySafe = 2
    }
}
