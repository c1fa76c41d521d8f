// Stand-in for Android (Mono.Android): java.util.UUID and java.util.Arrays.
using System;
using System.Linq;
using System.Security.Cryptography;
using System.Text;

namespace Java.Util
{
    /// <summary>
    /// An immutable 128 bit UUID, kept as the two 64 bit halves Java uses; the text form is the
    /// lower-case 8-4-4-4-12 form.
    /// </summary>
    public sealed class UUID : Java.Lang.Object
    {
        private readonly long mostSigBits;
        private readonly long leastSigBits;

        public UUID(long mostSigBits, long leastSigBits)
        {
            this.mostSigBits = mostSigBits;
            this.leastSigBits = leastSigBits;
        }

        public static UUID FromString(string name)
        {
            if (name == null)
                throw new ArgumentNullException(nameof(name));
            string[] parts = name.Split('-');
            if (parts.Length != 5)
                throw new ArgumentException("Invalid UUID string: " + name);
            long p0 = Convert.ToInt64(parts[0], 16);
            long p1 = Convert.ToInt64(parts[1], 16);
            long p2 = Convert.ToInt64(parts[2], 16);
            long p3 = Convert.ToInt64(parts[3], 16);
            long p4 = Convert.ToInt64(parts[4], 16);
            long most = (p0 << 32) | ((p1 & 0xFFFF) << 16) | (p2 & 0xFFFF);
            long least = ((p3 & 0xFFFF) << 48) | (p4 & 0xFFFFFFFFFFFFL);
            return new UUID(most, least);
        }

        /// <summary>A type 3 (MD5 name based) UUID, as Java makes it.</summary>
        public static UUID NameUUIDFromBytes(byte[] name)
        {
            // A null name is hashed as an empty array in this stub and gives a UUID, whereas
            // Java's nameUUIDFromBytes throws NullPointerException for null.
            byte[] md5 = MD5.HashData(name ?? new byte[0]);
            md5[6] &= 0x0f;
            md5[6] |= 0x30;
            md5[8] &= 0x3f;
            md5[8] |= 0x80;
            return FromBytes(md5);
        }

        /// <summary>A type 4 (random) UUID.</summary>
        public static UUID RandomUUID()
        {
            byte[] bytes = RandomNumberGenerator.GetBytes(16);
            bytes[6] &= 0x0f;
            bytes[6] |= 0x40;
            bytes[8] &= 0x3f;
            bytes[8] |= 0x80;
            return FromBytes(bytes);
        }

        private static UUID FromBytes(byte[] data)
        {
            long most = 0;
            long least = 0;
            for (int i = 0; i < 8; i++)
                most = (most << 8) | (long)(data[i] & 0xff);
            for (int i = 8; i < 16; i++)
                least = (least << 8) | (long)(data[i] & 0xff);
            return new UUID(most, least);
        }

        public override string ToString()
        {
            return Digits(this.mostSigBits >> 32, 8) + "-" + Digits(this.mostSigBits >> 16, 4) + "-" + Digits(this.mostSigBits, 4) + "-"
                + Digits(this.leastSigBits >> 48, 4) + "-" + Digits(this.leastSigBits, 12);
        }

        private static string Digits(long val, int digits)
        {
            long hi = 1L << (digits * 4);
            return Convert.ToString(hi | (val & (hi - 1)), 16).Substring(1);
        }

        public override bool Equals(object obj)
        {
            return obj is UUID other && other.mostSigBits == this.mostSigBits && other.leastSigBits == this.leastSigBits;
        }

        public override int GetHashCode()
        {
            long hilo = this.mostSigBits ^ this.leastSigBits;
            return ((int)(hilo >> 32)) ^ (int)hilo;
        }
    }

    /// <summary>java.util.Arrays: only the byte array helpers.</summary>
    public static class Arrays
    {
        public static bool Equals(byte[] a, byte[] a2)
        {
            if (ReferenceEquals(a, a2))
                return true;
            if (a == null || a2 == null)
                return false;
            return a.SequenceEqual(a2);
        }

        /// <summary>Java's form: "[1, -2, 3]" with signed bytes, "null" for null.</summary>
        public static string ToString(byte[] a)
        {
            if (a == null)
                return "null";
            StringBuilder builder = new StringBuilder("[");
            for (int i = 0; i < a.Length; i++)
            {
                if (i > 0)
                    builder.Append(", ");
                builder.Append((sbyte)a[i]);
            }
            return builder.Append(']').ToString();
        }
    }
}
