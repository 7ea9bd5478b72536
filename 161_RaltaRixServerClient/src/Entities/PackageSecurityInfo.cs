/*
 * Holds the signature and decryption keys returned for a package, along with the assignment they
 * belong to.
 */
using Newtonsoft.Json;

namespace RaltaRix.Server.Client.Entities
{
    public class PackageSecurityInfo : IPackageSecurityInfo
    {
        #region Constructors

        public PackageSecurityInfo()
        {
        }

        #endregion

        #region Properties

        public IPackageAssignment PackageAssignment { get; set; }

        [JsonProperty("signatureKey")]
        public string SignatureKey { get; set; }

        [JsonProperty("decryptionKey")]
        public string DecryptionKey { get; set; }

        #endregion
    }
}
