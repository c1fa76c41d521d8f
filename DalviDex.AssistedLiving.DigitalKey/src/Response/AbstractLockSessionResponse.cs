using System;
using SharedCore.Response;

namespace DalviDex.AssistedLiving.DigitalKey.Response
{
    /// <summary>
    /// Base reply of every request that runs a Bluetooth session with a lock. Also used as is when a session has nothing else to return.
    /// </summary>
    public class AbstractLockSessionResponse : AbstractResponse
    {
        /// <summary>
        /// Time left before lock operations are blocked because of a critical lock battery; only
        /// meaningful when <see cref="ShowLockOperationBlockingWarning"/> is set.
        /// </summary>
        public TimeSpan TimeUntilLockOperationAreBlocked { get; set; }

        /// <summary>
        /// Set when the user should be warned that lock operations will soon be blocked.
        /// </summary>
        public bool ShowLockOperationBlockingWarning { get; set; }
    }
}
