using Torritix.SupportAssist.Client.Logger;
using System;
using System.Runtime.Versioning;
using System.Security.Cryptography;
using System.Text;

namespace Torritix.SupportAssist.Client.Plugin.Esupport.External
{
    /// <summary>
    /// Verifies an SHA-512 RSA signature over UTF-8 text against a fixed public key.
    /// </summary>
    [SupportedOSPlatform("windows")]
    public class CryptographicSigning
    {
        /// <summary>
        /// To hold the logger instance
        /// </summary>
        private readonly ILogger Logger = LogManager.GetLogger(typeof(CryptographicSigning));

        /// <summary>
        /// The RSA public key
        /// </summary>
        private const string _rsaPublicKey = @"<RSAKeyValue><Modulus>zTORSH/QyjvGt3noXb+cKFY6/ugyZgzkQfbr9Qt+/bZ0gpECHOlmHQ4LyLrEH1T+eq0qVxh2giM2Sq0zjsd6C4MKXItK8VbYf2Qos6rkkLiu99PqA4nDIQIRyx2L9517vs1SZiy2wT+ivJRwXbXQ4salsmkxOOJHutu7i8pFfkc=</Modulus><Exponent>AQAB</Exponent></RSAKeyValue>";

        /// <summary>
        /// To generate the RSA key for signature verification
        /// </summary>
        private readonly RSACryptoServiceProvider rsa = new RSACryptoServiceProvider(2048);

        /// <summary>
        /// To verify the signed message and validate the request
        /// </summary>
        /// <param name="originalMessage">original message content</param>
        /// <param name="signedMessage">signed message content</param>
        /// <returns><see cref="bool"/> indicating the signature verification result</returns>
        public bool VerifyData(string originalMessage, string signedMessage)
        {
            Logger.Debug("Verifying the signature data in the request.");
            var result = false;
            try
            {
                var bytesToVerify = new UTF8Encoding().GetBytes(originalMessage);
                var signedBytes = Convert.FromBase64String(signedMessage);
                // The public key is reloaded on every call, replacing the key generated in the
                // constructor.
                rsa.FromXmlString(_rsaPublicKey);
                // Any exception, such as bad Base64 input, leaves result false, so verification
                // fails closed.
                result = rsa.VerifyData(bytesToVerify, CryptoConfig.MapNameToOID("SHA512"), signedBytes);
                Logger.Debug($"Verification output of the signature data is  {result}");
            }
            catch (Exception ex)
            {
                Logger.Error($"Error in verifying the signature,{ex.Message}");
            }
            finally
            {
                // Keeps the provider's key out of the persistent key container.
                rsa.PersistKeyInCsp = false;
            }
            return result;
        }
    }
}
