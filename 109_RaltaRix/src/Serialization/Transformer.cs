using System;

namespace RaltaRix.Serialization
{
    /// <summary>
    /// The file format of serialized design components. Its version changes whenever a file
    /// format transform is added; documents read without a version are taken as 1.0.
    /// </summary>
    public static class Transformer
    {
        private static readonly Version FileFormatVersion = new Version(1, 0);

        /// <summary>
        /// The file format version that the serializer writes into a document.
        /// </summary>
        public static Version GetFileFormatVersion()
        {
            return FileFormatVersion;
        }
    }
}
