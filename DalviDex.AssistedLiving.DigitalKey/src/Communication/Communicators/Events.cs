/*
 * Event argument types for a communicator connecting and disconnecting. The connect arguments
 * carry no data, and the disconnect arguments record whether the disconnect was forced.
 */
using System;

using SharedCore.Logging;
using DalviDex.AssistedLiving.DigitalKey.Communication.Protocols;

namespace DalviDex.AssistedLiving.DigitalKey.Communication.Communicators {
    internal class CommunicatorConnectedEventArgs : EventArgs {
        public CommunicatorConnectedEventArgs() : base() {
        }
    }

    internal class CommunicatorDisconnectedEventArgs : EventArgs {
        internal Boolean Forced {
            get;
            set;
        }

        public CommunicatorDisconnectedEventArgs() : base() {
        }
    }
}
