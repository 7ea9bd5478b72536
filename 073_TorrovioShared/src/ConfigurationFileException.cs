/*
 * An exception that carries the path of the configuration file involved. Both constructors set the
 * message first, then reject a null, empty or whitespace path with ArgumentNullException.
 */
using System;

namespace Torrovio.Shared
{
    public class ConfigurationFileException : Exception
    {
        public string FilePath { get; set; }

        public ConfigurationFileException(string message, string filePath)
            : base(message)
        {
            if (string.IsNullOrWhiteSpace(filePath))
            {
                throw new ArgumentNullException("filePath");
            }

            FilePath = filePath;
        }
        /// <summary>
        /// Same check as the first constructor, but the caught exception is kept as InnerException,
        /// so its stack trace stays available.
        /// </summary>
        public ConfigurationFileException(string message, string filePath, Exception innerException)
            : base(message, innerException)
        {
            if (string.IsNullOrWhiteSpace(filePath))
            {
                throw new ArgumentNullException("filePath");
            }

            FilePath = filePath;
        }
    }
}
