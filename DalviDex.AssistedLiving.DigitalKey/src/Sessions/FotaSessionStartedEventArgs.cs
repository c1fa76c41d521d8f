using System;

namespace DalviDex.AssistedLiving.DigitalKey.Sessions
{
    /// <summary>
    /// Event args signalling that a firmware upgrade session has started.
    /// </summary>
    internal class FotaSessionStartedEventArgs : EventArgs
    {
        /// <summary>
        /// Create a new instance of the session started event arguments.
        /// </summary>
        public FotaSessionStartedEventArgs()
        {
        }
    }
}
