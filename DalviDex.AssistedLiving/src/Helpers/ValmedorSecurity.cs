/*
 * Builds encrypted deep links for two companion apps. EncryptParameters checks the key and maps
 * the login method to a numeric security type. It then joins session id, person identifier, that
 * number and installation id with pipes, encrypts the string with AES and PKCS7 padding through
 * BouncyCastleEngine, and URL-escapes the result. GenerateLink places that one payload into one
 * link per CombineAppType.
 */
using System;
using System.Collections.Generic;
using Org.BouncyCastle.Crypto.Engines;
using Org.BouncyCastle.Crypto.Paddings;
using SharedCore.Helpers;

namespace DalviDex.AssistedLiving.Helpers
{
    internal static class ValmedorSecurity
    {
        const string PULSENMOBILE_SCHEME = "pulsenmobile";
        const string PULSENMOBILE_HOST = "open";
        const string PULSENMOBILE_PARAM = "payload";

        const string PULSENOMSORG_SCHEME = "com.pulsenomsorg.act";
        const string PULSENOMSORG_HOST = "localhost/external-login";
        const string PULSENOMSORG_PARAM = "key";

        internal enum CombineAppType
        {
            ValmedorMobile,
            ValmedorOmsorg
        }

        /// <summary>
        /// These numbers are cast to int and written into the plain text, so changing a value
        /// changes what the receiving app gets.
        /// </summary>
        private enum ValmedorSecurityType
        {
            Siths = 3,
            Yubico = 7,
            Saml = 10
        }

        /// <summary>
        /// Both links come from a single encryption call, so they carry the identical payload, and
        /// both fail together if encryption throws.
        /// </summary>
        public static Dictionary<CombineAppType, string> GenerateLink(string key,
            string sessionId,
            string personIdentifier,
            Settings.LoginMethod loginMethod,
            string installationId)
        {
            var encryptedPayload = EncryptParameters(key, sessionId, personIdentifier, loginMethod, installationId);
            Dictionary<CombineAppType, string> retVal = new Dictionary<CombineAppType, string>()
            {
                { CombineAppType.ValmedorMobile, PULSENMOBILE_SCHEME + "://" + PULSENMOBILE_HOST + "?" + PULSENMOBILE_PARAM + "=" + encryptedPayload },
                { CombineAppType.ValmedorOmsorg, PULSENOMSORG_SCHEME + "://" + PULSENOMSORG_HOST + "?" + PULSENOMSORG_PARAM + "=" + encryptedPayload }
            };
            return retVal;
        }

        internal static string EncryptParameters(string key, string sessionId, string personIdentifier, Settings.LoginMethod loginMethod, string installationId)
        {
            // A null key also fails here, since null?.Length is null and therefore not equal to
            // 32. The check counts characters, not bytes.
            if(key?.Length != 32)
            {
                throw new ValmedorException("key parameter is invalid");
            }

            ValmedorSecurityType valmedorSecurityType;
            // Only SoftSiths, YubiKey and Saml are mapped; Basic and Siths fall to the default
            // branch and throw SharedCoreException.
            switch(loginMethod)
            {
                case Settings.LoginMethod.SoftSiths:
                    valmedorSecurityType = ValmedorSecurityType.Siths;
                    break;
                case Settings.LoginMethod.YubiKey:
                    valmedorSecurityType = ValmedorSecurityType.Yubico;
                    break;
                case Settings.LoginMethod.Saml:
                    valmedorSecurityType = ValmedorSecurityType.Saml;
                    break;
                default:
                    throw new SharedCore.Exceptions.SharedCoreException(SharedCore.Exceptions.SharedCoreErrorCode.AssistedLivingLoginMethodUnsupported, "Login method is not supported.");
            }

            BouncyCastleEngine bouncyCastleEngine = new BouncyCastleEngine(new AesEngine(), System.Text.Encoding.UTF8);
            bouncyCastleEngine.SetPadding(new Pkcs7Padding());
            // For example, session "s1", person "p", SoftSiths and installation "i" give
            // "s1|p|3|i"; a pipe inside any field would add an extra separator.
            var unecryptedLinkString = $"{sessionId}|{personIdentifier}|{((int)valmedorSecurityType)}|{installationId}";
            var encryptedSecret = bouncyCastleEngine.Encrypt(unecryptedLinkString, key);            
            // Escaping lets the encrypted string sit as a query parameter value without reserved
            // characters splitting the link.
            return Uri.EscapeDataString(encryptedSecret);
        }
    }
}
