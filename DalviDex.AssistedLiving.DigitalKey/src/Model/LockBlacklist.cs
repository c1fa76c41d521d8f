/*
 * Public type whose version, lock id and content can be read and set only inside this assembly.
 */
using SharedCore.Model;

namespace DalviDex.AssistedLiving.DigitalKey.Model
{
    public class LockBlacklist : IdentifiableObject
    {
        internal int Version { get; set; }

        internal string LockId { get; set; } = string.Empty;

        internal string Content { get; set; } = string.Empty;
    }
}
