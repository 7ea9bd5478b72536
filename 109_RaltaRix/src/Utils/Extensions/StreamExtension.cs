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
    }
}
