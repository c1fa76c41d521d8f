/*
 * Base for both sides of a Bluetooth peer exchange over RFCOMM. It creates a help peer session and
 * listens for the address that session reports. It keeps that address in a field that subclasses
 * copy into their response. Each run, whether it succeeds or throws, is reported as one analytics
 * event carrying the peer role and any exception message. CreatePeerSession attaches the handler
 * and DestroyPeerSession removes it before disposing the session.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using SharedCore.Exceptions;
using DalviDex.AssistedLiving.DigitalKey.Response;
using DalviDex.AssistedLiving.DigitalKey.Sessions;
using DalviDex.Bluetooth.Transport;

namespace DalviDex.AssistedLiving.DigitalKey.Request
{
    public abstract class AbstractHelpFriendRequest : AbstractPeerSessionRequest<HelpFriendResponse>
    {
        /// <summary>
        /// Empty until the session raises its address event; a later event overwrites an earlier
        /// one.
        /// </summary>
        protected string foundClientDeviceAddress = string.Empty;

        protected AbstractHelpFriendRequest()
        {
            TransportType = TransportType.Rfcomm;
        }

        internal override AbstractPeerSession CreatePeerSession(AbstractTransport transport)
        {
            var session = new HelpFriendPeerSession(transport, Core.Settings, Core.Analytics);
            // Paired with the removal in DestroyPeerSession, so a disposed session no longer
            // writes into this request.
            session.FoundClientDeviceAddress += Session_FoundClientDeviceAddress;
            return session;
        }

        internal override Task DestroyPeerSession(AbstractPeerSession session)
        {
            // Only sessions of the help type had the handler attached, but every session is
            // disposed.
            if (session is HelpFriendPeerSession helpFriendSession)
                helpFriendSession.FoundClientDeviceAddress -= Session_FoundClientDeviceAddress;

            session.Dispose();
            return Task.CompletedTask;
        }

        protected override async Task<HelpFriendResponse> ProcessRequest()
        {
            // Captured so the finally block can report the failure; the bare throw keeps the
            // original stack trace.
            Exception exception = null;

            try
            {
                var response = await base.ProcessRequest();

                return response;
            } 
            catch(Exception e)
            {
                exception = e;
                throw;
            }
            finally 
            {
                 // Runs on both paths; on success the Exception entry is an empty string.
                 Core.Analytics.TrackEvent("Help-a-Friend used", new Dictionary<string, string>
                    {
                        { "Role", PeerRole.ToString() },
                        { "Exception", exception != null ? exception.Message : string.Empty }
                    });
            }
        }

        protected override async Task<HelpFriendResponse> CreateResponse()
        {
            var response = await base.CreateResponse();

            return response;
        }

        private void Session_FoundClientDeviceAddress(object sender, FoundClientDeviceAddessEventArgs e)
        {
            foundClientDeviceAddress = e.FoundDeviceAddress;
        }
    }
}
