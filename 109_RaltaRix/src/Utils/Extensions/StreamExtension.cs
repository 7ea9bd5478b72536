using System;
using System.IO;

namespace RaltaRix.Utils.Extensions
{
    /// <summary>
    /// Extension methods for streams.
    /// </summary>
    public static class StreamExtension
    {
        /// <summary>
        /// Writes the whole content of the stream to the file, replacing it.
        /// </summary>
        public static void SaveStreamToFile(this Stream stream, string fileName)
        {
            if (stream == null)
                throw new ArgumentNullException(nameof(stream));
            if (string.IsNullOrEmpty(fileName))
                throw new ArgumentNullException(nameof(fileName));
            if (stream.CanSeek)
                stream.Position = 0;
            using (var file = new FileStream(fileName, FileMode.Create, FileAccess.Write))
            {
                stream.CopyTo(file);
            }
        }

        /// <summary>
        /// The bytes of the stream: all of a memory stream, else those from its current position to its end.
        /// </summary>
        public static byte[] ToArray(this Stream stream)
        {
            if (stream == null)
                throw new ArgumentNullException(nameof(stream));
            if (stream is MemoryStream memoryStream)
                return memoryStream.ToArray();
            using (var copy = new MemoryStream())
            {
                stream.CopyTo(copy);
                return copy.ToArray();
            }
        }
    }
}
