/*
 * Signs outgoing POST and PUT requests with an HMAC-SHA256 Authorization header and leaves other
 * methods untouched. The key is the UTF-8 bytes of the string given to the constructor. The signed
 * text joins the device id, the method, the lowercased URL-encoded absolute URI, a Unix-seconds
 * time stamp, a random nonce and a Base64 MD5 hash of the body. The header sends the device id,
 * signature, nonce and time stamp, separated by colons, under the "amx" scheme.
 */
using System;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Threading.Tasks;
using SharedCore.Exceptions;
using SharedCore.Helpers;
using SharedCore.Logging;
using SharedCore.Server.Interfaces;

namespace DalviDex.AssistedLiving.Server
{
    class HmacSha256Authenticator : IRestClientAuthenticator
    {
        readonly string DEBUG_TAG = nameof(HmacSha256Authenticator);

        readonly string DeviceId;
        readonly byte[] EncryptionKey;

        internal HmacSha256Authenticator(string deviceId, string encryptionKey)
        {
            DeviceId = deviceId;
            // A null key string makes Encoding.GetBytes throw here. An empty string gives a
            // zero-length key, which Apply rejects.
            EncryptionKey = System.Text.Encoding.UTF8.GetBytes(encryptionKey);
        }

        public async Task Apply(HttpMethod method, HttpRequestMessage request)
        {
            // The filter checks the method argument, while the signed text below uses
            // request.Method.
            if (!method.Equals(HttpMethod.Post) && !method.Equals(HttpMethod.Put))
                return;

            Logger.Debug(DEBUG_TAG, "Applying HMAC authentication to request: " + request.RequestUri.AbsoluteUri);

            if (String.IsNullOrEmpty(DeviceId))
            {
                throw new SharedCoreException(SharedCoreErrorCode.HmacAuthMissingData, "Missing DeviceId needed for HMAC authentication");
            }

            if (EncryptionKey == null || EncryptionKey.Length == 0)
            {
                throw new SharedCoreException(SharedCoreErrorCode.HmacAuthMissingData, "Missing EncryptionKey data needed for HMAC authentication");
            }

            string contentHash = String.Empty;

            DateTime epochStart = new System.DateTime(1970, 1, 1, 0, 0, 0, 0, System.DateTimeKind.Utc);
            // Convert.ToUInt64 rounds the double to the nearest whole second, so 90.6 seconds
            // after the epoch becomes "91".
            string timeStamp = Convert.ToUInt64(DateTime.UtcNow.Subtract(epochStart).TotalSeconds).ToString();
            // The "N" format gives 32 hex digits with no hyphens, so the nonce cannot clash with
            // the colon separators in the header.
            string nonce = Guid.NewGuid().ToString("N");

            // Without a body, contentHash stays empty and adds nothing to the signed text.
            if (request.Content != null)
            {
                byte[] content = await request.Content.ReadAsByteArrayAsync();
                byte[] hashBytes = HashHelper.Md5Hash(content);
                contentHash = Convert.ToBase64String(hashBytes);
            }

            // Only the URL is encoded and lowercased. The method keeps the case of
            // HttpMethod.Method, for example "POST".
            string signatureRawData = DeviceId + request.Method.Method + System.Net.WebUtility.UrlEncode(request.RequestUri.AbsoluteUri).ToLower() + timeStamp + nonce + contentHash;
            byte[] signature = HashHelper.HmacSha256Hash(System.Text.Encoding.UTF8.GetBytes(signatureRawData), EncryptionKey);
            string requestSignatureBase64String = Convert.ToBase64String(signature);

            // Example header value: "amx dev1:<base64 signature>:<32-hex nonce>:91".
            request.Headers.Authorization = new AuthenticationHeaderValue("amx", DeviceId + ":" + requestSignatureBase64String + ":" + nonce + ":" + timeStamp);
        }
    }
}
