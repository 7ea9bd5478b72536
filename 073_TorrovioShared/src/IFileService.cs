/*
 * Contract for file work: copying, creating, deleting, moving, checking existence, splitting and
 * combining paths, reading and writing text and bytes, searching text and handling read-only
 * files. Most operations that change something return a bool. The four-argument MoveFile also
 * returns an out message.
 */
using System.Collections.Generic;
using System.IO;

namespace Torrovio.Shared
{
    public interface IFileService
    {
        bool CopyFile(string sourcePath, string destinationPath, bool overwriteDestination);
        bool CopyFile(string sourcePath, string destinationPath);

        /// <summary>
        /// overwriteDestination defaults to true, so a caller that leaves it out asks for an
        /// existing file to be replaced.
        /// </summary>
        bool CreateFile(string filePath, bool overwriteDestination = true);

        bool DeleteFile(string filePath);
        bool DeleteFile(string filePath, bool recycle);

        bool FileExists(string filePath);

        bool MoveFile(string sourcePath, string destinationPath);
        bool MoveFile(string sourcePath, string destinationPath, bool overwriteDestination, out string message);

        string CombinePaths(params string[] paths);
        string GetDirectoryName(string path);
        string GetFileExtension(string path);
        string GetFileName(string filePath);
        string GetFileNameWithoutExtension(string filePath);
        string GetFullPath(string path);

        string ReadAllText(string filePath);
        /// <summary>
        /// Returns the lines as an IEnumerable of strings, whereas ReadAllText returns one string.
        /// </summary>
        IEnumerable<string> ReadLines(string filePath);
        void WriteAllText(string filePath, string content);

        byte[] ReadAllBytes(string filePath);
        void WriteAllBytes(string filePath, byte[] content);

        /// <summary>
        /// searchType is a System.IO SearchOption, which picks the top folder only or all
        /// subfolders. The second overload also narrows the search by wildcard patterns passed as
        /// params.
        /// </summary>
        string[] FindInFiles(string directoryPath, string containsText, bool ignoreCase, SearchOption searchType);
        string[] FindInFiles(string directoryPath, string containsText, bool ignoreCase, SearchOption searchType, params string[] fileWildcards);

        bool IsFileReadOnly(string filePath);
        void MakeWritable(string filePath);

        char[] GetInvalidPathChars();

        char[] GetInvalidFileNameChars();
    }
}
