using System;
using System.Linq;
using System.Threading;
using PeterO.Cbor;
using DalviDex.AssistedLiving.DigitalKey.Communication.Protocols.DFU.Exceptions;
using DalviDex.AssistedLiving.DigitalKey.Communication.Protocols.DFU.Response;
using DalviDex.AssistedLiving.DigitalKey.Communication.Protocols.DFU.Transport;

namespace DalviDex.AssistedLiving.DigitalKey.Communication.Protocols.DFU.Managers
{
    /// <summary>
    /// Base of the McuMgr (SMP) command groups. Builds a request (header plus CBOR map) for a
    /// command of the group and sends it over the transport.
    /// </summary>
    public abstract class McuMgrManager : IDisposable
    {
        public const int OP_READ = 0;
        public const int OP_READ_RSP = 1;
        public const int OP_WRITE = 2;
        public const int OP_WRITE_RSP = 3;

        protected const int GROUP_DEFAULT = 0;
        protected const int GROUP_IMAGE = 1;
        protected const int GROUP_BASIC = 63;

        /// <summary>
        /// The sequence number is one byte and shared by all managers, so responses can be told
        /// apart in the log.
        /// </summary>
        private static int sequenceNumber;

        private readonly int groupId;
        private readonly IMcuMgrTransport transport;

        protected McuMgrManager(int groupId, IMcuMgrTransport transport)
        {
            this.groupId = groupId;
            this.transport = transport;
        }

        public IMcuMgrTransport GetTransport()
        {
            return transport;
        }

        public int GetGroupId()
        {
            return groupId;
        }

        /// <summary>
        /// Sends the command and blocks until its response arrives.
        /// </summary>
        protected T Send<T>(int op, int commandId, CBORObject payload) where T : McuMgrResponse
        {
            return transport.Send<T>(BuildPacket(op, commandId, payload), typeof(T));
        }

        /// <summary>
        /// Sends the command; the response or the error is given to the callback.
        /// </summary>
        protected void Send<T>(int op, int commandId, CBORObject payload, IMcuMgrCallback<T> callback) where T : McuMgrResponse
        {
            byte[] packet;
            try
            {
                packet = BuildPacket(op, commandId, payload);
            }
            catch (McuMgrException e)
            {
                callback.OnError(e);
                return;
            }
            transport.Send(packet, typeof(T), callback);
        }

        /// <summary>
        /// Header and CBOR encoded payload of one request; an empty map when payload is null.
        /// </summary>
        protected byte[] BuildPacket(int op, int commandId, CBORObject payload)
        {
            McuMgrScheme scheme = transport.GetScheme();
            if (scheme.IsCoap())
            {
                throw new McuMgrException($"Unsupported McuMgr scheme: {scheme}");
            }

            byte[] payloadBytes = (payload ?? CBORObject.NewMap()).EncodeToBytes();
            int sequence = Interlocked.Increment(ref sequenceNumber) & 0xFF;
            byte[] header = McuMgrHeader.Build(op, 0, payloadBytes.Length, groupId, sequence, commandId);
            return header.Concat(payloadBytes).ToArray();
        }

        public virtual void Dispose()
        {
        }
    }
}
