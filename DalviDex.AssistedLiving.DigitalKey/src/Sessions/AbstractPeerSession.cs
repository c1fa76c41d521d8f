/*
 * Builds a session around a single PeerCommunicator created on the given transport. It keeps the
 * transport so that Cancel stops both the communicator and the transport.
 */
using DalviDex.AssistedLiving.DigitalKey.Communication.Communicators;
using DalviDex.AssistedLiving.DigitalKey.Communication.Protocols;
using DalviDex.AssistedLiving.DigitalKey.Model;
using DalviDex.Bluetooth.Transport;
using SharedCore.Settings;
using SharedCore.Analytics;
using SharedCore.Logging;

namespace DalviDex.AssistedLiving.DigitalKey.Sessions
{
    internal abstract class AbstractPeerSession : AbstractCommunicatorSession
    {
        private readonly string DEBUG_TAG = nameof(AbstractPeerSession);
        
        /// <summary>
        /// Starts as Unknown until code in the assembly sets the role.
        /// </summary>
        internal PeerRoleType PeerRole { get; set; } = PeerRoleType.Unknown;

        protected AbstractPeerSession(AbstractTransport transport, ISettingsManager settings, IAnalytics analytics) : base(settings, analytics, new PeerCommunicator(transport: transport))
        {
            Logger.Debug(tag: DEBUG_TAG, cargo: $"Created!");
            Transport = transport;
        }

        protected AbstractTransport Transport { get; private set; } = null;

        /// <summary>
        /// Resolves because the key is the runtime type, and the constructor adds exactly a
        /// PeerCommunicator.
        /// </summary>
        internal PeerCommunicator Communicator => GetCommunicator<PeerCommunicator>();

        public override bool Cancel()
        {
            bool result = base.Cancel();

            // The transport is cancelled even if the base cancel failed; the result is true only
            // if both succeed.
            result &= Transport.Cancel();

            return result;
        }        
    }
}
