
namespace DalviDex.AssistedLiving.DigitalKey.Response
{
    /// <summary>
    /// Holds the file the Gunhild lock log was written to.
    /// </summary>
    public class LockGunhildReadLogsResponse : AbstractLockSessionResponse
    {
        /// <summary>
        /// Path of the file the lock log was written to; empty when nothing was read.
        /// </summary>
        public string FilePath { get; set; } = string.Empty;
    }
}
