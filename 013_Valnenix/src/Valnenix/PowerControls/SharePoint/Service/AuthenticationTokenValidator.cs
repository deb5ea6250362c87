/*
 * Checks an authentication token by AES-decrypting its Token bytes with a key and IV stored as
 * Base64 in appSettings, then comparing the ASCII result with the token's OEMIdentifier.
 * ValidateToken loads both values through GetKey and GetInitializationVector before it looks at
 * the token, and every method logs its start and end.
 */
using System;
using System.Text;
using Service.Types;
using System.Configuration;
using System.Security.Cryptography;
using Valnenix.Diagnostics;
using System.Diagnostics;

namespace Valnenix.PowerControls.SharePoint.Service
{
    class AuthenticationTokenValidator
    {
        #region Private Members
        private const string KEY_APPSETTING_KEY = "AuthenticationTokenKey";
        private const string IV_APPSETTING_KEY = "AuthenticationTokenIV";
        #endregion
        #region Public Methods
        /// <summary>
        /// Returns false for a null Token or a mismatch, but cryptographic failures (most often a
        /// padding error from a wrong key or IV) are logged and rethrown, so callers must handle
        /// exceptions as well as the bool. Example: an OEMIdentifier of "ABC" needs a 16-byte
        /// Token, which is those 3 ASCII bytes plus 13 PKCS7 padding bytes, encrypted under the
        /// configured key and IV.
        /// </summary>
        public static bool ValidateToken(AuthenticationToken token)
        {
            string className = "AuthenticationTokenValidator.ValidateToken";

            Logger.MethodStart(className);
            try
            {
                byte[] key = null;
                key = GetKey();
                Logger.Write(String.Format("{0} - GetKey Method called successfully", className), TraceLevel.Verbose);

                byte[] iv = null;
                iv = GetInitializationVector();
                Logger.Write(String.Format("{0} - GetInitializationVector method called successfully", className), TraceLevel.Verbose);

                if (token.Token == null)
                {
                    Logger.Write(String.Format("{0} - Token can not be null", className), TraceLevel.Verbose);
                    return false;
                }

                byte[] encryptedToken = null;
                encryptedToken = token.Token;

                // Aes.Create defaults to CBC mode. PKCS7 is set explicitly so TransformFinalBlock
                // strips the padding and the remaining bytes can be compared directly.
                using (Aes aesAlg = Aes.Create())
                {
                    aesAlg.Padding = PaddingMode.PKCS7;

                    using (ICryptoTransform decryptor = aesAlg.CreateDecryptor(key, iv))
                    {
                        byte[] decryptedTokenBytes = null;
                        decryptedTokenBytes = decryptor.TransformFinalBlock(encryptedToken, 0, encryptedToken.Length);

                        Logger.Write(String.Format("{0} - token decrypted successfully", className), TraceLevel.Verbose);
                        // This is an ordinal, case-sensitive match, and a null OEMIdentifier gives
                        // false.
                        return System.Text.Encoding.ASCII.GetString(decryptedTokenBytes).Equals(token.OEMIdentifier);
                    }
                }
            }
            catch (CryptographicUnexpectedOperationException ce)
            {
                // This subclass of CryptographicException must be caught before its base. Other
                // exception types propagate unlogged, though finally still records the method end.
                Logger.Write(String.Format("{0} - Token decryption failed: {1}", className, ce.Message), TraceLevel.Error);
                throw;
            }
            catch (CryptographicException ce)
            {
                Logger.Write(String.Format("{0} - Token decryption failed: {1}", className, ce.Message), TraceLevel.Error);
                throw;
            }
            finally
            {
                Logger.MethodEnd(className);
            }
        }

        /// <summary>
        /// Returns null when the setting is absent. An invalid Base64 value throws FormatException,
        /// which the handler below does not catch. A 24-character value ending in "==" decodes to
        /// 16 bytes, an AES-128 key.
        /// </summary>
        public static byte[] GetKey()
        {
            string className = "AuthenticationTokenValidator.Getkey";

            Logger.MethodStart(className);
            try
            {
                string keyString = System.Configuration.ConfigurationManager.AppSettings[KEY_APPSETTING_KEY];

                if (keyString == null)
                {
                    return null;
                }
                
                return Convert.FromBase64String(keyString);
            }
            catch (ConfigurationException ce)
            {
                Logger.Write(String.Format("{0} - reading appsettings key value failed {1}", className, ce.Message), TraceLevel.Error);
                throw;
            }
            finally
            {
                Logger.MethodEnd(className);
            }
        }

        /// <summary>
        /// Same contract as GetKey, and AES needs the decoded IV to be 16 bytes.
        /// </summary>
        public static byte[] GetInitializationVector()
        {
            string className = "AuthenticationTokenValidator.GetInitializationVector";

            Logger.MethodStart(className);
            try
            {
                string ivString = System.Configuration.ConfigurationManager.AppSettings[IV_APPSETTING_KEY];

                if (ivString == null)
                {
                    return null;
                }

                return Convert.FromBase64String(ivString);
            }
            catch (ConfigurationException ce)
            {
                Logger.Write(String.Format("{0} - reading appsettings initialization vector value failed {1}", className, ce.Message), TraceLevel.Error);
                throw;
            }
            finally
            {
                Logger.MethodEnd(className);
            }
        }
        #endregion
    }
}
