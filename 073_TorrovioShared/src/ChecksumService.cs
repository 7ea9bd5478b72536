using System;
using System.IO;
using System.Security.Cryptography;
using System.Text;

namespace Torrovio.Shared
{
    /// <summary>
    /// Checksums as upper-case hex SHA-256: of a file's bytes, or of a text's UTF-8 bytes. The runtime script
    /// service keys its compiled scripts by the code's checksum and names their assemblies after it.
    /// </summary>
    public class ChecksumService : IChecksumService
    {
        public string GenerateFileChecksum(string path)
        {
            if (string.IsNullOrEmpty(path))
            {
                throw new ArgumentNullException(nameof(path));
            }

            using (var stream = File.OpenRead(path))
            using (var sha = SHA256.Create())
            {
                return ToHex(sha.ComputeHash(stream));
            }
        }

        public string GenerateChecksum(string content)
        {
            if (content == null)
            {
                throw new ArgumentNullException(nameof(content));
            }

            using (var sha = SHA256.Create())
            {
                return ToHex(sha.ComputeHash(Encoding.UTF8.GetBytes(content)));
            }
        }

        private static string ToHex(byte[] hash)
        {
            var builder = new StringBuilder(hash.Length * 2);
            foreach (var b in hash)
            {
                builder.Append(b.ToString("X2"));
            }
            return builder.ToString();
        }
    }
}
