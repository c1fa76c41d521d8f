/*
 * Holds the eight-byte header placed in front of an mcumgr payload and converts it to and from its
 * wire form. FromBytes decodes a received array field by field through ByteUtil. ToBytes passes
 * the stored fields to the static Build, which does the encoding. The layout is op (1 byte), flags
 * (1), len (2), group id (2), sequence number (1) and command id (1), with the two-byte fields in
 * big-endian order. The setters change only the in-memory values, and nothing is re-encoded until
 * ToBytes is called again.
 */
using System;
using DalviDex.AssistedLiving.DigitalKey.Communication.Protocols.DFU.Utils;

namespace DalviDex.AssistedLiving.DigitalKey.Communication.Protocols.DFU
{

    /**
     * McuMgrHeader is the common header attached to every mcumgr payload.
     */
    public class McuMgrHeader
    {

        private int mOp;
        private int mFlags;
        private int mLen;
        private int mGroupId;
        private int mSequenceNum;
        private int mCommandId;
        /// <summary>
        /// Fixed size of the encoded header; FromBytes rejects shorter input and Build always
        /// produces exactly this many bytes.
        /// </summary>
        public const int HEADER_LENGTH = 8;

        public McuMgrHeader(int op, int flags, int len, int groupId, int sequenceNum, int commandId)
        {
            mOp = op;
            mFlags = flags;
            mLen = len;
            mGroupId = groupId;
            mSequenceNum = sequenceNum;
            mCommandId = commandId;
        }

        public byte[] ToBytes()
        {
            return Build(mOp, mFlags, mLen, mGroupId, mSequenceNum, mCommandId);
        }

        /* Getters/Setters */

        public int GetOp()
        {
            return mOp;
        }

        public void SetOp(int op)
        {
            mOp = op;
        }

        public int GetFlags()
        {
            return mFlags;
        }

        public void SetFlags(int flags)
        {
            mFlags = flags;
        }

        public int GetLen()
        {
            return mLen;
        }

        public void SetLen(int len)
        {
            mLen = len;
        }

        public int GetGroupId()
        {
            return mGroupId;
        }

        public void SetGroupId(int groupId)
        {
            mGroupId = groupId;
        }

        public int GetSequenceNum()
        {
            return mSequenceNum;
        }

        public void SetSequenceNum(int sequenceNum)
        {
            mSequenceNum = sequenceNum;
        }

        public int GetCommandId()
        {
            return mCommandId;
        }

        public void SetCommandId(int commandId)
        {
            mCommandId = commandId;
        }

        public override string ToString()
        {
            return $"Header (Op: {mOp}, Flags: {mFlags}, Len: {mLen}, Group: {mGroupId}, Seq: {mSequenceNum}, Command: {mCommandId})";
        }

        /* Static */

        public static McuMgrHeader FromBytes(byte[] header)
        {
            // Input longer than eight bytes is accepted and only its first eight bytes are read,
            // so a whole packet can be passed in.
            if (header.Length < HEADER_LENGTH)
            {
                throw new ArgumentException("Failed to parse mcumgr header from bytes; too short - length=" + header.Length);
            }
            var op = ByteUtil.ByteArrayToUnsignedInt(header, 0, Endian.BIG, 1);
            var flags = ByteUtil.ByteArrayToUnsignedInt(header, 1, Endian.BIG, 1);
            // Two-byte big-endian read: bytes 0x01, 0x2C at offsets 2 and 3 give a length of 300.
            var len = ByteUtil.ByteArrayToUnsignedInt(header, 2, Endian.BIG, 2);
            var group = ByteUtil.ByteArrayToUnsignedInt(header, 4, Endian.BIG, 2);
            var sequence = ByteUtil.ByteArrayToUnsignedInt(header, 6, Endian.BIG, 1);
            var commandId = ByteUtil.ByteArrayToUnsignedInt(header, 7, Endian.BIG, 1);

            return new McuMgrHeader(op, flags, len, group, sequence, commandId);
        }

        /// <summary>
        /// Each value is narrowed with a byte cast, so bits beyond the field width are dropped; len
        /// 300 becomes 0x01, 0x2C and a sequence number of 256 becomes 0.
        /// </summary>
        public static byte[] Build(int op, int flags, int len, int group, int sequence, int id)
        {
            return new byte[]{
                        (byte)op,
                        (byte)flags,
                        (byte)(len >> 8),
                        (byte)len,
                        (byte)(group >> 8),
                        (byte)group,
                        (byte)sequence,
                        (byte)id};
        }
    }
}
