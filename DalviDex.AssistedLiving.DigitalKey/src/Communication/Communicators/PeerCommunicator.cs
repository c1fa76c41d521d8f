/*
 * Runs a peer request/response exchange over a Bluetooth transport through PeerProtocol. WhoAmI
 * sends a WHOAMI request and decodes the reply bytes as UTF-8. Requests arriving from the peer
 * come in through the protocol's ReceivedRequest event. A WHOAMI request is answered here with the
 * transport's remote address as UTF-8, and every other request gets no reply from this class.
 */
using System;
using System.Text;
using System.Threading.Tasks;

using SharedCore.Logging;

using DalviDex.AssistedLiving.DigitalKey.Communication.Protocols;

namespace DalviDex.AssistedLiving.DigitalKey.Communication.Communicators {
    internal class PeerCommunicator : AbstractCommunicator<PeerProtocol> {
        private readonly String DEBUG_TAG;

        public PeerCommunicator(DalviDex.Bluetooth.Transport.AbstractTransport transport) : base(new PeerProtocol(transport)) {
            DEBUG_TAG = $"{Id} - {nameof(PeerCommunicator)}";

            // Subscribed here so requests that the protocol receives from the peer reach
            // Protocol_ReceivedRequest.
            Protocol.ReceivedRequest += Protocol_ReceivedRequest;
        }

        public async Task<String> WhoAmI() {
            var resp = await Protocol.Request(PeerProtocolRequest.WHOAMI);

            return Encoding.UTF8.GetString(resp, 0, resp.Length);
        }

        protected override void Dispose(Boolean disposing) {
            if (!disposing) {
                Protocol.ReceivedRequest -= Protocol_ReceivedRequest;
            }

            base.Dispose(disposing);
        }

        private async void Protocol_ReceivedRequest(object sender, PeerProtocolReceivedRequestEventArgs e) {
            Logger.Debug(DEBUG_TAG, $"Recieved request ({e.Request}) from protocol!");

            // Status stays IGNORE for any request the switch does not handle, and IGNORE means no
            // response is sent from here.
            var status = PeerProtocolStatus.IGNORE;
            var payload = new Byte[0];
            switch (e.Request) {
                case PeerProtocolRequest.WHOAMI:
                    status = PeerProtocolStatus.SUCCESS;
                    payload = Encoding.UTF8.GetBytes(Protocol.Transport.GetRemoteAddress());
                    break;
            }

            if (status != PeerProtocolStatus.IGNORE) {
                // The response is sent from a thread-pool task and awaited. Because the handler is
                // async void, an exception thrown while responding is not passed back to the
                // protocol that raised the event.
                await Task.Run(async () => {
                    Logger.Debug(DEBUG_TAG, "Immediate response avaiable -- send it!");
                    await Protocol.Respond(e.Request, status, payload);
                });
            } else {
                Logger.Debug(DEBUG_TAG, "No response avaiable -- delegate to someone else to answer!!!");
            }
        }
    }
}
