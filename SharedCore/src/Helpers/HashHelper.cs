using System;
using System.Security.Cryptography;
using System.Text;

namespace SharedCore.Helpers
{
    public static class HashHelper
    {
        /// <summary>
        /// The stored form of a password: Base64 of SHA-256 over the UTF-8 bytes of password followed by
        /// salt. The care service stores passwords hashed the same way.
        /// </summary>
        public static string HashPassword(string password, string salt)
        {
            using (SHA256 sha256 = SHA256.Create())
            {
                byte[] hash = sha256.ComputeHash(Encoding.UTF8.GetBytes((password ?? string.Empty) + (salt ?? string.Empty)));
                return Convert.ToBase64String(hash);
            }
        }

        public static byte[] HmacSha256Hash(byte[] data, byte[] key)
        {
            using (HMACSHA256 hmac = new HMACSHA256(key))
            {
                return hmac.ComputeHash(data);
            }
        }

        public static byte[] Md5Hash(byte[] data)
        {
            using (MD5 md5 = MD5.Create())
            {
                return md5.ComputeHash(data);
            }
        }
    }
}
