using System.Security.Cryptography.X509Certificates;

namespace Torrovio.Authentication.Services
{
    /// <summary>
    /// Finds certificates in the Windows certificate stores and signs data with them.
    /// </summary>
    public interface ICertificateManager
    {
        /// <summary>
        /// The first certificate matching the criteria; null when none does.
        /// </summary>
        X509Certificate2 LoadCertificate(X509FindType type, string criteria, StoreName storeName, StoreLocation storeLocation, bool validOnly);

        /// <summary>
        /// RS256 signature of the UTF-8 data, base64 encoded.
        /// </summary>
        string SignData(X509Certificate2 certificate, string data);
    }
}
