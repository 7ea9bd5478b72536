using System.IO;

namespace RaltaRix.Utils
{
    /// <summary>
    /// File system chores before files are written.
    /// </summary>
    public static class FileIOHelper
    {
        /// <summary>
        /// Clears the read-only attribute of the file if it exists, so that it can be overwritten.
        /// </summary>
        public static void MakeFileWritable(string fileName)
        {
            if (string.IsNullOrEmpty(fileName) || !File.Exists(fileName))
                return;
            FileAttributes attributes = File.GetAttributes(fileName);
            if ((attributes & FileAttributes.ReadOnly) != 0)
                File.SetAttributes(fileName, attributes & ~FileAttributes.ReadOnly);
        }
    }
}
