/*
 * Marks a client message as read for the current user in the local model, then tries to tell the
 * server. The local update must succeed, but the server notification is best-effort. A missing
 * message throws before anything is changed. Any exception from the server step is logged and
 * swallowed, so once the local mark is done the caller gets an empty response.
 */
namespace DalviDex.AssistedLiving.Request
{
    using SharedCore.Exceptions;
    using DalviDex.AssistedLiving.Exceptions;
    using System.Threading.Tasks;
    using DalviDex.AssistedLiving.Response;
    using DalviDex.AssistedLiving.Server;
    using SharedCore.Logging;
    using System;
    using SharedCore.Server;
    using SharedCore.Request;

    /// <summary>
    /// Request to mark a ClientMessage as read
    /// </summary>
    public class MarkClientMessageAsReadRequest : AbstractLoggedInRequest<MarkClientMessageAsReadResponse>
    {
        /// <summary>
        /// Debug tag for logger
        /// </summary>
        private readonly string DEBUG_TAG = "MarkClientMessageAsReadRequest";

        /// <summary>
        /// The Id we want to mark as read
        /// </summary>
        public string ClientMessageId { get; set; } = string.Empty;

        /// <summary>
        /// Main request method
        /// </summary>
        /// <returns>Response object of type <see cref="MarkClientMessageAsReadResponse"/></returns>
        protected override async Task<MarkClientMessageAsReadResponse> ProcessRequest()
        {
            var msg = await this.Core.AssistedLivingManager.Model.GetClientMessagesById(this.ClientMessageId);
            // A null result means the message is not in the local model; throwing here stops both
            // the local and the server update.
            if (msg == null)
            {
                throw new AssistedLivingException(AssistedLivingErrorCode.MissingClientMessage, SharedResources.Resources.SharedResource.TextClientMessageAlreadyDeleted);
            }

            // The local mark is made before the connection check, so it stands even when the
            // device is offline or the server call fails.
            await this.Core.AssistedLivingManager.Model.MarkClientMessageAsRead(this.ClientMessageId, this.Core.AssistedLivingManager.Authorization.CurrentUserId);

            try
            {
                var state = await this.Core.ConnectionStatus.GetConnectionStatus<ServerConnection>(true);
                // Any state other than Connected becomes a NoServer exception, which the catch
                // below logs, skipping the server call.
                if (state != ServerConnectionState.Connected)
                {
                    throw new SharedCoreException(SharedCoreErrorCode.NoServer);
                }

                // Send message to server that it has been read
                await this.Core.AssistedLivingManager.Server.ClientMessageMarkAsRead(this.ClientMessageId, this.Core.AssistedLivingManager.Authorization.CurrentUserId);
            }
            catch (SharedCoreException e) { Logger.Error(this.DEBUG_TAG, $"SharedCoreException when marking ClientMessage as Read (This is okay). Exception: {e}", e); }
            catch (AssistedLivingException e) { Logger.Error(this.DEBUG_TAG, $"AssistedLivingException when marking ClientMessage as Read (This is okay). Exception: {e}", e); }
            catch (Exception e) { Logger.Error(this.DEBUG_TAG, $"AssistedLivingException when marking ClientMessage as Read (This is okay). Exception: {e}", e); }

            // Returned whether or not the server was told.
            return new MarkClientMessageAsReadResponse();
        }
    }
}
