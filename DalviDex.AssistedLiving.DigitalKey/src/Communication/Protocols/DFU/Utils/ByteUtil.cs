/*
 * Static helpers that turn byte arrays into numbers and hex text, used here to decode the mcumgr
 * header. The integer and long readers combine length bytes starting at offset, treating each byte
 * as 0–255. They read in big-endian order unless little-endian is asked for. The shorter overloads
 * default to offset 0, big-endian and the full type width. The hex helpers format each byte with a
 * composite format string.
 */
using System;
using System.Text;

namespace DalviDex.AssistedLiving.DigitalKey.Communication.Protocols.DFU.Utils
{
    public class ByteUtil
    {
        /// <summary>
        /// Widths in bytes from sizeof: 1, 2, 4 and 8; INT_WIDTH and LONG_WIDTH are the upper
        /// limits for the length argument of the readers below.
        /// </summary>
        public const int BYTE_WIDTH = sizeof(byte);
        public const int SHORT_WIDTH = sizeof(short);
        public const int INT_WIDTH = sizeof(int);
        public const int LONG_WIDTH = sizeof(long);

        public static int ByteToUnsignedInt(byte b)
        {
            return b & 0xFF;
        }

        public static int ByteArrayToUnsignedInt(byte[] data)
        {
            return ByteArrayToUnsignedInt(data, 0, Endian.BIG, INT_WIDTH);
        }

        public static int ByteArrayToUnsignedInt(byte[] data, int offset)
        {
            return ByteArrayToUnsignedInt(data, offset, Endian.BIG, INT_WIDTH);
        }

        public static int ByteArrayToUnsignedInt(byte[] data, int offset, Endian? endian)
        {
            return ByteArrayToUnsignedInt(data, offset, endian, INT_WIDTH);
        }

        public static int ByteArrayToUnsignedInt(byte[] data, int offset, Endian? endian, int length)
        {
            // A length of 0 passes the check and returns 0; bytes outside the array make the
            // indexing throw IndexOutOfRangeException.
            if (length < 0 || length > INT_WIDTH)
            {
                throw new ArgumentException("Length must be between 0 and 4 inclusive (length=" + length + ").");
            }

            int result = 0;
            for (int i = 0; i < length; i++)
            {
                var shift = ByteToUnsignedInt(data[i + offset]);
                // A null endian is read as big-endian. For bytes 0x12, 0x34 with length 2,
                // big-endian gives 0x1234 (4660) and the little-endian branch gives 0x3412
                // (13330).
                if (endian == null || endian == Endian.BIG)
                {
                    result += shift << ((length - 1 - i) * 8);
                }
                else
                {
                    result += shift << (i * 8);
                }
            }
            return result;
        }

        public static long ByteToUnsignedLong(byte b)
        {
            return b & 0xFF;
        }

        public static long ByteArrayToUnsignedLong(byte[] data)
        {
            return ByteArrayToUnsignedLong(data, 0, Endian.BIG, LONG_WIDTH);
        }

        public static long ByteArrayToUnsignedLong(byte[] data, int offset)
        {
            return ByteArrayToUnsignedLong(data, offset, Endian.BIG, LONG_WIDTH);
        }

        public static long ByteArrayToUnsignedLong(byte[] data, int offset, Endian? endian)
        {
            return ByteArrayToUnsignedLong(data, offset, endian, LONG_WIDTH);
        }

        public static long ByteArrayToUnsignedLong(byte[] data, int offset, Endian? endian, int length)
        {
            // Same algorithm as the int reader, with up to eight bytes accumulated in a long.
            if (length < 0 || length > LONG_WIDTH)
            {
                throw new ArgumentException("Length must be between 0 and 8 inclusive (length=" + length + ").");
            }

            long result = 0;
            for (int i = 0; i < length; i++)
            {
                var shift = ByteToUnsignedLong(data[i + offset]);
                if (endian == null || endian == Endian.BIG)
                {
                    result += shift << ((length - 1 - i) * 8);
                }
                else
                {
                    result += shift << (i * 8);
                }
            }
            return result;
        }

        /// <summary>
        /// The default format writes two lowercase hex digits and a space per byte, so {0x0A, 0xFF}
        /// becomes "0a ff " with a trailing space.
        /// </summary>
        public static string ByteArrayToHex(byte[] a)
        {
            return ByteArrayToHex(a, 0, a.Length, "{0:x2} ");
        }

        public static string ByteArrayToHex(byte[] a, string format)
        {
            return ByteArrayToHex(a, 0, a.Length, format);
        }

        public static string ByteArrayToHex(byte[] a, int offset, int length, string format)
        {
            var sb = new StringBuilder(a.Length * 2);
            for (int i = offset; i < length; i++)
            {
                sb.Append(string.Format(format, a[i]));
            }
            return sb.ToString();
        }
    }
}
