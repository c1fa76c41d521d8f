/*
 * Handles an incoming push saying a client message was removed. It parses the raw Message JSON
 * into the removed-message content and deletes the message with that id from the model.
 */
using SharedCore.Helpers;
using SharedCore.Logging;
using SharedCore.Notifications.Request;
using SharedCore.Notifications.Response;
using SharedCore.Request;
using System;
using System.Threading.Tasks;
using DalviDex.AssistedLiving.Notifications.MessageContent;

namespace DalviDex.AssistedLiving.Request.Push
{
    public class ClientMessageRemovedPushRequest : AbstractIncommingPushRequest<IAssistedLivingSupportedCore>
    {
        private readonly String DEBUG_TAG = nameof(ClientMessageRemovedPushRequest);

        protected override async Task<IncomingPushResponse> ProcessRequest()
        {
            var pushMessage = JsonHelper.DeserializeObject<JsonClientMessageRemoved>(Message);

            // A payload that cannot be parsed is logged together with the raw message and answered
            // with an ordinary empty response instead of an exception.
            if (pushMessage == null)
            {
                Logger.Warn(DEBUG_TAG, "Invalid ClientMessageRemovedContent Json, unable to parse. Message: " + Message);
                return new IncomingPushResponse();
            }
            
            Logger.Debug(DEBUG_TAG, $"Removing ClientMessage with Id: {pushMessage.ClientMessageId}");
            // The removal is awaited, so the response is returned only after the model has dropped
            // the message.
            await Core.AssistedLivingManager.Model.RemoveClientMessageById(pushMessage.ClientMessageId);
            return new IncomingPushResponse();
        }
    }
}
