using Newtonsoft.Json;
using SharedCore.Model;

namespace DalviDex.AssistedLiving.DigitalKey.Model
{
    /// <summary>
    /// This class represents an encrypted passthru that can be used when performing maintenance without internet connectivity.
    /// </summary>
    class OfflinePassthru : IdentifiableObject
    {
        /// <summary>
        /// Identifier of the lock this passthru belongs to; empty until assigned.
        /// </summary>
        public string LockId { get; set; } = string.Empty;

        /// <summary>
        /// Encrypted passthru payload, kept as a string and empty by default.
        /// </summary>
        public string Content { get; set; } = string.Empty;
    }
}
