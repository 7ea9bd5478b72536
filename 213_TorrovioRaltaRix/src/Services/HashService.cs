using System;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using System.Text;

namespace Torrovio.RaltaRix.Services
{
    /// <summary>
    /// Implementation of <see cref="IHashService"/>: SHA-256 hashes of file contents; the hash of a file is kept
    /// beside it, in a file of the same name with a hash extension.
    /// </summary>
    [Service(typeof(IHashService), ServiceType.Singleton, SupportedContainers.All)]
    public class HashService : IHashService
    {
        private const string HASH_EXTENSION = ".hash";

        /// <inheritdoc/>
        public void SaveHash(string destinationDirectory, string contents)
        {
            SaveHash(destinationDirectory, Encoding.UTF8.GetBytes(contents ?? string.Empty));
        }

        /// <inheritdoc/>
        public void SaveHash(string destinationDirectory, byte[] contents)
        {
            if (string.IsNullOrWhiteSpace(destinationDirectory))
            {
                throw new ArgumentNullException(nameof(destinationDirectory));
            }

            File.WriteAllBytes(GetHashFileLocation(destinationDirectory), ComputeHash(contents));
        }

        /// <inheritdoc/>
        public bool ValidateHash(byte[] input, byte[] hashValue)
        {
            return hashValue != null && ComputeHash(input).SequenceEqual(hashValue);
        }

        /// <inheritdoc/>
        public bool ValidateFiles(byte[] input, byte[] comparison)
        {
            return ValidateHash(input, ComputeHash(comparison));
        }

        /// <inheritdoc/>
        public string GetHashFileLocation(string fileLocation)
        {
            return fileLocation + HASH_EXTENSION;
        }

        private static byte[] ComputeHash(byte[] contents)
        {
            using (var sha = SHA256.Create())
            {
                return sha.ComputeHash(contents ?? new byte[0]);
            }
        }
    }
}
