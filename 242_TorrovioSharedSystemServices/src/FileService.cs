/*
 * Wraps System.IO and Microsoft.VisualBasic.FileIO file and path operations behind IFileService.
 * Each public method first rejects null, empty or whitespace paths with ArgumentNullException.
 * Most operations then catch every exception, pass it to the injected logger under
 * SharedLoggerConsts.SYSTEM, and return false or null instead of throwing. The read and write
 * methods and the attribute methods have no such catch, so their exceptions reach the caller. The
 * path-inspection methods share GetInvalidPathChars and GetInvalidFileNameChars, which add '"',
 * '<' and '>' to the platform lists, so a path the framework accepts can still yield null here.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

using Microsoft.VisualBasic.FileIO;

using Torrovio.Shared;

using SearchOption = System.IO.SearchOption;

namespace Torrovio.Shared.System.Services
{
    public class FileService : IFileService
    {
        /// <summary>
        /// Receives every exception this class swallows; because failures surface only as false or
        /// null, this log is the only place their cause is recorded.
        /// </summary>
        private readonly ILogger mLogger;

        public FileService(ILogger logger)

        {
            mLogger = logger;
        }
        /// <summary>Copies the specified source path.</summary>
        /// <param name="sourcePath">The source path.</param>
        /// <param name="destinationPath">The destination path.</param>
        /// <returns>
        ///   <c>True</c> if the file was copied successfully, otherwise <c>false</c>.
        /// </returns>
        public bool CopyFile(string sourcePath, string destinationPath, bool overwriteDestination)
        {
            // Whitespace-only paths count as missing too, so "   " throws ArgumentNullException
            // rather than reaching File.Copy.
            if (string.IsNullOrWhiteSpace(sourcePath))
                throw new ArgumentNullException(nameof(sourcePath));

            if (string.IsNullOrWhiteSpace(destinationPath))
                throw new ArgumentNullException(nameof(destinationPath));

            // A missing source is reported as false without logging, unlike an exception during
            // the copy.
            if (!File.Exists(sourcePath))
                return false;

            // When overwriting is not allowed, an existing destination is reported as false here,
            // before File.Copy would throw IOException for it.
            if (!overwriteDestination && File.Exists(destinationPath))
                return false;

            try
            {
                File.Copy(sourcePath , destinationPath , overwriteDestination);
                // Success is confirmed by checking the destination afterwards, not just by
                // File.Copy returning.
                return File.Exists(destinationPath);
            }
            catch (Exception ex)
            {
                // Any copy failure, such as access denied or a locked file, is logged and turned
                // into false.
                mLogger.LogError<FileService>(SharedLoggerConsts.SYSTEM, ex, "An exception has been thrown while copying the file.");
                return false;
            }
        }

        /// <summary>Copies the file from specified path to specified destination.</summary>
        /// <param name="sourcePath">The source path.</param>
        /// <param name="destinationPath">The destination path.</param>
        /// <returns>
        ///   <c>True</c> if the file was copied successfully, otherwise <c>false</c>.
        /// </returns>
        public bool CopyFile(string sourcePath, string destinationPath)
        {
            // Never overwrites: an existing destination makes this return false.
            return CopyFile(sourcePath , destinationPath , overwriteDestination: false);
        }

        /// <summary>Creates a file.</summary>
        /// <param name="filePath">The file path the file.</param>
        /// <param name="overwriteDestination">if set to <c>true</c> overwrites destination f exists.</param>
        /// <returns>
        ///   <c>True</c> if new file could be created otherwise <c>false</c>.
        /// </returns>
        /// <exception cref="ArgumentNullException">filePath</exception>
        public bool CreateFile(string filePath, bool overwriteDestination = true)
        {
            // The default overwriteDestination of true means an existing file is truncated to zero
            // bytes.
            if (string.IsNullOrWhiteSpace(filePath))
                throw new ArgumentNullException(nameof(filePath));

            if (!overwriteDestination && File.Exists(filePath))
                return false;

            try
            {
                // Writing an empty byte array creates the file, or empties it if it exists, and
                // closes it straight away, so no handle is left open.
                File.WriteAllBytes(filePath , new byte[0]);
                return File.Exists(filePath);
            }
            catch (Exception ex)
            {
                mLogger.LogError<FileService>(SharedLoggerConsts.SYSTEM, ex, "An exception has been thrown while creating a file.");
                return false;
            }
        }

        /// <summary>Deletes the specified file path.</summary>
        /// <param name="filePath">The file path.</param>
        /// <returns>
        ///   <c>True</c> if the file was deleted successfully, otherwise <c>false</c>.
        /// </returns>
        /// <exception cref="ArgumentNullException">filePath</exception>
        public bool DeleteFile(string filePath)
        {
            // Deletes permanently; the recycle-bin path is used only when recycle is true is
            // passed to the other overload.
            return DeleteFile(filePath , false);
        }

        /// <summary>Deletes the specified file path.</summary>
        /// <param name="filePath">The file path.</param>
        /// <returns>
        ///   <c>True</c> if the file was deleted successfully, otherwise <c>false</c>.
        /// </returns>
        /// <exception cref="ArgumentNullException">The specified <paramref name="filePath"/> was null or empty.</exception>
        public bool DeleteFile(string filePath , bool recycle)
        {
            if (string.IsNullOrWhiteSpace(filePath))
                throw new ArgumentNullException(nameof(filePath));

            // A file that does not exist yields false, so a caller cannot tell "already gone" from
            // a failed delete by the return value alone.
            if (!File.Exists(filePath))
                return false;

            try
            {
                // The recycle-bin route goes through Microsoft.VisualBasic.FileIO.FileSystem with
                // UIOption.OnlyErrorDialogs, so a dialog is shown only if the delete fails.
                if (recycle)
                    FileSystem.DeleteFile(filePath , UIOption.OnlyErrorDialogs , RecycleOption.SendToRecycleBin);
                else
                    File.Delete(filePath);

                // Success is measured by the file no longer existing after the call.
                return !File.Exists(filePath);
            }
            catch (Exception ex)
            {
                mLogger.LogError<FileService>(SharedLoggerConsts.SYSTEM, ex, "An exception has been thrown while deleting file.");
                return false;
            }
        }

        /// <summary>Gets a value indicating whether the specified file exists.</summary>
        /// <param name="filePath">The file path.</param>
        /// <returns>
        ///   <c>True</c> if the file exists otherwise <c>false</c>.
        /// </returns>
        /// <exception cref="ArgumentNullException">The specified <paramref name="filePath"/> was null or empty.</exception>
        public bool FileExists(string filePath)
        {
            // Unlike File.Exists, which returns false for a blank path, this throws
            // ArgumentNullException for null, empty or whitespace input.
            if (string.IsNullOrWhiteSpace(filePath))
                throw new ArgumentNullException(nameof(filePath));

            try
            {
                return File.Exists(filePath);
            }
            catch (Exception ex)
            {
                mLogger.LogError<FileService>(SharedLoggerConsts.SYSTEM, ex, "An exception has been thrown while checking if file exists.");
                return false;
            }
        }
        /// <summary>
        /// Never overwrites an existing destination, and the out message is discarded.
        /// </summary>
        public bool MoveFile(string sourcePath, string destinationPath)
        {
            return MoveFile(sourcePath , destinationPath , false , out _);
        }
        /// <summary>Moves the file to specified destination.</summary>
        /// <param name="sourcePath">The source path.</param>
        /// <param name="destinationPath">The destination path.</param>
        /// <param name="overwriteDestination">If set to <c>true</c> overwrites destination if exist.</param>
        /// <param name="message">If the operation was not successful then the message will contain information about the error occurred.</param>
        /// <returns>
        ///   <c>True</c> if file was moved successfully, otherwise <c>false</c>.
        /// </returns>
        /// <exception cref="ArgumentNullException">Source file path or destination file path cannot be empty or null.</exception>
        public bool MoveFile(string sourcePath, string destinationPath, bool overwriteDestination, out string message)
        {
            if (string.IsNullOrWhiteSpace(sourcePath))
                throw new ArgumentNullException(nameof(sourcePath));

            if (string.IsNullOrWhiteSpace(destinationPath))
                throw new ArgumentNullException(nameof(destinationPath));

            // message starts empty and is filled only on the missing-source, same-file and
            // exception paths; the refused-overwrite branch logs but leaves it empty.
            message = string.Empty;
            // Make sure source file exists
            if (!File.Exists(sourcePath))
            {
                message = $"Could not find file '{sourcePath}'";
                return false;
            }

            try
            {
                // File.Move throws when the destination already exists, so that case is handled
                // first here and the plain move below only runs for a free destination.
                if (File.Exists(destinationPath))
                {
                    // Full paths are compared ordinally ignoring case, so with the current
                    // directory C:\work the inputs "a.txt" and "C:\WORK\A.TXT" count as the same
                    // file and the move is refused instead of replacing the file with itself.
                    if (overwriteDestination)
                    {
                        // The very source file is never replaced by itself
                        if (string.Equals(Path.GetFullPath(sourcePath), Path.GetFullPath(destinationPath), StringComparison.OrdinalIgnoreCase))
                        {
                            message = $"Source and destination are the same file '{sourcePath}'";
                            return false;
                        }

                        // If destination file exists then replace it as part of the move
                        FileSystem.MoveFile(sourcePath , destinationPath , true);
                        // Microsoft.VisualBasic.FileIO.FileSystem.MoveFile with overwrite true
                        // replaces the existing destination as part of the move.
                        return true;
                    }
                    else
                    {
                        // This refusal is logged as an error but does not set message.
                        mLogger.LogError<FileService>(SharedLoggerConsts.SYSTEM, $"Will not overwrite existing file '{destinationPath}'");
                        return false;
                    }
                }

                // Try to move file
                File.Move(sourcePath , destinationPath);

                // File was moved successfully.
                return true;
            }
            catch (Exception ex)
            {
                // The exception text goes back to the caller through message as well as to the
                // log.
                message = ex.Message;
                mLogger.LogError<FileService>(SharedLoggerConsts.SYSTEM, ex, "An exception has been thrown while moving the file.");
                return false;
            }
        }

        /// <summary>
        /// Combines an array of strings into a path.
        /// </summary>
        /// <param name="paths">An array of parts of the path.</param>
        /// <returns>The combined paths.
        /// </returns>
        ///<exception cref="ArgumentException">Occurs when one of the <paramref name="paths"/> is not valid,
        /// such as if it has more than one root.</exception>
        public string CombinePaths(params string[] paths)
        {
            // Path.Combine would also throw on a null array, but checking here names the
            // parameter; a null element inside the array is left to Path.Combine.
            if (paths == null)
            {
                throw new ArgumentNullException(nameof(paths));
            }

            // Path.Combine restarts at any rooted element, so combining "a", "b" and "C:\x" gives
            // "C:\x".
            return Path.Combine(paths);
        }

        /// <summary>Gets the directory information for the specified path.</summary>
        /// <param name="path">The path of a file or directory.</param>
        /// <returns>Directory information for <paramref name="path" />, or <see langword="null" /> if
        /// <paramref name="path" /> denotes a root directory or is <see langword="null" />.
        /// Returns an empty string if <paramref name="path" /> does not contain directory information.</returns>
        /// <exception cref="ArgumentNullException">Occurs when the <paramref name="path"/> parameter is null or empty.</exception>
        public string GetDirectoryName(string path)
        {
            // Parse and validate only; the path is not checked against the file system.
            if (string.IsNullOrWhiteSpace(path))
                throw new ArgumentNullException(nameof(path));

            try
            {
                // A root such as "C:\" yields null, and a bare name such as "file.txt" yields an
                // empty string.
                var directory = Path.GetDirectoryName(path);

                // The ?. with >= 0 makes a null directory part count as valid, since a null
                // comparison is false, so a root path passes the check and returns null.
                var hasInvalidPathChars = Path.GetDirectoryName(path)?.IndexOfAny(GetInvalidPathChars()) >= 0;
                var hasInvalidFileChars = Path.GetFileName(path)?.IndexOfAny(GetInvalidFileNameChars()) >= 0;
                // The ArgumentException thrown here is caught by the catch below, so invalid input
                // returns null rather than throwing; for "dir\a<b.txt" the '<' in the file name
                // gives null.
                if (hasInvalidPathChars || hasInvalidFileChars)
                    throw new ArgumentException(nameof(path));

                return directory;
            }
            catch (Exception ex)
            {
                mLogger.LogError<FileService>(SharedLoggerConsts.SYSTEM, ex, "An exception has been thrown while getting the directory name.");
                return null;
            }
        }

        /// <summary>Gets the file extension from the specified path.</summary>
        /// <param name="path">The path of a file.</param>
        /// <returns>The extension of the file at the <paramref name="path"/>.</returns>
        /// <exception cref="ArgumentNullException">Occurs when the <paramref name="path"/> parameter is null or empty.</exception>
        public string GetFileExtension(string path)
        {
            if (string.IsNullOrWhiteSpace(path))
                throw new ArgumentNullException(nameof(path));

            try
            {
                // The extension includes the leading dot, so "report.pdf" gives ".pdf", and a name
                // without a dot gives an empty string.
                var extension = Path.GetExtension(path);

                // The same directory and file-name checks as GetDirectoryName, so invalid
                // characters give null instead of an extension.
                var hasInvalidPathChars = Path.GetDirectoryName(path)?.IndexOfAny(GetInvalidPathChars()) >= 0;
                var hasInvalidFileChars = Path.GetFileName(path)?.IndexOfAny(GetInvalidFileNameChars()) >= 0;
                if (hasInvalidPathChars || hasInvalidFileChars)
                    throw new ArgumentException(nameof(path));

                return extension;
            }
            catch (Exception ex)
            {
                mLogger.LogError<FileService>(SharedLoggerConsts.SYSTEM, ex, "An exception has been thrown while getting file extension.");
                return null;
            }
        }

        /// <summary>Gets the filename and extension of the file at the specified path.</summary>
        /// <param name="filePath">The file path.</param>
        /// <returns>The filename and extension of the file at the specified path.</returns>
        /// <exception cref="ArgumentNullException">Occurs when the <paramref name="filePath"/> parameter is null or empty.</exception>
        public string GetFileName(string filePath)
        {
            if (string.IsNullOrWhiteSpace(filePath))
                throw new ArgumentNullException(nameof(filePath));

            try
            {
                // The parameter is reused for the file name; a path ending in a separator, such as
                // "C:\dir\", gives an empty string, which passes the check below and is returned.
                filePath = Path.GetFileName(filePath);

                // Only the file-name part is checked, so invalid characters in the directory part
                // do not cause null here.
                if (filePath.IndexOfAny(GetInvalidFileNameChars()) >= 0)
                    throw new ArgumentException(nameof(filePath));

                return filePath;
            }
            catch (Exception ex)
            {
                mLogger.LogError<FileService>(SharedLoggerConsts.SYSTEM, ex, "An exception has been thrown while getting file name.");
                return null;
            }
        }

        /// <summary>Gets the filename without extension of the file at the specified path.</summary>
        /// <param name="filePath">The file path.</param>
        /// <returns>The filename of the file at the specified path.</returns>
        /// <exception cref="ArgumentNullException">Occurs when the <paramref name="filePath"/> parameter is null or empty.</exception>
        public string GetFileNameWithoutExtension(string filePath)
        {
            if (string.IsNullOrWhiteSpace(filePath))
                throw new ArgumentNullException(nameof(filePath));

            try
            {
                // Only the last extension is removed, so "archive.tar.gz" gives "archive.tar".
                filePath = Path.GetFileNameWithoutExtension(filePath);

                if (filePath.IndexOfAny(GetInvalidFileNameChars()) >= 0)
                    throw new ArgumentException(nameof(filePath));

                return filePath;
            }
            catch (Exception ex)
            {
                mLogger.LogError<FileService>(SharedLoggerConsts.SYSTEM, ex, "An exception has been thrown while getting file name without extension.");
                return null;
            }
        }

        /// <summary>Gets the absolute file path.</summary>
        /// <param name="path">The relative or absolute path.</param>
        /// <returns>
        /// The fully qualified location of path, such as "C:\MyFile.txt".
        /// </returns>
        /// <exception cref="ArgumentNullException">Occurs when the <paramref name="path"/> parameter is null or empty.</exception>
        public string GetFullPath(string path)
        {
            // Relative input is resolved against the current directory of the process, so the same
            // argument can give different results over time.
            if (string.IsNullOrWhiteSpace(path))
                throw new ArgumentNullException(nameof(path));

            try
            {
                // The characters are checked before Path.GetFullPath so the extra characters '"',
                // '<' and '>' are rejected even where the platform would accept them.
                var hasInvalidPathChars = Path.GetDirectoryName(path)?.IndexOfAny(GetInvalidPathChars()) >= 0;
                var hasInvalidFileChars = Path.GetFileName(path)?.IndexOfAny(GetInvalidFileNameChars()) >= 0;
                if (hasInvalidPathChars || hasInvalidFileChars)
                    throw new ArgumentException(nameof(path));

                // The result is a normalized absolute path; the file does not need to exist.
                return Path.GetFullPath(path);
            }
            catch (Exception ex)
            {
                mLogger.LogError<FileService>(SharedLoggerConsts.SYSTEM, ex, "An exception has been thrown while getting full path.");
                return null;
            }
        }

        /// <summary>Reads all text from the specified file path.</summary>
        /// <param name="filePath">The file path.</param>
        /// <returns>A <see cref="string"/> containing the content of the file.</returns>
        /// <exception cref="ArgumentNullException">When <paramref name="filePath"/> is <see langword="null"/> or empty.</exception>
        public string ReadAllText(string filePath)
        {
            if (string.IsNullOrWhiteSpace(filePath))
            {
                throw new ArgumentNullException(nameof(filePath));
            }
            // There is no try/catch, so a missing file or an encoding problem throws to the caller
            // instead of being logged and returning null.
            return File.ReadAllText(filePath);
        }

        /// <summary>Reads all text from the specified file path.</summary>
        /// <param name="filePath">The file path.</param>
        /// <returns>A <see cref="IEnumerable{T}"/> containing the lines of the file.</returns>
        /// <exception cref="ArgumentNullException">When <paramref name="filePath"/> is <see langword="null"/> or empty.</exception>
        public IEnumerable<string> ReadLines(string filePath)
        {
            if (string.IsNullOrWhiteSpace(filePath))
            {
                throw new ArgumentNullException(nameof(filePath));
            }

            // The file is read lazily as the caller enumerates, and it stays open until
            // enumeration finishes or the enumerator is disposed; I/O errors are raised by the
            // framework, not caught here.
            return File.ReadLines(filePath);
        }

        /// <summary>Creates or overwrites a file with the specified path and content.</summary>
        /// <param name="filePath">The file path.</param>
        /// <param name="content">The content.</param>
        /// <exception cref="ArgumentNullException">When <paramref name="filePath"/> is <see langword="null"/> or empty.</exception>
        public void WriteAllText(string filePath, string content)
        {
            if (string.IsNullOrWhiteSpace(filePath))
            {
                throw new ArgumentNullException(nameof(filePath));
            }
            // Creates or truncates the file; exceptions go straight to the caller.
            File.WriteAllText(filePath, content);
        }

        /// <summary>Reads the contents of the file represented by the provided <paramref name="filePath" /> into a byte array.</summary>
        /// <param name="filePath">The file path.</param>
        /// <returns>Returns a <seealso cref="T:byte[]" /> containing the binary content of the file represented by the provided <paramref name="filePath" /></returns>
        /// <exception cref="ArgumentNullException">Occurs when the <paramref name="filePath"/> parameter is null or empty.</exception>
        public byte[] ReadAllBytes(string filePath)
        {
            if (string.IsNullOrWhiteSpace(filePath))
                throw new ArgumentNullException(nameof(filePath));

            // The whole file is loaded into memory at once, and any I/O exception goes straight to
            // the caller.
            return File.ReadAllBytes(filePath);
        }

        /// <summary>Opens a binary file at the provided <paramref name="filePath"/>, writes , and then closes the file. If the target file already exists, it is overwritten by
        /// the new content</summary>
        /// <param name="filePath">The file path of the file to be overwritten with the content.</param>
        /// <param name="content">Represents the byte array to write</param>
        /// <exception cref="ArgumentNullException">Occurs when the <paramref name="filePath"/> parameter is null or empty.</exception>
        public void WriteAllBytes(string filePath, byte[] content)
        {
            if (string.IsNullOrWhiteSpace(filePath))
                throw new ArgumentNullException(nameof(filePath));

            // Replaces any existing content entirely; failures are not caught.
            File.WriteAllBytes(filePath, content);
        }

        /// <summary>Finds the files that contain a specifed string.</summary>
        /// <param name="directoryPath">The directory.</param>
        /// <param name="containsText">The text to serch for.</param>
        /// <param name="ignoreCase">Whether to ignore case or not.</param>
        /// <param name="searchType">Whether to search all directories or only the top level.</param>
        /// <returns>An array of files that match the specified search criteria.</returns>
        /// <exception cref="ArgumentNullException">directory - Is null or empty.;containsText - Is null or empty.</exception>
        public string[] FindInFiles(string directoryPath, string containsText, bool ignoreCase, SearchOption searchType)
        {
            // A null wildcard array is passed on, leaving the file filter to
            // Microsoft.VisualBasic.FileIO.FileSystem.FindInFiles.
            return FindInFiles(directoryPath , containsText , ignoreCase , searchType , null);
        }

        /// <summary>Finds the files that contain a specifed string.</summary>
        /// <param name="directoryPath">The directory to search.</param>
        /// <param name="containsText">The text to search for.</param>
        /// <param name="ignoreCase">Whether to ignore case or not.</param>
        /// <param name="searchType">Whether to search all directories or only the top level.</param>
        /// <param name="fileWildcards">Wildcards for files to search for.</param>
        /// <returns>An array of files that match the specified search criteria.</returns>
        /// <exception cref="ArgumentNullException"><paramref name="directoryPath"/> - Is null or empty.;<paramref name="containsText"/> - Is null or empty.</exception>
        public string[] FindInFiles(string directoryPath, string containsText, bool ignoreCase, SearchOption searchType, params string[] fileWildcards)
        {
            if (string.IsNullOrWhiteSpace(directoryPath))
                throw new ArgumentNullException(nameof(directoryPath));

            if (string.IsNullOrWhiteSpace(containsText))
                throw new ArgumentNullException(nameof(containsText));

            try
            {
                // System.IO.SearchOption maps onto the Visual Basic enum: TopDirectoryOnly becomes
                // SearchTopLevelOnly, and any other value becomes SearchAllSubDirectories; ToArray
                // runs the whole search inside the try.
                return FileSystem.FindInFiles(
                    directory: directoryPath,
                    containsText: containsText,
                    ignoreCase: ignoreCase,
                    fileWildcards: fileWildcards,
                    searchType: searchType == SearchOption.TopDirectoryOnly ? Microsoft.VisualBasic.FileIO.SearchOption.SearchTopLevelOnly : Microsoft.VisualBasic.FileIO.SearchOption.SearchAllSubDirectories
                ).ToArray();
            }
            catch (Exception ex)
            {
                mLogger.LogError<FileService>(SharedLoggerConsts.SYSTEM, ex, "An exception has been thrown while finding files.");
                // A failed search returns null, not an empty array, so callers must tell "no
                // matches" from "error".
                return null;
            }
        }

        /// <summary>
        /// Returns a bool value indicating whether provided file path exists in read only mode
        /// </summary>
        /// <param name="filePath">Represents a file path</param>
        /// <returns>Returns true if the provided file path directory exists in read only mode}</returns>
        /// <exception cref="ArgumentNullException">Occurs when the <paramref name="filePath"/> parameter is null or empty.</exception>
        public bool IsFileReadOnly(string filePath)
        {
            // GetAttributes below throws for a missing path, and nothing catches it here.
            if (string.IsNullOrWhiteSpace(filePath))
                throw new ArgumentNullException(nameof(filePath));

            var attributes = File.GetAttributes(filePath);
            // A bitmask test, true whenever the ReadOnly bit is set, whatever other attributes are
            // present.
            return (attributes & FileAttributes.ReadOnly) == FileAttributes.ReadOnly;
        }
        /// <summary>
        /// Sets file attributes so that the file becomes writable
        /// </summary>
        /// <param name="filePath">Represents a file path</param>
        /// <exception cref="ArgumentNullException">Occurs when the <paramref name="filePath"/> parameter is null or empty.</exception>

        public void MakeWritable(string filePath)
        {
            if (string.IsNullOrWhiteSpace(filePath))
                throw new ArgumentNullException(nameof(filePath));

            var attributes = File.GetAttributes(filePath);
            // Clears both ReadOnly and Archive and keeps the rest, so ReadOnly|Archive|Hidden
            // becomes Hidden.
            File.SetAttributes(filePath, attributes & ~(FileAttributes.ReadOnly | FileAttributes.Archive));
        }
        
        /// <summary>Gets an array containing the characters not permitted in <see cref="string"/> with added characters: '"', '&lt;', '>'</summary>
        /// <returns>
        ///   <see langword="char" />[].An array containing the characters that are not permitted in path names.</returns>
        public char[] GetInvalidPathChars()
        {
            // The three extra characters are appended to the platform list; a duplicate does not
            // change IndexOfAny results, and a new array is built on each call.
            return Path.GetInvalidPathChars().Concat(new []{'"', '<', '>'}).ToArray();
        }

        /// <summary>
        ///   <para>Gets an array containing the characters not permitted in <see cref="string"/> with added characters: '"', '&lt;', '>'</para></summary>
        /// <returns><see langword="char" />[].An array containing the characters that are not permitted in file paths.</returns>
        public char[] GetInvalidFileNameChars()
        {
            // The same three characters are added to the platform file-name list; the path checks
            // above test the file-name part against this list.
            return Path.GetInvalidFileNameChars().Concat(new[] { '"', '<', '>' }).ToArray();
        }
    }
}
