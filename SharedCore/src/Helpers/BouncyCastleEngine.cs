using System;
using System.Text;
using Org.BouncyCastle.Crypto;
using Org.BouncyCastle.Crypto.Paddings;
using Org.BouncyCastle.Crypto.Parameters;

namespace SharedCore.Helpers
{
    /// <summary>
    /// Encrypts text with a BouncyCastle block cipher (for example AES), block by block, with the
    /// padding that is set.
    /// </summary>
    public class BouncyCastleEngine
    {
        private readonly IBlockCipher blockCipher;
        private readonly Encoding encoding;
        private IBlockCipherPadding padding = new Pkcs7Padding();

        public BouncyCastleEngine(IBlockCipher blockCipher, Encoding encoding)
        {
            this.blockCipher = blockCipher;
            this.encoding = encoding;
        }

        public void SetPadding(IBlockCipherPadding padding)
        {
            this.padding = padding;
        }

        /// <summary>
        /// The Base64 text of the cipher text of plain; the key is the encoded bytes of key text
        /// (16, 24 or 32 bytes for AES).
        /// </summary>
        public string Encrypt(string plain, string key)
        {
            PaddedBufferedBlockCipher cipher = new PaddedBufferedBlockCipher(blockCipher, padding);
            cipher.Init(true, new KeyParameter(encoding.GetBytes(key)));
            byte[] input = encoding.GetBytes(plain);
            byte[] output = new byte[cipher.GetOutputSize(input.Length)];
            int length = cipher.ProcessBytes(input, 0, input.Length, output, 0);
            length += cipher.DoFinal(output, length);
            return Convert.ToBase64String(output, 0, length);
        }
    }
}
