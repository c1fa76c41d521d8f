/*
 * Links a lock to a location on the server and then records that link in the local model.
 * VerifyPreconditions runs the base checks and requires the server connection to report Connected.
 * ProcessRequest then asks the server to connect the lock, and only after the server reports
 * success does it update local data. It looks up the lock by LockId, stores one lock-to-client
 * holder mapping, and saves the lock with Disconnected cleared. Failures surface as exceptions
 * rather than through the response.
 */
namespace DalviDex.AssistedLiving.DigitalKey.Request
{
    using System;
    using System.Collections.Generic;
    using System.Threading.Tasks;

    using DalviDex.AssistedLiving.DigitalKey.Exceptions;
    using DalviDex.AssistedLiving.DigitalKey.Model;
    using DalviDex.AssistedLiving.DigitalKey.Response;
    using DalviDex.AssistedLiving.DigitalKey.Server;
    using DalviDex.AssistedLiving.Request;

    using SharedCore.Exceptions;
    using SharedCore.Logging;

    public class ConnectLockToClientRequest : AbstractLoggedInRequest<ConnectLockToClientResponse, IDigitalKeySupportedCore>
    {
        private const string DEBUG_TAG = "ConnectLockToClientRequest";

        /// <summary>
        /// Object id of the lock, used both for the server call and for the local lookup, so both
        /// must refer to the same id; defaults to empty instead of null.
        /// </summary>
        public string LockId { get; set; } = string.Empty;

        /// <summary>
        /// Client to link; sent as an int to the server and stored as its decimal string in the
        /// mapping.
        /// </summary>
        public int ClientId { get; set; }

        protected override async Task VerifyPreconditions()
        {
            // The base checks run first, so their failures take precedence over the connection
            // check below.
            await base.VerifyPreconditions();

            // Make sure we have a valid connection to the server.
            SharedCore.Server.ServerConnectionState connection = await this.Core.ConnectionStatus.GetConnectionStatus<ServerConnection>(true);

            if (connection != SharedCore.Server.ServerConnectionState.Connected)
            {
                throw new SharedCoreException(SharedCore.Exceptions.SharedCoreErrorCode.NoServerConnection);
            }
        }

        protected override async Task<ConnectLockToClientResponse> ProcessRequest()
        {
            Logger.Debug(DEBUG_TAG, $"{DEBUG_TAG}", nameof(ProcessRequest));

            // First; make sure that the lock can be connected successfully.
            bool lockConnected = await this.Core.DigitalKeyManager.Server.ConnectLockToClient(this.LockId, this.ClientId);

            // A false result stops the request before any local data is touched.
            if (!lockConnected)
            {
                throw new SharedCoreException(SharedCore.Exceptions.SharedCoreErrorCode.ActionFailed);
            }

            Model.Lock? modifiedLock = await this.Core.DigitalKeyManager.Model.GetLockByObjectId(this.LockId);

            // The server has already made the connection at this point, so this exception leaves
            // the local model without the new mapping.
            if (modifiedLock == null)
            {
                throw new DigitalKeyException(DigitalKeyErrorCode.MissingLock);
            }

            // Exactly one mapping is built; for example, ClientId 42 becomes holder id "42".
            List<RenritoObjectRenritoObjectHolderMapping> newMappingList = new List<RenritoObjectRenritoObjectHolderMapping>
            {
                new RenritoObjectRenritoObjectHolderMapping()
                {
                    RenritoObjectId = modifiedLock.ObjectId,
                    RenritoObjectType = RenritoObjectType.Lock,
                    RenritoObjectHolderId = this.ClientId.ToString(),
                    RenritoObjectHolderType = DalviDex.AssistedLiving.Model.RenritoObjectHolderType.Client,
                }
            };
            // The mapping is saved before the lock, so if StoreLock fails the mapping stays stored
            // while the lock's stored Disconnected value is unchanged.
            await this.Core.DigitalKeyManager.Model.StoreRenritoObjectHolderRelationsToRenritoObjects(newMappingList);

            modifiedLock.Disconnected = false;
            await this.Core.DigitalKeyManager.Model.StoreLock(modifiedLock);

            // The response carries no data; success is signalled by returning without an
            // exception.
            return new ConnectLockToClientResponse();
        }
    }
}
