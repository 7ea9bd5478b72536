using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

using Microsoft.VisualBasic.FileIO;

using Torrovio.Shared;

using SearchOption = System.IO.SearchOption;

namespace Torrovio.Shared.System.Services
{
    public class DirectoryService : IDirectoryService
    {
        private readonly ILogger mLogger;

        public DirectoryService(ILogger logger)
        {
            mLogger = logger;
        }

        /// <summary>The files of a directory, not of its subdirectories.</summary>
        public IEnumerable<string> GetFiles(string directory)
        {
            return GetFiles(directory, false);
        }

        public IEnumerable<string> GetFiles(string directory, bool recursive)
        {
            return GetFiles(directory, "*", recursive);
        }

        /// <returns>The matching files; none when the directory does not exist.</returns>
        public IEnumerable<string> GetFiles(string directory, string searchPattern, bool recursive)
        {
            return GetFilesInDirectory(directory, searchPattern, recursive ? SearchOption.AllDirectories : SearchOption.TopDirectoryOnly);
        }

        /// <returns><c>True</c> if the directory exists afterwards.</returns>
        public bool CreateDirectory(string path)
        {
            if (string.IsNullOrWhiteSpace(path))
                throw new ArgumentNullException(nameof(path));

            try
            {
                Directory.CreateDirectory(path);
                return Directory.Exists(path);
            }
            catch (Exception ex)
            {
                mLogger.LogError<DirectoryService>(SharedLoggerConsts.SYSTEM, ex, "An exception has been thrown while creating the directory.");
                return false;
            }
        }

        public bool DeleteDirectory(string path)
        {
            return DeleteDirectory(path, false);
        }

        public bool DeleteDirectory(string path, bool recycle)
        {
            return DeleteDirectory(path, recycle, false);
        }

        /// <summary>Deletes the directory with its content.</summary>
        /// <param name="throwIfNotEmpty">If set, a directory that is not empty is not deleted and an <see cref="IOException"/> is thrown.</param>
        /// <returns><c>True</c> if the directory is gone afterwards; <c>false</c> if it did not exist or could not be deleted.</returns>
        public bool DeleteDirectory(string path, bool recycle, bool throwIfNotEmpty)
        {
            if (string.IsNullOrWhiteSpace(path))
                throw new ArgumentNullException(nameof(path));

            if (!Directory.Exists(path))
                return false;

            if (throwIfNotEmpty && Directory.EnumerateFileSystemEntries(path).Any())
                throw new IOException($"The directory '{path}' is not empty.");

            try
            {
                if (recycle)
                    FileSystem.DeleteDirectory(path, UIOption.OnlyErrorDialogs, RecycleOption.SendToRecycleBin);
                else
                    Directory.Delete(path, true);

                return !Directory.Exists(path);
            }
            catch (Exception ex)
            {
                mLogger.LogError<DirectoryService>(SharedLoggerConsts.SYSTEM, ex, "An exception has been thrown while deleting the directory.");
                return false;
            }
        }

        public bool DirectoryExists(string path)
        {
            if (string.IsNullOrWhiteSpace(path))
                throw new ArgumentNullException(nameof(path));

            return Directory.Exists(path);
        }

        public IEnumerable<string> GetDirectoriesInDirectory(string path)
        {
            return GetDirectoriesInDirectory(path, "*");
        }

        public IEnumerable<string> GetDirectoriesInDirectory(string path, string searchPattern)
        {
            return GetDirectoriesInDirectory(path, searchPattern, false);
        }

        /// <returns>The matching subdirectories; none when the directory does not exist.</returns>
        public IEnumerable<string> GetDirectoriesInDirectory(string path, string searchPattern, bool recursive)
        {
            if (string.IsNullOrWhiteSpace(path))
                throw new ArgumentNullException(nameof(path));

            if (!Directory.Exists(path))
                return Enumerable.Empty<string>();

            return Directory.GetDirectories(path, searchPattern, recursive ? SearchOption.AllDirectories : SearchOption.TopDirectoryOnly);
        }

        public IEnumerable<string> GetFilesInDirectory(string path)
        {
            return GetFilesInDirectory(path, "*");
        }

        public IEnumerable<string> GetFilesInDirectory(string path, string searchPattern)
        {
            return GetFilesInDirectory(path, searchPattern, SearchOption.TopDirectoryOnly);
        }

        public IEnumerable<string> GetFilesInDirectory(string path, string searchPattern, SearchOption searchOption)
        {
            if (string.IsNullOrWhiteSpace(path))
                throw new ArgumentNullException(nameof(path));

            if (!Directory.Exists(path))
                return Enumerable.Empty<string>();

            return Directory.GetFiles(path, searchPattern, searchOption);
        }

        /// <returns>The parent directory, or <c>null</c> for a root.</returns>
        public string GetParentDirectory(string path)
        {
            if (string.IsNullOrWhiteSpace(path))
                throw new ArgumentNullException(nameof(path));

            return Directory.GetParent(path.TrimEnd(Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar))?.FullName;
        }

        /// <returns><c>True</c> if the directory was moved; <c>false</c> if the source is missing or the destination exists.</returns>
        public bool MoveDirectory(string sourcePath, string destinationPath)
        {
            if (string.IsNullOrWhiteSpace(sourcePath))
                throw new ArgumentNullException(nameof(sourcePath));

            if (string.IsNullOrWhiteSpace(destinationPath))
                throw new ArgumentNullException(nameof(destinationPath));

            if (!Directory.Exists(sourcePath) || Directory.Exists(destinationPath))
                return false;

            try
            {
                Directory.Move(sourcePath, destinationPath);
                return true;
            }
            catch (Exception ex)
            {
                mLogger.LogError<DirectoryService>(SharedLoggerConsts.SYSTEM, ex, "An exception has been thrown while moving the directory.");
                return false;
            }
        }

        /// <summary>Renames the directory in place.</summary>
        /// <param name="message">If the operation was not successful then the message will contain information about the error occurred.</param>
        public bool RenameDirectory(string directoryPath, string newName, out string message)
        {
            if (string.IsNullOrWhiteSpace(directoryPath))
                throw new ArgumentNullException(nameof(directoryPath));

            if (string.IsNullOrWhiteSpace(newName))
                throw new ArgumentNullException(nameof(newName));

            message = string.Empty;
            if (!Directory.Exists(directoryPath))
            {
                message = $"Could not find directory '{directoryPath}'";
                return false;
            }

            var destinationPath = Path.Combine(GetParentDirectory(directoryPath) ?? string.Empty, newName);
            if (Directory.Exists(destinationPath) || File.Exists(destinationPath))
            {
                message = $"'{destinationPath}' already exists";
                return false;
            }

            try
            {
                Directory.Move(directoryPath, destinationPath);
                return true;
            }
            catch (Exception ex)
            {
                message = ex.Message;
                mLogger.LogError<DirectoryService>(SharedLoggerConsts.SYSTEM, ex, "An exception has been thrown while renaming the directory.");
                return false;
            }
        }

        public bool CopyDirectory(string sourcePath, string destinationPath, out string message)
        {
            return CopyDirectory(sourcePath, destinationPath, false, out message);
        }

        /// <summary>Copies the directory with all its files and subdirectories.</summary>
        /// <param name="overwriteDestination">If set, files that exist in the destination are overwritten; else finding one fails the copy.</param>
        /// <param name="message">If the operation was not successful then the message will contain information about the error occurred.</param>
        public bool CopyDirectory(string sourcePath, string destinationPath, bool overwriteDestination, out string message)
        {
            if (string.IsNullOrWhiteSpace(sourcePath))
                throw new ArgumentNullException(nameof(sourcePath));

            if (string.IsNullOrWhiteSpace(destinationPath))
                throw new ArgumentNullException(nameof(destinationPath));

            message = string.Empty;
            if (!Directory.Exists(sourcePath))
            {
                message = $"Could not find directory '{sourcePath}'";
                return false;
            }

            try
            {
                var source = Path.GetFullPath(sourcePath).TrimEnd(Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar);
                Directory.CreateDirectory(destinationPath);
                foreach (var directory in Directory.GetDirectories(source, "*", SearchOption.AllDirectories))
                {
                    Directory.CreateDirectory(Path.Combine(destinationPath, directory.Substring(source.Length + 1)));
                }
                foreach (var file in Directory.GetFiles(source, "*", SearchOption.AllDirectories))
                {
                    File.Copy(file, Path.Combine(destinationPath, file.Substring(source.Length + 1)), overwriteDestination);
                }
                return true;
            }
            catch (Exception ex)
            {
                message = ex.Message;
                mLogger.LogError<DirectoryService>(SharedLoggerConsts.SYSTEM, ex, "An exception has been thrown while copying the directory.");
                return false;
            }
        }

        /// <returns><c>True</c> if the file lies in the directory or in one of its subdirectories.</returns>
        public bool IsFileUnderDirectory(string filePath, string directory)
        {
            if (string.IsNullOrWhiteSpace(filePath))
                throw new ArgumentNullException(nameof(filePath));

            if (string.IsNullOrWhiteSpace(directory))
                throw new ArgumentNullException(nameof(directory));

            var fullDirectory = Path.GetFullPath(directory).TrimEnd(Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar) + Path.DirectorySeparatorChar;
            return Path.GetFullPath(filePath).StartsWith(fullDirectory, StringComparison.OrdinalIgnoreCase);
        }
    }
}
