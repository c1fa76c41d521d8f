using SharedResources.Resources;
using System;
using System.Threading.Tasks;
using DalviDex.AssistedLiving.DigitalKey.Exceptions;
using DalviDex.AssistedLiving.DigitalKey.Model;
using DalviDex.AssistedLiving.DigitalKey.Response;
using DalviDex.AssistedLiving.DigitalKey.Sessions;
using DalviDex.Bluetooth.Transport;
using SharedCore.Exceptions;
using SharedCore.Helpers;
using SharedCore.Logging;
using SharedCore.Request;
using SharedCore.Request.Dependency;

namespace DalviDex.AssistedLiving.DigitalKey.Request
{
    /// <summary>
    /// Base request that encapsulates common functionality of requests requiring a bluetooth session with a remote peer
    /// Request is mainly responsible for creating/destroying the transport/session (or start a peer discover mode).
    /// Generic session execution is then delegated to the subclasses
    /// </summary>
    public abstract class AbstractPeerSessionRequest<R> : AbstractCoreRequest<R, IDigitalKeySupportedCore> where R: AbstractPeerResponse, new()
    {
        /// <summary>
        /// Not const or static, unlike the other requests; it is only used as a log tag.
        /// </summary>
        private readonly string DEBUG_TAG = "AbstractPeerSessionRequest";

        //Enum for the peer-role for the session
        internal PeerRoleType PeerRole { get; set; } = PeerRoleType.Unknown;

        //Enum to target specfic transport type for session. Default, None will let the factory decide the type.
        internal TransportType TransportType { get; set; } = TransportType.None;

        //The session - we need it in some cases e.g. to generate a cancel response
        AbstractPeerSession Session = null;

        //Session manipulation (transport is private for now)
        internal abstract AbstractPeerSession CreatePeerSession(AbstractTransport transport);
        internal abstract Task DestroyPeerSession(AbstractPeerSession session);

        //Will make sure DigitalKey spesific requirements are met
        public override RequestDependency[] GetRequestDependencies()
        {
            return new[]
            {
                new RequestDependency(RequestDependencyType.Bluetooth)
            };
        }

        protected override async Task VerifyPreconditions()
        {
            // The base checks run first; the Bluetooth, role and transport checks follow in this
            // order, and the first one that fails decides the error code.
            await base.VerifyPreconditions();

            if (!Core.BluetoothManager.IsBluetoothEnabled)
            {
                throw new SharedCoreException(SharedCoreErrorCode.BluetoothDisabled);
            }
            
            if (PeerRole == PeerRoleType.Unknown)
            {
                throw new SharedCoreException(SharedCoreErrorCode.BluetoothInvalidObject, "Peer role not defined");
            }

            //Non-null transport is needed
            if (TransportType == TransportType.None)
            {
                throw new SharedCoreException(SharedCoreErrorCode.BluetoothInvalidObject, "No session transport-type defined");
            }
        }

        protected override async Task<R> ProcessRequest()
        {
            Logger.Debug(DEBUG_TAG, "Peer session requested, marking Core as busy (no timer ticks)");

            AbstractTransport transport = null;

            Logger.Debug(DEBUG_TAG, $"Create transport for peer as {PeerRole} with transport preference {TransportType}");

            // Only RFCOMM is handled for each role. Any other combination leaves the transport
            // null and ends in DeviceDontSupportLockTransport.
            switch (PeerRole)
            {
                case PeerRoleType.Server:
                    switch (TransportType)
                    {
                        case TransportType.Rfcomm:
                            // Server and client must use the same service identifier, otherwise
                            // the two peers cannot connect.
                            transport = Core.DigitalKeyManager.SessionTransportFactory.GetRfcommServerTransport("B1876FD9-05DE-4D0D-A931-605FE11FE8B8", true);
                            break;
                    }
                    break;

                case PeerRoleType.Client:
                    switch (TransportType)
                    {
                        case TransportType.Rfcomm:
                            transport = Core.DigitalKeyManager.SessionTransportFactory.GetRfcommClientTransport("B1876FD9-05DE-4D0D-A931-605FE11FE8B8", null, true, false);
                            break;
                    }
                    break;
            }

            //Did we get a working transport?
            if (transport == null)
            {
                throw new DigitalKeyException(DigitalKeyErrorCode.DeviceDontSupportLockTransport);
            }

            // Guards against the factory returning a transport type other than the one requested.
            if (transport.TransportType != TransportType)
            {
                throw new SharedCoreException(SharedCoreErrorCode.BluetoothInvalidObject, "Created transport type missmatch");
            }

            Session = CreatePeerSession(transport);

            //Throw if no session
            if (Session == null)
            {
                throw new SharedCoreException(SharedCoreErrorCode.InvalidStateCryptoObject, "No session could be created!");
            }

            // The role is copied onto the session before Run, because the session reads it while
            // it runs.
            Session.PeerRole = PeerRole;

            try
            {
                //Execute
                Logger.Debug(DEBUG_TAG, "Running session!");
                await Session.Run();
            }
            catch (Exception e)
            {
                Logger.Debug(DEBUG_TAG, "Session failed: " + e.Message);
                throw;
            }
            finally
            {
                // The peer session is destroyed on both success and failure. An exception thrown
                // here replaces any exception raised by Run.
                await DestroyPeerSession(session: Session);
            }

            Logger.Debug(DEBUG_TAG, "Running session completed!");

            //Create response based on session-data
            R response = await CreateResponse();

            //Send the response
            return response;
        }

        protected virtual Task<R> CreateResponse()
        {
            R response = new R();

            //Send the response
            return Task.FromResult(response);
        }

        /// <summary>
        /// Before a session exists, cancelling is allowed; after that, the session decides.
        /// </summary>
        public override bool IsCancellable()
        {
            //No Session?
            return Session?.IsCancellable() ?? true;
        }

        public override bool Cancel()
        {
            if (base.Cancel())
            {
                //We need to update the progress-status in case someone is hooked up
                UpdateStatus(SharedResource.TextAborting, false, -1);

                //If we already have a session, call cancel on it
                Session?.Cancel();

                return true;
            }

            return false;
        }
    }
}
