/*
 * Contract for directory work: listing files and subfolders by pattern and depth, and creating,
 * deleting, moving, renaming, copying and locating folders. Most operations that change something
 * return a bool, and rename and copy also return an out message.
 */
using System.Collections.Generic;
using System.IO;

namespace Torrovio.Shared
{
    public interface IDirectoryService
    {
        IEnumerable<string> GetFiles(string directory);
        IEnumerable<string> GetFiles(string directory, bool recursive);
        IEnumerable<string> GetFiles(string directory, string searchPattern, bool recursive);

        bool CreateDirectory(string path);

        bool DeleteDirectory(string path);
        bool DeleteDirectory(string path, bool recycle);
        bool DeleteDirectory(string path, bool recycle, bool throwIfNotEmpty);

        bool DirectoryExists(string path);

        IEnumerable<string> GetDirectoriesInDirectory(string path);
        IEnumerable<string> GetDirectoriesInDirectory(string path, string searchPattern);
        IEnumerable<string> GetDirectoriesInDirectory(string path, string searchPattern, bool recursive);
        IEnumerable<string> GetFilesInDirectory(string path);
        IEnumerable<string> GetFilesInDirectory(string path, string searchPattern);
        /// <summary>
        /// This overload takes the System.IO SearchOption, while the other GetFiles and
        /// GetFilesInDirectory overloads take a bool recursive flag.
        /// </summary>
        IEnumerable<string> GetFilesInDirectory(string path, string searchPattern, SearchOption searchOption);

        string GetParentDirectory(string path);

        bool MoveDirectory(string sourcePath, string destinationPath);

        bool RenameDirectory(string directoryPath, string newName, out string message);

        bool CopyDirectory(string sourcePath, string destinationPath, out string message);
        /// <summary>
        /// The four-argument copy adds an overwriteDestination flag. The three-argument form does
        /// not let the caller choose.
        /// </summary>
        bool CopyDirectory(string sourcePath, string destinationPath, bool overwriteDestination, out string message);

        bool IsFileUnderDirectory(string filePath, string directory);
    }
}
