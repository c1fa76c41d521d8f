/*
 * Routes an incoming push notification to the request that handles its content type. MessageType
 * goes through EnumUtils.ParseEnum with NotificationContentType.Unknown passed as the fallback.
 * Each recognized type builds one push request with this request's Id and Message, binds it to the
 * same core, awaits it and discards its response. Types without a case are only logged. Exceptions
 * from the nested requests are not caught here, and an empty response is returned after any branch
 * that completes.
 */
using System;
using System.Threading.Tasks;
using SharedCore.Helpers;
using SharedCore.Logging;
using DalviDex.AssistedLiving.Request.Push;
using SharedCore.Request;
using SharedCore.Notifications;
using TellaRen.Response;
using DalviDex.AssistedLiving.TimeAndAttendance.Request;
using SharedCore.Notifications.Request;
using DalviDex.AssistedLiving.Request;
using DalviDex.AssistedLiving.DigitalKey.Request.Push;
using DalviDex.AssistedLiving.Communication.Request.Push;

namespace TellaRen.Request
{
    /// <summary>
    /// Callers set the three input properties before processing; the class keeps no other state.
    /// </summary>
    public class IncomingNotificationRequest : AbstractInitializedRequest<IncomingNotificationResponse, RenritoPhoneCoreApi>
    {
        private readonly string DEBUG_TAG = "IncomingNotificationRequest";

        public string Id { get; set; } = string.Empty;
        /// <summary>
        /// If a caller leaves this unset, this default is what gets parsed. Id and Message default
        /// to empty strings instead of null, so the log line and nested requests never receive null
        /// from these defaults.
        /// </summary>
        public string MessageType { get; set; } = "65000";
        public string Message { get; set; } = string.Empty;
        protected override async Task<IncomingNotificationResponse> ProcessRequest()
        {
            Logger.Info(DEBUG_TAG, $"Incomming Notification to Proccess Id: {Id} Type: {MessageType} Content: {Message}", "ProcessRequest", 23);

            // Unknown, like any other type without a case below, falls through to the default
            // branch.
            NotificationContentType notificationContentType = EnumUtils.ParseEnum<NotificationContentType>(MessageType, NotificationContentType.Unknown);

            switch (notificationContentType)
            {
                case NotificationContentType.PlannedWorkshiftCreated:
                    {
                        // Each case follows this same pattern: construct the request, call
                        // SetExecutingCore so it runs against this core, then await Process and
                        // discard the result.
                        var request = new PlannedWorkshiftUpdatePushRequest { Id = Id, Message = Message };
                        request.SetExecutingCore(Core);

                        _ = await request.Process();
                        break;
                    }
                case NotificationContentType.PlannedWorkshiftDeleted:
                    {
                        var request = new PlannedWorkshiftDeletedPushRequest { Id = Id, Message = Message };
                        request.SetExecutingCore(Core);

                        _ = await request.Process();
                        break;
                    }
                case NotificationContentType.ClientMessageCreated:
                    {
                        var request = new ClientMessageUpdatedPushRequest { Id = Id, Message = Message };
                        request.SetExecutingCore(Core);

                        _ = await request.Process();
                        break;
                    }
                case NotificationContentType.ClientMessageRemoved:
                    {
                        var request = new ClientMessageRemovedPushRequest { Id = Id, Message = Message };
                        request.SetExecutingCore(Core);

                        _ = await request.Process();
                        break;
                    }
                case NotificationContentType.LockBatteryStatus:
                    {
                        var request = new LockBatteryStatusChangedPushRequest { Id = Id, Message = Message };
                        request.SetExecutingCore(Core);

                        _ = await request.Process();
                        break;
                    }
                // Both administration variants, with and without a popup, share one handler, and
                // the content type itself is not passed on.
                case NotificationContentType.AdministrationMessageCreated:
                case NotificationContentType.AdministrationMessageCreatedWithPopup:
                    {
                        var request = new AdministrationMessageCreatedPushRequest { Id = Id, Message = Message };
                        request.SetExecutingCore(Core);

                        _ = await request.Process();
                        break;
                    }
                // Unhandled types are dropped without an error, so the caller still gets a normal
                // response.
                default:
                    Logger.Info(DEBUG_TAG, $"Unknown MessageType {MessageType} ignoring message!", "ProcessRequest", 61);
                    break;
            }

            // The response carries no data from the nested requests.
            return new IncomingNotificationResponse();
        }
    }
}
