/*
 * Disconnects a lock, allowed only when the base logged-in checks pass and the server connection
 * is Connected. Processing asks the server to disconnect the lock, loads the local lock by LockId,
 * removes its object-holder relations, then stores it marked disconnected as a ClientLock.
 * AbstractException failures are logged as warnings and rethrown unchanged; any other exception is
 * logged as an error and rethrown as a DigitalKeyException with code Unknown.
 */
using System;
using System.Threading.Tasks;

using SharedCore.Server;
using SharedCore.Request;
using SharedCore.Logging;
using SharedCore.Exceptions;
using DalviDex.AssistedLiving.Request;
using DalviDex.AssistedLiving.Response;
using DalviDex.AssistedLiving.DigitalKey.Model;
using DalviDex.AssistedLiving.DigitalKey.Server;
using DalviDex.AssistedLiving.DigitalKey.Response;
using DalviDex.AssistedLiving.DigitalKey.Exceptions;

namespace DalviDex.AssistedLiving.DigitalKey.Request
{
    public class DisconnectLockRequest : AbstractLoggedInRequest<DisconnectLockResponse, IDigitalKeySupportedCore>
    {
        private const string DEBUG_TAG = "DisconnectLockRequest";

        /// <summary>
        /// Object id of the lock, used for the server call, the local lookup, the relation removal
        /// and the log messages.
        /// </summary>
        public string LockId { get; set; } = string.Empty;

        protected override async Task VerifyPreconditions()
        {
            await base.VerifyPreconditions();

            // Any state other than Connected fails the request, not only an explicit disconnect.
            ServerConnectionState serverConnectionState = await Core.ConnectionStatus.GetConnectionStatus<ServerConnection>(true);

            if (serverConnectionState != ServerConnectionState.Connected)
            {
                throw new SharedCoreException(SharedCore.Exceptions.SharedCoreErrorCode.OperationNotAllowedWhenDisconnected);
            }
        }

        protected override async Task<DisconnectLockResponse> ProcessRequest()
        {
            Logger.Debug(DEBUG_TAG, "Disconnect lock requested");

            try
            {
                // Disconnect lock on server
                bool success = await Core.DigitalKeyManager.Server.DisconnectLock(LockId);

                // A false result from the server fails the request before any local data is
                // touched.
                if (!success)
                {
                    throw new SharedCoreException(SharedCore.Exceptions.SharedCoreErrorCode.OperationFailedOnServer);
                }

                // Mark local entry as disconnected
                Model.Lock? modifiedLock = await Core.DigitalKeyManager.Model.GetLockByObjectId(LockId);

                // The server has already disconnected the lock by now, yet a missing local entry
                // still fails the request with MissingLock.
                if (modifiedLock == null)
                {
                    throw new DigitalKeyException(DigitalKeyErrorCode.MissingLock);
                }

                // Early remove all relations to lock to prevent any unnecessary data exchange after the lock is disconnected
                await Core.DigitalKeyManager.Model.RemoveAllRenritoObjectHolderRelationsToDisconnectedLock(LockId);

                modifiedLock.Disconnected = true;
                modifiedLock.Category = Model.LockCategoryType.ClientLock;

                await Core.DigitalKeyManager.Model.StoreLock(modifiedLock);

                return new DisconnectLockResponse();
            }
            catch (AbstractException abstractException)
            {
                // The bare throw keeps the original exception type and error code for the caller.
                Logger.Warn(DEBUG_TAG, $"Failed disconnecting lock with LockId {LockId}. Message: {abstractException.Message}");

                throw;
            }
            catch (Exception ex)
            {
                // Any other exception is passed into a new DigitalKeyException with code Unknown.
                Logger.Error(DEBUG_TAG, $"Unhandled exception when disconnecting lock with LockId {LockId}. Message: {ex}", ex);

                throw new DigitalKeyException(DigitalKeyErrorCode.Unknown, ex);
            }
        }
    }
}
