/*
 * Wraps an AugustLockProtocol created in the constructor and forwards connect, cleanup,
 * initialize, lock and unlock calls to it, logging each attempt first. Initialize logs the access
 * token and API key only in masked form through MaskWithStars, while Lock and Unlock log the
 * identifier as given. No method catches anything, so a failure from the protocol reaches the
 * caller unchanged through the returned task.
 */
using System.Threading.Tasks;

using SharedCore.Logging;
using SharedCore.Helpers;

using DalviDex.AssistedLiving.DigitalKey.Communication.Protocols;

namespace DalviDex.AssistedLiving.DigitalKey.Communication.Communicators {
    internal class AugustLockCommunicator : AbstractCommunicator<AugustLockProtocol> {
        private readonly string DEBUG_TAG = nameof(AugustLockCommunicator);

        public AugustLockCommunicator() : base(new AugustLockProtocol()) {
            Logger.Debug(DEBUG_TAG, "Created");
        }

        public override Task<bool> Connect(System.TimeSpan timeout) {
            Logger.Debug(DEBUG_TAG, "Connect");
            return base.Connect(timeout);
        }

        public override Task<bool> Cleanup(bool forced = false) {
            Logger.Debug(DEBUG_TAG, "Disconnect");
            return base.Cleanup(forced);
        }

        public async Task Initialize(string accessToken, string apiKey) {
            Logger.Debug(DEBUG_TAG, $"Attempting initialize with accessToken: {accessToken.MaskWithStars()}, API-key: {apiKey.MaskWithStars()}");
            await Protocol.Initialize(accessToken, apiKey);
        }

        public async Task Lock(string identifier) {
            Logger.Debug(DEBUG_TAG, $"Attempting lock with identifier: {identifier}");
            await Protocol.Lock(identifier);
        }

        public async Task Unlock(string identifier) {
            Logger.Debug(DEBUG_TAG, $"Atempting unlock with identifier: {identifier}");
            await Protocol.Unlock(identifier);
        }
    }
}
