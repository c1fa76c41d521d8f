using System;
using System.Linq;
using PeterO.Cbor;
using DalviDex.AssistedLiving.DigitalKey.Communication.Protocols.DFU.Exceptions;

namespace DalviDex.AssistedLiving.DigitalKey.Communication.Protocols.DFU.Response
{
    /// <summary>
    /// An McuMgr (SMP) response: the 8-byte header followed by a CBOR map. The base reads the
    /// return code; subclasses read the fields of their command.
    /// </summary>
    public class McuMgrResponse
    {
        private byte[] mBytes = new byte[0];
        private McuMgrHeader mHeader;
        private McuMgrScheme mScheme;
        private string mPayload = string.Empty;

        /// <summary>
        /// Return code of the request. Devices leave it out on success, so it stays 0 (OK) then.
        /// </summary>
        public int Rc { get; set; }

        public byte[] GetBytes()
        {
            return mBytes;
        }

        public McuMgrHeader GetHeader()
        {
            return mHeader;
        }

        public McuMgrScheme GetScheme()
        {
            return mScheme;
        }

        public McuMgrErrorCode GetReturnCode()
        {
            return (McuMgrErrorCode)Rc;
        }

        public bool IsSuccess()
        {
            return Rc == McuMgrErrorCode.OK.Value();
        }

        /// <summary>
        /// Reads the fields of the response from the decoded CBOR map.
        /// </summary>
        protected virtual void ReadPayload(CBORObject payload)
        {
            CBORObject rc = payload["rc"];
            if (rc != null)
            {
                Rc = rc.AsInt32Value();
            }
        }

        public override string ToString()
        {
            return $"{GetType().Name} ({mHeader}, Payload: {mPayload})";
        }

        /// <summary>
        /// Builds a response of responseType (T when null) from the bytes received.
        /// </summary>
        public static McuMgrResponse BuildResponse<T>(McuMgrScheme scheme, byte[] bytes, Type responseType) where T : McuMgrResponse
        {
            if (scheme.IsCoap())
            {
                throw new McuMgrException($"Unsupported McuMgr scheme: {scheme}");
            }
            if (bytes == null || bytes.Length < McuMgrHeader.HEADER_LENGTH)
            {
                throw new McuMgrException($"Response too short: {bytes?.Length ?? 0} bytes");
            }

            Type type = responseType ?? typeof(T);
            if (!typeof(McuMgrResponse).IsAssignableFrom(type))
            {
                throw new McuMgrException($"{type} is not an McuMgr response");
            }

            McuMgrHeader header = McuMgrHeader.FromBytes(bytes);
            int payloadLength = Math.Min(header.GetLen(), bytes.Length - McuMgrHeader.HEADER_LENGTH);
            byte[] payloadBytes = bytes.Skip(McuMgrHeader.HEADER_LENGTH).Take(payloadLength).ToArray();

            var response = (McuMgrResponse)Activator.CreateInstance(type);
            response.mBytes = bytes;
            response.mHeader = header;
            response.mScheme = scheme;

            if (payloadBytes.Length > 0)
            {
                CBORObject payload;
                try
                {
                    payload = CBORObject.DecodeFromBytes(payloadBytes);
                }
                catch (CBORException e)
                {
                    throw new McuMgrException("Failed to parse response payload", e);
                }

                response.mPayload = payload.ToString();
                if (payload.Type == CBORType.Map)
                {
                    response.ReadPayload(payload);
                }
            }

            return response;
        }

        /// <summary>
        /// Length of the whole response (header and payload) as told by its header, or -1 while
        /// the header itself is not complete.
        /// </summary>
        public static int GetExpectedLength(McuMgrScheme scheme, byte[] bytes)
        {
            if (scheme.IsCoap())
            {
                throw new McuMgrException($"Unsupported McuMgr scheme: {scheme}");
            }
            if (bytes == null || bytes.Length < McuMgrHeader.HEADER_LENGTH)
            {
                return -1;
            }

            return McuMgrHeader.HEADER_LENGTH + McuMgrHeader.FromBytes(bytes).GetLen();
        }
    }
}
