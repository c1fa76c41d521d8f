/*
 * Two logged-in request handlers create and delete client messages on the server and mirror each
 * successful change in the local model. Each first asks for the status of the server connection
 * and stops with an exception unless it is connected. The server call then runs, and only a true
 * result leads to the local store or removal, so the local model never takes a change the server
 * refused. Both return an empty response object on success.
 */
using System;
using System.Threading.Tasks;
using SharedCore.Exceptions;
using SharedCore.Model;
using SharedCore.Request;
using SharedCore.Server;
using SharedCore.Time;
using DalviDex.AssistedLiving.Authorization;
using DalviDex.AssistedLiving.Exceptions;
using DalviDex.AssistedLiving.Model;
using DalviDex.AssistedLiving.Response;
using DalviDex.AssistedLiving.Server;
using ClientMessage = DalviDex.AssistedLiving.Model.ClientMessage;
using ClientMessageReadBy = DalviDex.AssistedLiving.Model.ClientMessageReadBy;
using ServerConnection = DalviDex.AssistedLiving.Server.ServerConnection;

namespace DalviDex.AssistedLiving.Request
{
    public class WriteClientMessageRequest : AbstractLoggedInRequest<WriteClientMessagesResponse>
    {
        public string ClientId { get; set; } = string.Empty;
        public string Message { get; set; } = string.Empty;

        protected override async Task<WriteClientMessagesResponse> ProcessRequest()
        {
            // The ID is a new GUID in "D" format (32 hex digits in hyphenated groups), made on the
            // client so the ReadBy entry can refer to it before anything is sent.
            ClientMessage clientMessage = new ClientMessage()
            {
                ObjectId = Guid.NewGuid().ToString("D"),
                WrittenByResourceId = Core.AssistedLivingManager.Authorization.CurrentUserId,
                ClientId = ClientId,
                Message = Message
            };
            // Seeding ReadBy with the author means the writer's own message is stored as already
            // read by them.
            clientMessage.ReadBy = new ClientMessageReadByCollection()
            {
                new ClientMessageReadBy()
                {
                    ClientMessageId = clientMessage.ObjectId,
                    ResourceId = clientMessage.WrittenByResourceId
                }
            };
            clientMessage.WrittenAt = TimeManager.GetTimeUTC();


            // Writing while not connected raises RequestFailed, while removal raises OfflineError
            // for the same state.
            var serverState = await Core.ConnectionStatus.GetConnectionStatus<ServerConnection>(true);

            if (serverState != ServerConnectionState.Connected)
            {
                throw new SharedCoreException(SharedCoreErrorCode.RequestFailed);
            }

            bool clientMessageSentToServer = await Core.AssistedLivingManager.Server.CreateClientMessage(clientMessage);

            await Core.AssistedLivingManager.Server.ClientMessageMarkAsRead(clientMessage.ObjectId,
                Core.AssistedLivingManager.Authorization.CurrentUserId);

            // A false result from CreateClientMessage leaves the local model untouched and
            // surfaces as RequestFailed.
            if (clientMessageSentToServer)
            {
                await Core.AssistedLivingManager.Model.StoreClientMessage(clientMessage);
            }
            else
            {
                throw new SharedCoreException(SharedCoreErrorCode.RequestFailed);
            }

            return new WriteClientMessagesResponse()
            {
                
            };
        }
    }

    
    
    public class RemoveClientMessageRequest : AbstractLoggedInRequest<RemoveClientMessageResponse>
    {
        public string ClientMessageId { get; set; } = string.Empty;

        protected override async Task<RemoveClientMessageResponse> ProcessRequest()
        {

            var serverState = await Core.ConnectionStatus.GetConnectionStatus<ServerConnection>(true);

            if (serverState != ServerConnectionState.Connected)
            {
                throw new SharedCoreException(SharedCoreErrorCode.OfflineError);
            }

            // The local lookup runs before any server call, so a message absent locally is
            // reported as already deleted without contacting the server.
            var clientMessage = await Core.AssistedLivingManager.Model.GetClientMessagesById(ClientMessageId);

            if (clientMessage == null)
            {
                throw new AssistedLivingException(AssistedLivingErrorCode.MissingClientMessage, SharedResources.Resources.SharedResource.TextClientMessageAlreadyDeleted);
            }
            
            bool clientMessageDeletedOnServer = await Core.AssistedLivingManager.Server.DeleteClientMessage(ClientMessageId);

            // The local copy is removed only after the server confirms deletion; a refusal is
            // reported with the same already-deleted code and text as a missing message.
            if (clientMessageDeletedOnServer)
            {
                await Core.AssistedLivingManager.Model.RemoveClientMessageById(ClientMessageId);
            }
            else
            {
                throw new AssistedLivingException(AssistedLivingErrorCode.MissingClientMessage, SharedResources.Resources.SharedResource.TextClientMessageAlreadyDeleted);
            }
            
            return new RemoveClientMessageResponse()
            {
                
            };
        }
    }
    

}
