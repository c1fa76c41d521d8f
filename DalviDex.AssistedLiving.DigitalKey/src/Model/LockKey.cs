/*
 * Links a lock id with creation and expiry timestamps; all three members are visible only inside
 * the assembly.
 */
using System;
using SharedCore.Model;

namespace DalviDex.AssistedLiving.DigitalKey.Model
{
    public class LockKey : IdentifiableObject
    {
        internal DateTime AccessesCreatedAt { get; set; }
        internal DateTime AccessesExpiresAt { get; set; }

        internal string LockId { get; set; } = string.Empty;
    }
}
