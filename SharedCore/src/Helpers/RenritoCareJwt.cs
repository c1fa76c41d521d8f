using System;
using System.Text;
using Newtonsoft.Json;

namespace SharedCore.Helpers
{
    /// <summary>
    /// The app token the care service hands a registered device: a JSON web token whose payload
    /// names the device's installation.
    /// </summary>
    public class RenritoCareJwt
    {
        public class JwtPayload
        {
            [JsonProperty("InstallationId")]
            public string InstallationId { get; set; } = string.Empty;
        }

        /// <summary>
        /// Reads the payload of the token (the signature is not checked here; the care service
        /// checks it).
        /// </summary>
        public RenritoCareJwt(string token)
        {
            if (string.IsNullOrWhiteSpace(token))
            {
                throw new ArgumentException("Missing token", nameof(token));
            }

            string[] parts = token.Split('.');
            if (parts.Length < 2)
            {
                throw new FormatException("The token is not a JSON web token");
            }

            string payloadJson = Encoding.UTF8.GetString(FromBase64Url(parts[1]));
            Payload = JsonConvert.DeserializeObject<JwtPayload>(payloadJson) ?? new JwtPayload();
        }

        public JwtPayload Payload { get; }

        public static RenritoCareJwt Decode(string token)
        {
            return new RenritoCareJwt(token);
        }

        private static byte[] FromBase64Url(string text)
        {
            string base64 = text.Replace('-', '+').Replace('_', '/');
            switch (base64.Length % 4)
            {
                case 2: base64 += "=="; break;
                case 3: base64 += "="; break;
            }
            return Convert.FromBase64String(base64);
        }
    }
}
