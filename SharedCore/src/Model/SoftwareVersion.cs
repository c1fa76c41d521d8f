using System;

namespace SharedCore.Model
{
    /// <summary>
    /// A version "major.minor.revision". A new instance is 0.0.0, which is not valid.
    /// </summary>
    public class SoftwareVersion : ICloneable
    {
        public int Major { get; set; }

        public int Minor { get; set; }

        public int Revision { get; set; }

        /// <summary>
        /// True when no part is negative and at least one part is above zero.
        /// </summary>
        public bool IsValid => Major >= 0 && Minor >= 0 && Revision >= 0 && (Major > 0 || Minor > 0 || Revision > 0);

        public static SoftwareVersion Build(int major, int minor, int revision)
        {
            return new SoftwareVersion { Major = major, Minor = minor, Revision = revision };
        }

        public static SoftwareVersion Build(uint major, uint minor, uint revision)
        {
            return new SoftwareVersion { Major = (int)major, Minor = (int)minor, Revision = (int)revision };
        }

        /// <summary>
        /// The parts as text, for example "13", "48", "2"; a part that is not a number is 0.
        /// </summary>
        public static SoftwareVersion Build(string major, string minor, string revision)
        {
            int.TryParse(major, out int majorValue);
            int.TryParse(minor, out int minorValue);
            int.TryParse(revision, out int revisionValue);
            return Build(majorValue, minorValue, revisionValue);
        }

        /// <summary>
        /// Parses "13.48.2" (a missing part is 0, for example "9.41" is 9.41.0). Text that is not
        /// a version gives the invalid 0.0.0.
        /// </summary>
        public static SoftwareVersion Build(string version)
        {
            SoftwareVersion softwareVersion = new SoftwareVersion();
            if (string.IsNullOrWhiteSpace(version))
            {
                return softwareVersion;
            }

            string[] parts = version.Trim().Split('.');
            int[] values = new int[3];
            for (int i = 0; i < parts.Length && i < 3; i++)
            {
                string digits = new string(parts[i].TakeWhileDigits());
                if (!int.TryParse(digits, out values[i]))
                {
                    return new SoftwareVersion();
                }
            }

            softwareVersion.Major = values[0];
            softwareVersion.Minor = values[1];
            softwareVersion.Revision = values[2];
            return softwareVersion;
        }

        /// <summary>
        /// Reads three version bytes from offset: major, minor, revision; with reversed set they are
        /// stored as revision, minor, major. Too few bytes give the invalid 0.0.0.
        /// </summary>
        public static SoftwareVersion Build(byte[] data, int offset, bool reversed)
        {
            if (data == null || offset < 0 || data.Length < offset + 3)
            {
                return new SoftwareVersion();
            }

            if (reversed)
            {
                return Build((int)data[offset + 2], data[offset + 1], data[offset]);
            }

            return Build((int)data[offset], data[offset + 1], data[offset + 2]);
        }

        /// <summary>
        /// True when this version is above the other one, comparing major, then minor, then
        /// revision. Any version is higher than null.
        /// </summary>
        public bool IsHigher(SoftwareVersion other)
        {
            if (other == null)
            {
                return true;
            }

            if (Major != other.Major)
            {
                return Major > other.Major;
            }

            if (Minor != other.Minor)
            {
                return Minor > other.Minor;
            }

            return Revision > other.Revision;
        }

        public bool Equals(SoftwareVersion other)
        {
            return other != null && Major == other.Major && Minor == other.Minor && Revision == other.Revision;
        }

        public override bool Equals(object obj)
        {
            return Equals(obj as SoftwareVersion);
        }

        public override int GetHashCode()
        {
            return HashCode.Combine(Major, Minor, Revision);
        }

        public object Clone()
        {
            return Build(Major, Minor, Revision);
        }

        public override string ToString()
        {
            return $"{Major}.{Minor}.{Revision}";
        }
    }

    internal static class SoftwareVersionParsing
    {
        internal static char[] TakeWhileDigits(this string text)
        {
            int length = 0;
            while (length < text.Length && char.IsDigit(text[length]))
            {
                length++;
            }
            return text.Substring(0, length).ToCharArray();
        }
    }
}
