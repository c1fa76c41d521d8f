using System.Security.Cryptography;

namespace SharedCore.Helpers
{
    /// <summary>
    /// Random numbers from the system's cryptographic generator.
    /// </summary>
    public static class SecureRandom
    {
        /// <summary>
        /// A number from minValue up to, but not including, maxValue (minValue when the range is
        /// empty).
        /// </summary>
        public static int RandomInt32(int minValue, int maxValue)
        {
            if (maxValue <= minValue)
            {
                return minValue;
            }
            return RandomNumberGenerator.GetInt32(minValue, maxValue);
        }

        public static void GetBytes(byte[] buffer)
        {
            RandomNumberGenerator.Fill(buffer);
        }
    }
}
