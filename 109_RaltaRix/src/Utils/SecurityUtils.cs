using System;
using System.IO;

namespace RaltaRix.Utils
{
    /// <summary>
    /// Checks on file names that come from settings, projects or users before the file system sees them.
    /// </summary>
    public static class SecurityUtils
    {
        /// <summary>
        /// The file name, checked for characters no path may hold; with fullPath set, in its canonical absolute
        /// form (relative parts and "..\" resolved against the current folder). Null and empty come back as given.
        /// </summary>
        public static string GetSecureFileName(string fileName, bool fullPath)
        {
            if (string.IsNullOrEmpty(fileName))
                return fileName;
            if (fileName.IndexOfAny(Path.GetInvalidPathChars()) >= 0)
                throw new ArgumentException(string.Format("The file name '{0}' holds characters that are not valid in a path.", fileName), nameof(fileName));
            return fullPath ? Path.GetFullPath(fileName) : fileName;
        }
    }
}
