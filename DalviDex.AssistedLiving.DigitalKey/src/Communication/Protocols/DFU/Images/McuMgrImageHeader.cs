/*
 * Parses the fixed 32-byte MCUboot image header at the start of an image's bytes into read-only
 * fields, with the version decoded by McuMgrImageVersion. FromBytes checks the length and the
 * magic before reading any field, so every header it builds carries the expected magic.
 * McuMgrImage then adds the header size to the image size to find where the TLV area begins.
 */
using DalviDex.AssistedLiving.DigitalKey.Communication.Protocols.DFU.Exceptions;
using DalviDex.AssistedLiving.DigitalKey.Communication.Protocols.DFU.Utils;

namespace DalviDex.AssistedLiving.DigitalKey.Communication.Protocols.DFU.Images
{
    /// <summary>
    /// The 32-byte MCUboot image header, little-endian: magic, load address, header size,
    /// protected TLV size, image size, flags and version.
    /// </summary>
    public class McuMgrImageHeader
    {
        /// <summary>
        /// 0x96f3b83d is larger than int.MaxValue, so the magic is read with
        /// ByteArrayToUnsignedLong and held and compared as a long.
        /// </summary>
        public const long IMAGE_MAGIC = 0x96f3b83d;
        public const int HEADER_LENGTH = 32;

        private readonly long mMagic;
        private readonly int mLoadAddr;
        private readonly int mHdrSize;
        private readonly int mProtectTlvSize;
        private readonly int mImgSize;
        private readonly int mFlags;
        private readonly McuMgrImageVersion mVersion;

        private McuMgrImageHeader(long magic, int loadAddr, int hdrSize, int protectTlvSize, int imgSize, int flags, McuMgrImageVersion version)
        {
            mMagic = magic;
            mLoadAddr = loadAddr;
            mHdrSize = hdrSize;
            mProtectTlvSize = protectTlvSize;
            mImgSize = imgSize;
            mFlags = flags;
            mVersion = version;
        }

        /// <exception cref="McuMgrException">when the bytes do not start with an MCUboot header.</exception>
        public static McuMgrImageHeader FromBytes(byte[] data)
        {
            // Requiring all 32 bytes up front covers every fixed offset read below; the last one
            // is the build number, which ends at byte 28.
            if (data == null || data.Length < HEADER_LENGTH)
            {
                // A null array is reported as 0 bytes instead of throwing on Length.
                throw new McuMgrException($"Image too short for an image header: {data?.Length ?? 0} bytes");
            }

            long magic = ByteUtil.ByteArrayToUnsignedLong(data, 0, Endian.LITTLE, 4);
            if (magic != IMAGE_MAGIC)
            {
                throw new McuMgrException($"Wrong image magic: 0x{magic:x8}");
            }

            // Field offsets: load address at 4, header size at 8 and protected TLV size at 10 (two
            // bytes each), image size at 12, flags at 16 and version at 20.
            int loadAddr = ByteUtil.ByteArrayToUnsignedInt(data, 4, Endian.LITTLE, 4);
            int hdrSize = ByteUtil.ByteArrayToUnsignedInt(data, 8, Endian.LITTLE, 2);
            int protectTlvSize = ByteUtil.ByteArrayToUnsignedInt(data, 10, Endian.LITTLE, 2);
            int imgSize = ByteUtil.ByteArrayToUnsignedInt(data, 12, Endian.LITTLE, 4);
            int flags = ByteUtil.ByteArrayToUnsignedInt(data, 16, Endian.LITTLE, 4);
            McuMgrImageVersion version = McuMgrImageVersion.FromBytes(data, 20);

            return new McuMgrImageHeader(magic, loadAddr, hdrSize, protectTlvSize, imgSize, flags, version);
        }

        public long GetMagic() => mMagic;
        public int GetLoadAddr() => mLoadAddr;
        public int GetHdrSize() => mHdrSize;
        public int GetProtectTlvSize() => mProtectTlvSize;
        public int GetImgSize() => mImgSize;
        public int GetFlags() => mFlags;
        public McuMgrImageVersion GetVersion() => mVersion;
    }

    /// <summary>
    /// Image version: major and minor (one byte each), revision (two bytes), build number (four
    /// bytes).
    /// </summary>
    public class McuMgrImageVersion
    {
        private McuMgrImageVersion(int major, int minor, int revision, long buildNum)
        {
            Major = major;
            Minor = minor;
            Revision = revision;
            BuildNum = buildNum;
        }

        public int Major { get; }
        public int Minor { get; }
        public int Revision { get; }
        public long BuildNum { get; }

        /// <summary>
        /// Reads eight bytes from offset without checking bounds itself, so the caller must make
        /// sure offset + 8 fits; the header's length check does this for offset 20.
        /// </summary>
        public static McuMgrImageVersion FromBytes(byte[] data, int offset)
        {
            return new McuMgrImageVersion(
                ByteUtil.ByteToUnsignedInt(data[offset]),
                ByteUtil.ByteToUnsignedInt(data[offset + 1]),
                ByteUtil.ByteArrayToUnsignedInt(data, offset + 2, Endian.LITTLE, 2),
                ByteUtil.ByteArrayToUnsignedLong(data, offset + 4, Endian.LITTLE, 4));
        }

        public override string ToString()
        {
            // For example, the bytes 01 02 03 00 04 00 00 00 give major 1, minor 2, little-endian
            // revision 3 and build 4, shown as 1.2.3.4.
            return $"{Major}.{Minor}.{Revision}.{BuildNum}";
        }
    }
}
