/*
 * Handles a push notification that announces a new administration message by starting a refresh of
 * administration messages from the backend. The JSON payload is parsed into
 * JsonAdministrationMessageCreated, and a payload that cannot be parsed is logged and answered
 * with an empty response. When the communication server is connected, a
 * RefreshAdministrationMessagesRequest is built, bound to the same core and run. Failures inside
 * that block are logged, not rethrown, and an empty IncomingPushResponse is returned in every
 * case.
 */
using SharedCore.Exceptions;
using SharedCore.Logging;
using SharedCore.Notifications.Request;
using SharedCore.Notifications.Response;
using SharedCore.Server;
using SharedCore.Settings;
using SharedCore.Settings.Model;
using System;
using System.Threading.Tasks;
using DalviDex.AssistedLiving.Communication.Notifications.MessageContent;
using DalviDex.AssistedLiving.Communication.Request;
using DalviDex.AssistedLiving.Exceptions;
using SharedCore.Helpers;

namespace DalviDex.AssistedLiving.Communication.Request.Push
{
    public class AdministrationMessageCreatedPushRequest : AbstractIncommingPushRequest<IAssistedLivingCommunicationSupportedCore>
    {
        private readonly string DEBUG_TAG = "AdministrationMessageCreatedPushRequest";

        protected override async Task<IncomingPushResponse> ProcessRequest()
        {
            JsonAdministrationMessageCreated jsonRequest = JsonHelper.DeserializeObject<JsonAdministrationMessageCreated>(Message);

            if (jsonRequest == null)
            {
                Logger.Warn(DEBUG_TAG, $"Invalid AdministrationMessageCreated Json, unable to parse. Message: {Message}");
                return new IncomingPushResponse();
            }

            // Only this log line uses ResourceId and MessageId; neither value is passed to the
            // refresh request below.
            Logger.Info(DEBUG_TAG, $"New AdministrationMessage Created Id: {jsonRequest.MessageId} ForResource: {jsonRequest.ResourceId}");

            //Only ignore error and just log them, this should not break the further processing of the notification for other initialized app types
            try
            {
                // Any connection state other than Connected becomes a NotConnected exception,
                // which the first catch logs at Info rather than Error level.
                var connectionState = await Core.ConnectionStatus.GetConnectionStatus<Server.CommunicationServerConnector>(true);

                if (connectionState != ServerConnectionState.Connected)
                {
                    throw new SharedCoreException(SharedCoreErrorCode.NotConnected);
                }

                // TimeSpan.MinValue is the smallest possible TimeSpan, so no elapsed time since
                // the previous refresh can fall below it. The token comes from the core settings.
                RefreshAdministrationMessagesRequest refreshRequest = new RefreshAdministrationMessagesRequest()
                {
                    Token = Core.Settings.GetCoreSetting<string>(SharedSettingTypes.CoreToken),
                    MinTimeSinceLastRefreshRequest = TimeSpan.MinValue, //Always Update
                    RefreshFromBackend = true,
                    RefreshAll = false
                };

                // Binds the new request to the same Core this push request runs on, before Process
                // is called.
                refreshRequest.SetExecutingCore(Core);
                await refreshRequest.Process();
            }
            catch (SharedCoreException e)
            {
                // NotConnected, including the exception thrown above, is logged at Info; every
                // other SharedCoreException code is logged at Error.
                if (e.GetEnumErrorCode() == SharedCoreErrorCode.NotConnected)
                {
                    Logger.Info(DEBUG_TAG, $"Unable to update AdministrationMessages from notification due to: {e.Message}");
                }
                else
                {
                    Logger.Error(DEBUG_TAG, $"SharedCoreException when updating AdministrationMessages from notification. Exception: {e}", e);
                }
            }
            catch (AssistedLivingException e)
            {
                Logger.Error(DEBUG_TAG, $"TellaRenException when updating AdministrationMessages from notification. Exception: {e}", e);
            }
            catch (Exception e)
            {
                // This general handler must come after the specific ones. It absorbs any other
                // exception so that the response below is still returned.
                Logger.Error(DEBUG_TAG, $"Unhandled Exception when updating AdministrationMessages from notification. Exception: {e}", e);
            }

            return new IncomingPushResponse();
        }
    }

}
