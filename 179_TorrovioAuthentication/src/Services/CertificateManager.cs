/*
 * Wraps the X509 certificate store and RSA signing: LoadCertificate finds a certificate, and
 * SignData signs text with the certificate's private key and returns Base64.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using System.Text;

namespace Torrovio.Authentication.Services
{
    /// <summary>
    /// Certificate manager class.
    /// </summary>
    [ExcludeFromCodeCoverage]
    public class CertificateManager : ICertificateManager
    {
        /// <inheritdoc/>
        public X509Certificate2 LoadCertificate(X509FindType type, string criteria, StoreName storeName, StoreLocation storeLocation, bool validOnly)
        {
            if (String.IsNullOrWhiteSpace(criteria))
            {
                throw new ArgumentNullException(nameof(criteria));
            }

            using X509Store certStore = new(storeName, storeLocation);
            certStore.Open(OpenFlags.ReadOnly);
            // Matches by the given find type and criteria; with validOnly true only certificates
            // that pass validation are kept. The first match, if any, is returned.
            IEnumerable<X509Certificate2> certCollection = certStore.Certificates.Find(type, criteria, validOnly).Cast<X509Certificate2>();
            X509Certificate2 certificate = certCollection.FirstOrDefault();

            if (certificate == null)
            {
                return null;
            }

            return certificate;
        }

        /// <inheritdoc/>
        public string SignData(X509Certificate2 certificate, string data)
        {
            if (certificate == null)
            {
                throw new ArgumentNullException(nameof(certificate));
            }

            // Whitespace-only data is rejected along with null and empty.
            if (String.IsNullOrWhiteSpace(data) || data.Length == 0)
            {
                throw new ArgumentException("Data to sign cannot be null or empty.", nameof(data));
            }

            // The signature covers the UTF-8 bytes of the string, so a verifier must encode the
            // same text as UTF-8.
            byte[] dataBytes = Encoding.UTF8.GetBytes(data);

            using RSA rsa = certificate.GetRSAPrivateKey();
            if (rsa == null)
            {
                throw new ApplicationException("The certificate does not contain an RSA private key.");
            }

            // Signs with SHA-256 and PKCS#1 v1.5 padding; the signature bytes are returned as
            // Base64 text.
            byte[] signedBytes = rsa.SignData(dataBytes, HashAlgorithmName.SHA256, RSASignaturePadding.Pkcs1);
            return Convert.ToBase64String(signedBytes);
        }
    }
}
