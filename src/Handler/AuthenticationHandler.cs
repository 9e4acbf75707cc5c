/*
 * Checks whether an incoming request carries a valid signature, using one shared
 * AuthenticationHandler created lazily under a lock. Authenticate builds the text that should have
 * been signed, URL-decodes the supplied signature and passes both to
 * CryptographicSigning.VerifyData through DoValidate; any failure is logged and reported as false
 * rather than thrown.
 */
using Torritix.SupportAssist.Client.Logger;
using Torritix.SupportAssist.Client.Plugin.Esupport.External;
using Torritix.SupportAssist.Client.Plugin.Esupport.Helper;
using System;
using System.Runtime.Versioning;
using System.Security;

namespace Torritix.SupportAssist.Client.Plugin.Esupport.Handler
{
    [SupportedOSPlatform("windows")]
    internal class AuthenticationHandler
    {
        private readonly ILogger Logger = LogManager.GetLogger(typeof(AuthenticationHandler));
        private readonly CryptographicSigning cryptographicSigning = new CryptographicSigning();
        private AuthenticationHandler()
        {

        }
        private static readonly object _lock = new object();
        private static AuthenticationHandler instance = null;
        public static AuthenticationHandler Instance
        {
            get
            {
                // The lock makes creation and return one atomic step, so concurrent first callers
                // all get the same instance; it is taken on every access, not only the first.
                lock (_lock)
                {
                    if (instance == null)
                    {
                        instance = new AuthenticationHandler();
                    }
                    return instance;
                }
            }
        }
        /// <summary>
        /// Authenticate() - This method is used to authenticate incoming request
        /// </summary>
        /// <param name="serviceMethod">Service method to run the commands e.g. deviceList, runDiags, stopDiags</param>
        /// <param name="expiration">Expiration</param>
        /// <param name="signature">Signature</param>
        /// <param name="isSignatureM">Is signature M flag</param>
        /// <returns>true /false</returns>
        public bool Authenticate(string serviceMethod, string expiration, string signature, bool isSignatureM)
        {

            bool isValidRequest = false;
            try
            {
                Logger.Info("Authenticate invoked");
                string serviceTag = DetectUtility.GetServiceTag();
                string stringToValidate = "";
                // The signature arrives percent-encoded; trimming and then unescaping turns, for
                // example, %2B back into + before verification. A null signature throws here and
                // ends in the catch, which returns false.
                string signatureString = Uri.UnescapeDataString(signature.Trim());
                if (isSignatureM)
                {
                    // With isSignatureM set, the signed text binds method, expiration and this
                    // machine's service tag: " runDiags ", "123" and tag T give "runDiags_123_T".
                    // Otherwise the fixed clientservice_isalive prefix is joined with the
                    // expiration, and serviceMethod plays no part.
                    stringToValidate = string.Format("{0}_{1}_{2}", serviceMethod.Trim(), expiration.Trim(), serviceTag);
                }
                else
                {
                    stringToValidate = string.Format("{0}_{1}", "clientservice_isalive", expiration.Trim());
                }

                // The check short-circuits, so VerifyData is reached only for a non-empty decoded
                // signature.
                isValidRequest = !string.IsNullOrEmpty(signatureString)
                      && !string.IsNullOrEmpty(stringToValidate) && DoValidate(stringToValidate, signatureString);

                if (!isValidRequest)
                {
                    Logger.Error(new Exception("Signature Mismatch AuthenticationHandler.AsymmetricCryptoAuthenticate " +
                       "Request: " + serviceMethod + " " +
                       "Expiration: " + expiration));
                }
            }
            catch (Exception Ex)
            {
                Logger.Error("AuthenticationHandler.Authenticate : " + Ex.Message);
            }

            return isValidRequest;
        }

        private bool DoValidate(string stringToValidate, string signature)
        {
            return cryptographicSigning.VerifyData(stringToValidate, signature);
        }
    }
}
