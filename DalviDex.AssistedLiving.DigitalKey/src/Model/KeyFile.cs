/*
 * Data record holding a version, the id of a lock and string content, with identity from its base.
 */
using SharedCore.Model;

namespace DalviDex.AssistedLiving.DigitalKey.Model
{
    internal class KeyFile : IdentifiableObject
    {
        public int Version { get; set; }

        public string LockId { get; set; } = string.Empty;

        public string Content { get; set; } = string.Empty;
    }
}
