/*
 * Checks a file's Authenticode signature by pinning the signing certificate. The certificate's raw
 * bytes are hashed with SHA-512 and compared as Base64 text with the expected value, and any
 * failure reads as unsigned.
 */
using IXVEVO.TouchpointAnalyticsClient.Commons.LogWrapper;
using System;
using System.IO;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;

namespace IXVEVO.TouchpointAnalyticsClient.Commons.Utils
{
    public static class SecurityUtils
    {
        private static readonly ILog LOG = LogManager.GetLogger(typeof(SecurityUtils));

        /// <summary>
        /// True only when the file carries an Authenticode signature whose signing certificate's
        /// SHA-512 hash, in Base64, equals the value given.
        /// </summary>
        public static bool VerifyFileSignature(FileInfo file, string thumbprint)
        {
            try
            {
                using (var sha512 = SHA512.Create())
                {
                    // Throws when the file is missing or has no signature, and the catch below
                    // turns that into false.
                    var certificate = X509Certificate.CreateFromSignedFile(file.FullName);
                    // The comparison is exact and case-sensitive on the Base64 text, so the
                    // expected value must be encoded the same way.
                    if (Convert.ToBase64String(sha512.ComputeHash(certificate.GetRawCertData())) == thumbprint)
                    {
                        return true;
                    }
                    LOG.Info($"{file.FullName} is signed by another certificate: {certificate.Subject}");
                }
            }
            catch (Exception e)
            {
                LOG.Info($"No valid signature on {file.FullName}: {e.Message}");
            }
            return false;
        }
    }
}
