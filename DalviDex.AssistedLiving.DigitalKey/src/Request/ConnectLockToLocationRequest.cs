/*
 * Links a lock to a location on the server and then records that link in the local model.
 * VerifyPreconditions runs the base checks and requires the server connection to report Connected.
 * ProcessRequest first asks the server to connect the lock to LocationId, and only after a true
 * result does it change local data. It loads the lock by LockId, stores one lock-to-location
 * holder mapping, and saves the lock with Disconnected set to false. Every failure is raised as an
 * exception.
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

    public class ConnectLockToLocationRequest : AbstractLoggedInRequest<ConnectLockToLocationResponse, IDigitalKeySupportedCore>
    {
        private const string DEBUG_TAG = "ConnectLockToLocationRequest";

        /// <summary>
        /// Object id of the lock; the same value goes to the server call and to the local lookup.
        /// Defaults to empty instead of null.
        /// </summary>
        public string LockId { get; set; } = string.Empty;

        /// <summary>
        /// Location to link; passed as an int to the server and stored as its decimal string in the
        /// mapping.
        /// </summary>
        public int LocationId { get; set; }

        protected override async Task VerifyPreconditions()
        {
            // The base checks run before the connection check, so their errors are reported first.
            await base.VerifyPreconditions();

            // Make sure we have a valid connection to the server.
            SharedCore.Server.ServerConnectionState connection = await this.Core.ConnectionStatus.GetConnectionStatus<ServerConnection>(true);

            if (connection != SharedCore.Server.ServerConnectionState.Connected)
            {
                throw new SharedCoreException(SharedCore.Exceptions.SharedCoreErrorCode.NoServerConnection);
            }
        }

        protected override async Task<ConnectLockToLocationResponse> ProcessRequest()
        {
            Logger.Debug(DEBUG_TAG, "Connect lock to client requested; ", nameof(ProcessRequest));

            // First; make sure that the lock can be connected successfully.
            bool lockConnected = await this.Core.DigitalKeyManager.Server.ConnectLockToLocation(this.LockId, this.LocationId);

            // The server refused or failed the connection, so no local mapping or lock change is
            // made.
            if (!lockConnected)
            {
                throw new SharedCoreException(SharedCore.Exceptions.SharedCoreErrorCode.ActionFailed);
            }

            Model.Lock? modifiedLock = await this.Core.DigitalKeyManager.Model.GetLockByObjectId(this.LockId);

            // The server link already exists here, so throwing leaves the local model without the
            // location mapping.
            if (modifiedLock == null)
            {
                throw new DigitalKeyException(DigitalKeyErrorCode.MissingLock);
            }

            // The list holds one mapping; for example, LocationId 7 gives holder id "7" with
            // holder type Location.
            List<RenritoObjectRenritoObjectHolderMapping> newMappingList = new List<RenritoObjectRenritoObjectHolderMapping>();

            newMappingList.Add(new RenritoObjectRenritoObjectHolderMapping()
            {
                RenritoObjectId = modifiedLock.ObjectId,
                RenritoObjectType = RenritoObjectType.Lock,
                RenritoObjectHolderId = this.LocationId.ToString(),
                RenritoObjectHolderType = DalviDex.AssistedLiving.Model.RenritoObjectHolderType.Location,
            });

            // The mapping is stored before the lock is saved, so a failure in StoreLock leaves the
            // mapping stored and the lock's stored Disconnected flag as it was.
            await this.Core.DigitalKeyManager.Model.StoreRenritoObjectHolderRelationsToRenritoObjects(newMappingList);

            modifiedLock.Disconnected = false;
            await this.Core.DigitalKeyManager.Model.StoreLock(modifiedLock);

            // An empty response; reaching this return is what signals success.
            return new ConnectLockToLocationResponse();
        }
    }
}
