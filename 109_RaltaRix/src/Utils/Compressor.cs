using System;
using System.IO;
using System.IO.Compression;
using System.Text;

namespace RaltaRix.Utils
{
    /// <summary>
    /// Compresses data that is stored in project files (gzip; as text in base64).
    /// </summary>
    public static class Compressor
    {
        /// <summary>
        /// The bytes compressed with gzip.
        /// </summary>
        public static byte[] Compress(byte[] data)
        {
            if (data == null)
                throw new ArgumentNullException(nameof(data));
            using (var output = new MemoryStream())
            {
                using (var gzip = new GZipStream(output, CompressionMode.Compress))
                {
                    gzip.Write(data, 0, data.Length);
                }
                return output.ToArray();
            }
        }

        /// <summary>
        /// The bytes that <see cref="Compress"/> compressed; null when the data is not gzip data.
        /// </summary>
        public static byte[] Decompress(byte[] data)
        {
            if (data == null || data.Length < 2 || data[0] != 0x1f || data[1] != 0x8b)
                return null;
            try
            {
                using (var input = new GZipStream(new MemoryStream(data), CompressionMode.Decompress))
                using (var output = new MemoryStream())
                {
                    input.CopyTo(output);
                    return output.ToArray();
                }
            }
            catch (InvalidDataException)
            {
                return null;
            }
        }

        /// <summary>
        /// The text compressed, as base64 text.
        /// </summary>
        public static string CompressToString(string value)
        {
            if (value == null)
                throw new ArgumentNullException(nameof(value));
            return Convert.ToBase64String(Compress(Encoding.UTF8.GetBytes(value)));
        }

        /// <summary>
        /// The text that <see cref="CompressToString"/> compressed.
        /// </summary>
        public static string DecompressFromString(string value)
        {
            if (value == null)
                throw new ArgumentNullException(nameof(value));
            byte[] data = Decompress(Convert.FromBase64String(value));
            if (data == null)
                throw new InvalidDataException("The text holds no compressed data.");
            return Encoding.UTF8.GetString(data);
        }

        /// <summary>
        /// XML text compressed for storing inside an XML document (base64 text).
        /// </summary>
        public static string CompressToXmlString(string xml)
        {
            return CompressToString(xml);
        }

        /// <summary>
        /// The XML text that <see cref="CompressToXmlString"/> compressed; text that holds no compressed data
        /// (stored uncompressed) comes back as it is.
        /// </summary>
        public static string DecompressFromXmlString(string value)
        {
            if (string.IsNullOrEmpty(value))
                return value;
            byte[] data;
            try
            {
                data = Decompress(Convert.FromBase64String(value));
            }
            catch (FormatException)
            {
                return value;
            }
            return data == null ? value : Encoding.UTF8.GetString(data);
        }
    }
}
