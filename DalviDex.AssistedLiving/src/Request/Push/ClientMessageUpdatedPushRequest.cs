/*
 * Handles a push saying a client message changed: it fetches that client's messages from the
 * server and stores the matching one locally. ProcessRequest parses the payload and requires a
 * connected server. It then finds the message whose InternalId equals the payload's message id,
 * maps it and its read-by entries to model objects, and stores it through the model manager. Every
 * path, including a parse failure and caught exceptions, returns an empty IncomingPushResponse, so
 * failures show only in the log.
 */
using SharedCore.Logging;
using SharedCore.Notifications.Request;
using SharedCore.Notifications.Response;
using SharedCore.Server;
using System;
using System.Linq;
using System.Threading.Tasks;
using DalviDex.AssistedLiving.Notifications.MessageContent;
using DalviDex.AssistedLiving.Exceptions;
using DalviDex.AssistedLiving.Model;
using SharedCore.Exceptions;
using SharedCore.Helpers;

namespace DalviDex.AssistedLiving.Request.Push
{
    public class ClientMessageUpdatedPushRequest : AbstractIncommingPushRequest<IAssistedLivingSupportedCore>
    {
        private readonly string DEBUG_TAG = "ClientMessageUpdatedPushRequest";

        protected override async Task<IncomingPushResponse> ProcessRequest()
        {
            var clientMessageUpdatedContent = JsonHelper.DeserializeObject<JsonClientMessageUpdated>(this.Message);
            // When deserialization yields null, the raw message is logged and an empty response is
            // returned before any server call.
            if (clientMessageUpdatedContent == null)
            {
                Logger.Warn(DEBUG_TAG, $"Invalid ClientMessageUpdatedConent Json, unable to parse. Message: {this.Message}");
                return new IncomingPushResponse();
            }
            Logger.Debug(DEBUG_TAG, $"Updated ClientMessage with Id: {clientMessageUpdatedContent.ClientMessageId} for ClientId: {clientMessageUpdatedContent.ClientId}");

            try
            {
                // Any state other than Connected becomes an InvalidApplicationState exception,
                // which the catch below logs at Info level instead of Error.
                var connectionState = await Core.ConnectionStatus.GetConnectionStatus<Server.ServerConnection>(true);
                if (connectionState != ServerConnectionState.Connected)
                {
                    throw new SharedCoreException(SharedCoreErrorCode.InvalidApplicationState);
                }
                
                var clientMessages = await Core.AssistedLivingManager.Server.GetClientMessages(clientMessageUpdatedContent.ClientId);
                // If no message in the client's list has the payload's id, nothing is stored and
                // the push is still acknowledged.
                var clientMessage = clientMessages.ClientMessages.FirstOrDefault(x => x.InternalId == clientMessageUpdatedContent.ClientMessageId);

                if (clientMessage != null)
                {
                    var renritonClientMessage = Core.AssistedLivingManager.Server.Mapper.MapToModel<Server.Objects.JsonClientMessage, Model.ClientMessage>(clientMessage);

                    //Build readBy list
                    renritonClientMessage.ReadBy = new ClientMessageReadByCollection();
                    // ReadBy was just replaced with an empty collection, so only the entries
                    // rebuilt here are stored. Each one takes its ClientMessageId from the mapped
                    // message's ObjectId.
                    foreach (var readBy in clientMessage.ReadBy)
                    {
                        var renritonReadBy = Core.AssistedLivingManager.Server.Mapper.MapToModel<Server.Objects.JsonClientMessageReadBy, Model.ClientMessageReadBy>(readBy);
                        renritonReadBy.ClientMessageId = renritonClientMessage.ObjectId;
                        renritonClientMessage.ReadBy.Add(renritonReadBy);
                    }

                    await Core.AssistedLivingManager.Model.StoreClientMessage(renritonClientMessage);
                }
            }
            catch(SharedCoreException ex)
            {
                // The not-connected case raised above is logged as informational, and any other
                // SharedCoreException code is logged as an error.
                if(ex.GetEnumErrorCode() == SharedCoreErrorCode.InvalidApplicationState)
                {
                    Logger.Info(DEBUG_TAG, $"Unable to update ClientMessage from notification due to: {ex.Message}");
                }
                else
                {
                    Logger.Error(DEBUG_TAG, $"SharedCoreException when updating ClientMessage from notification. Exception: {ex}", ex);
                }
            }
            catch(AssistedLivingException ex)
            {
                Logger.Error(DEBUG_TAG, $"TellaRenException when updating ClientMessage from notification. Exception: {ex}", ex);
            }
            catch(Exception ex)
            {
                Logger.Error(DEBUG_TAG, $"Unhandled Exception when updating ClientMessage from notification. Exception: {ex}", ex);
            }

            return new IncomingPushResponse();
        }
    }
}
