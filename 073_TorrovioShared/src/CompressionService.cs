using System;
using System.IO;
using System.IO.Compression;
using System.Text;

namespace Torrovio.Shared
{
    /// <summary>
    /// Compresses with gzip: bytes as they are, text as UTF-8 whose compressed bytes travel as base64 text.
    /// </summary>
    public class CompressionService : ICompressionService
    {
        public string Compress(string data, CompressionLevel compressionLevel = CompressionLevel.Fastest)
        {
            if (data == null)
            {
                throw new ArgumentNullException(nameof(data));
            }

            return Convert.ToBase64String(Compress(Encoding.UTF8.GetBytes(data), compressionLevel));
        }

        public byte[] Compress(byte[] data)
        {
            return Compress(data, CompressionLevel.Optimal);
        }

        public string Decompress(string data)
        {
            if (data == null)
            {
                throw new ArgumentNullException(nameof(data));
            }

            return Encoding.UTF8.GetString(Decompress(Convert.FromBase64String(data)));
        }

        /// <exception cref="InvalidDataException">The data is not gzip data.</exception>
        public byte[] Decompress(byte[] data)
        {
            if (data == null)
            {
                throw new ArgumentNullException(nameof(data));
            }

            using (var input = new GZipStream(new MemoryStream(data), CompressionMode.Decompress))
            using (var output = new MemoryStream())
            {
                input.CopyTo(output);
                return output.ToArray();
            }
        }

        private static byte[] Compress(byte[] data, CompressionLevel compressionLevel)
        {
            if (data == null)
            {
                throw new ArgumentNullException(nameof(data));
            }

            using (var output = new MemoryStream())
            {
                using (var gzip = new GZipStream(output, compressionLevel))
                {
                    gzip.Write(data, 0, data.Length);
                }
                return output.ToArray();
            }
        }
    }
}
