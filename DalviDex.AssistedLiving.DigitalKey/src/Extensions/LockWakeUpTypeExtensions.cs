/*
 * Maps a lock wake-up type to its localized instruction text, taken from the shared resource
 * strings.
 */
using DalviDex.AssistedLiving.DigitalKey.Model;

namespace DalviDex.AssistedLiving.DigitalKey.Extensions
{
    /// <summary>
    /// This class contains extensions for LockWakeUpType
    /// </summary>
    public static class LockWakeUpTypeExtensions
    {
        public static string GetWakeUpDescription(this LockWakeUpType wakeUpType)
        {
            switch (wakeUpType)
            {
                case LockWakeUpType.Push:
                    return SharedResources.Resources.SharedResource.TextPushToWakeupDevice;
                case LockWakeUpType.Knock:
                    return SharedResources.Resources.SharedResource.TextKnockToWakeupDevice;
                // Any other wake-up type has no instruction text, so callers get an empty string
                // rather than null.
                default:
                    return string.Empty;

            }
        }
    }
}
