/*
 * Runs a peer session between two devices in which the client learns its own device address.
 * Execute branches on the peer role. A client asks the communicator who it is and raises
 * FoundClientDeviceAddress with the answer, while a server only waits for the communicator to
 * disconnect. Setup shows a waiting message, and a failed setup reports that no friend was found.
 */
using System;
using System.Threading.Tasks;
using DalviDex.Bluetooth.Transport;
using SharedCore.Settings;
using SharedCore.Logging;
using DalviDex.AssistedLiving.DigitalKey.Authorization;
using SharedCore.Exceptions;
using DalviDex.AssistedLiving.DigitalKey.Communication.Communicators;
using Newtonsoft.Json.Linq;
using SharedResources.Resources;

namespace DalviDex.AssistedLiving.DigitalKey.Sessions
{
    internal class HelpFriendPeerSession :
        AbstractPeerSession
    {
        internal event EventHandler<FoundClientDeviceAddessEventArgs> FoundClientDeviceAddress;

        private readonly string DEBUG_TAG = "HelpFriendPeerSession";

        internal HelpFriendPeerSession(
            AbstractTransport transport,
            ISettingsManager settings,
            SharedCore.Analytics.IAnalytics analytics) :
            base(transport, settings, analytics)
        {
            Logger.Debug(DEBUG_TAG, "Created!");
            // Setup is tried once, with up to one minute for that attempt.
            SetupAttemptTimeout = TimeSpan.FromMinutes(1);
            NbrOfSetupAttempts = 1;
        }

        protected override async Task<bool> Execute()
        {
            Logger.Debug(DEBUG_TAG, "Executing!");

            switch (PeerRole)
            {
                case Model.PeerRoleType.Client:
                {
                    Logger.Debug(DEBUG_TAG, "As client, let's ask for our address...");
                    var clientDeviceAddress = await Communicator.WhoAmI();
                    Logger.Debug(DEBUG_TAG, "Client address found: " + clientDeviceAddress);
                    // The event is raised only when a handler is attached. With no handler, the
                    // address is only logged.
                    FoundClientDeviceAddress?.Invoke(this, new FoundClientDeviceAddessEventArgs(clientDeviceAddress));
                    break;
                }
                case Model.PeerRoleType.Server:
                {
                    Logger.Debug(DEBUG_TAG, "As server, let's just wait until the communicator is disconnected...");
                    // The server waits at most ten seconds. A timeout is logged and does not fail
                    // the session.
                    var didCleanup = await Communicator.AwaitCleanup(TimeSpan.FromSeconds(10));
                    if (!didCleanup)
                    {
                        Logger.Warn(DEBUG_TAG, "Timed out waiting for communicator to disconnect!");
                    }

                    break;
                }
                default:
                {
                    Logger.Warn(DEBUG_TAG, "Undefined Peer-role -- don't know how to behave...");
                    break;
                }
            }

            // Returns true for every role, including an undefined one, so the role alone never
            // makes this step fail.
            return true;
        }

        internal override Task SetSettingsUpStatus(bool isRetry, int nbrOfAttemptsLeft)
        {
            UpdateSessionStatus(SharedResource.TextWaitingForConnection);

            return Task.CompletedTask;
        }

        internal override void SetSetupFailedStatus()
        {
            UpdateSessionStatus(SharedResource.TextCouldNotFindAFriend, false);
        }
    }
}
